/*
 * Serializable per-level settings. LevelInfo holds identity, audio, tempo, fog and path values;
 * LevelColorInfo holds the colour scheme with white-based defaults; BrickTextureInfo describes how
 * a brick texture is applied.
 */
using UnityEngine;

[System.Serializable]
public class LevelInfo
{
    public string levelName;
    /// <summary>
    /// Falls back to the raw levelName when the translator returns null or empty, so a missing
    /// translation still shows a name.
    /// </summary>
    public string levelNameTranslated { get { 
        var ret = Translator.GetValidatedString(levelName); 
        if (string.IsNullOrEmpty(ret)) ret = levelName;
        return ret;
    } }
    public LevelManager.LevelID levelID;
    public string sceneName;
    /// <summary>
    /// Empty-string defaults keep these optional names from being null in a new instance.
    /// </summary>
    public string levelPreviewSoundName = string.Empty;
    public string streamingMP3FileName = string.Empty;
    public string inputFileName = string.Empty;
    public float BPM;
    public int strokeIndex;
    public float perfectMarkerYOffset;
    public float fogDistanceStart;
    public float fogDistanceEnd;
    public float strokeLightSpeed = 1f;
    public Shader brickShader;
    public int maxCombo;
    public int pathLength;
    public int showBricksAheadCounter;
    public int checkpointPercent;
    [EnumFlags]
    public VideoTutorialController.TutorialClip tutorialClips;
}

[System.Serializable]
public class LevelColorInfo
{
    public Color defaultColor;
    public Color enabledColor;
    public Color disabledColor;
    public Color levelSceneElementMainColor;
    public Color[] bgColors;
    public Color gradientBg0;
    public Color gradientBg1;
    public Color guiColorPathMarkerText;
    public Color guiColorPathMarkerBg;
    public Color guiColor;
    public Color guiHiscoreColor;
    public Color ambientColor;
    public Color fogColor;
    
    /// <summary>
    /// Initialize default values!
    /// </summary>
    public LevelColorInfo()
    {
        // ambientColor and fogColor are not set, so they stay at default(Color), transparent
        // black; bgColors starts with five white entries.
        defaultColor = Color.white;
        enabledColor = Color.white;
        disabledColor = Color.white;
        levelSceneElementMainColor = Color.white;
        bgColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white };
        gradientBg0 = Color.white;
        gradientBg1 = Color.black;
        guiColorPathMarkerBg = Color.white;
        guiColorPathMarkerText = Color.black;
        guiColor = Color.white;
        guiHiscoreColor = Color.yellow;
    }
}

[System.Serializable]
public class BrickTextureInfo
{
    public TextureType textureType;
    public string nameOfTexture;
    public string textureFieldName;
    public float textureScale;

    public enum TextureType
    {
        DefaultSetting,
        MainTextureChange,
        ScaledTexture
    }
}
