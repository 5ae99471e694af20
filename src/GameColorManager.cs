/*
 * Holds the colour set of the current level and hands out its fields to other code, along with
 * fixed menu, player and text colours. The current set comes from a level's data by ID, or is
 * passed in through ChangeGameColors, which also raises OnColorChanged so listeners can redraw.
 * The ForLevel getters read another level's data by list index without touching the current set.
 */
using UnityEngine;

public class GameColorManager : MonoBehaviour {
	
	private static GameColorManager instance;
	
	/// <summary>
	/// Found lazily with FindObjectOfType and cached; returns null while no instance exists, so it
	/// searches again on each access until one is found.
	/// </summary>
	public static GameColorManager Instance
	{
		get {
			if(instance == null){
				instance =  GameObject.FindObjectOfType(typeof(GameColorManager)) as GameColorManager;
				if(instance == null) return null;
			}
			return instance;
		}
	}

    public System.Action OnColorChanged;

	public LevelColorInfo currentLevelColorsDescription;

	public Color menuAmbientColor;
	public Color[] playerColors;
	public Color defaultTextGUIColor;
	public Color highlightTextGUIColor;
	public Color waitForInputColor;

    /// <summary>
    /// Converts the level ID to a list index first. Unlike ChangeGameColors it raises no event, so
    /// ForceOnColorChanged can follow it.
    /// </summary>
    public void SetCurrentColorsDescriptionToLevelsDefaultColors(int levelID) {
        currentLevelColorsDescription = LevelManager.Instance.levelsInfoList[LevelManager.Instance.GetLevelIndexWithLevelID(levelID)].LevelInfoDataRef.levelColorInfo;
    }

	/// <summary>
	/// playerColors needs an entry for every ball index the shop can report.
	/// </summary>
	public Color PlayerColor {
		get {
			return playerColors[Shop.Instance.GetCurrentBallIndex()];
		}
	}

	public Color DefaultColor() {
        return currentLevelColorsDescription.defaultColor;
	}
	
	public Color EnabledColor() {
        return currentLevelColorsDescription.enabledColor;
	}
	
	public Color DisabledColor() {
        return currentLevelColorsDescription.disabledColor;
	}

	public Color GetGradientTopColor() {
        return currentLevelColorsDescription.gradientBg0;
	}

	public Color GetGradientBottomColor() {
        return currentLevelColorsDescription.gradientBg1;
	}

	public Color GetGradientTopColorForLevel(int levelIndex) {
        return LevelManager.Instance.levelsInfoList[levelIndex].LevelInfoDataRef.levelColorInfo.gradientBg0;
	}
	
	public Color GetGradientBottomColorForLevel(int levelIndex) {
        return LevelManager.Instance.levelsInfoList[levelIndex].LevelInfoDataRef.levelColorInfo.gradientBg1;
	}
	
	public Color[] GetBgColor() {
        return currentLevelColorsDescription.bgColors;
	}

	public Color[] GetBgColorForLevelIndex(int levelIndex) {
        return LevelManager.Instance.levelsInfoList[levelIndex].LevelInfoDataRef.levelColorInfo.bgColors;
	}

    public Color GetLevelSceneElementMainColor() {
        return currentLevelColorsDescription.levelSceneElementMainColor;
    }

	public Color GetGUIColorPathMarkerBg() {
        return currentLevelColorsDescription.guiColorPathMarkerBg;
	}

	public Color GetGUIColorPathMarkerText() {
        return currentLevelColorsDescription.guiColorPathMarkerText;
	}

	public Color GetGUIColor() {
        return currentLevelColorsDescription.guiColor;
	}

	public Color GetGUIHiscoreColor() {
        return currentLevelColorsDescription.guiHiscoreColor;
	}

	/// <summary>
	/// Assigns through Instance rather than this, so the change lands on the found singleton.
	/// </summary>
	public void ChangeGameColors(LevelColorInfo levelColorsDescription) {
		
		Instance.currentLevelColorsDescription = levelColorsDescription;
		
		if(OnColorChanged != null) {
            Debug.Log("Colors changed");
			OnColorChanged();
        }
	}

    public void ForceOnColorChanged() {
        if(OnColorChanged != null) {
			OnColorChanged();
        }
    }
}
