/*
 * Runs the settings panel. It turns sound effects and music on or off through SoundManager and
 * saves each as a 0/1 integer through GameDataManager. It also steps through several debug
 * options: debug text, fps objects, silent autoplay, a GC.Collect frame interval, and in-game GUI
 * and effects flags. Most Switch methods flip one value and then call UpdateTxts, which rebuilds
 * every label and visibility from the current state instead of editing them piecewise. Awake loads
 * the saved sound flags before Start builds the labels, and HandleShow and HandleHide pair the
 * panel background with the SettingsDebug touch watcher.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    private static Settings instance;
    /// <summary>
    /// On first access this finds an active Settings in the scene and caches it. It returns null
    /// while none exists, so callers must check the result.
    /// </summary>
    public static Settings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(Settings)) as Settings;

                if (instance == null)
                    return null;
            }
            return instance;
        }
    }

    public bool disableRestoreButton = true;
    public SettingsDebug settDeb;

    /// <summary>
    /// The setter acts only when the requested value differs from SoundManager's flag. It toggles
    /// SoundManager once and saves the resulting flag, so the stored value follows the real state.
    /// The getter reloads "sfx_on" from prefs (default 1, meaning on) and writes it into
    /// SoundManager before returning it.
    /// </summary>
    private bool Sounds
    {
        set
        {
            if (SoundManager.Instance.sfx_on != value)
            {
                SoundManager.Instance.SwitchSfxState();
                if (SoundManager.Instance.sfx_on)
                {
                    GameDataManager.PlayerPrefsSetInt("sfx_on", 1);
                }
                else
                {
                    GameDataManager.PlayerPrefsSetInt("sfx_on", 0);
                }
            }
        }
        get
        {
            SoundManager.Instance.sfx_on = GameDataManager.PlayerPrefsGetInt("sfx_on", 1) == 1;
            return SoundManager.Instance.sfx_on;
        }
    }
    /// <summary>
    /// Follows the same pattern as Sounds for "music_on", and also tells LevelSelectBoardController
    /// to enable or disable music after the toggle.
    /// </summary>
    private bool Music
    {
        set
        {
            if (SoundManager.Instance.music_on != value)
            {
                SoundManager.Instance.SwitchMusicState();
                if (SoundManager.Instance.music_on)
                {
                    GameDataManager.PlayerPrefsSetInt("music_on", 1);
                    LevelSelectBoardController.Instance.EnableMusic();
                }
                else
                {
                    GameDataManager.PlayerPrefsSetInt("music_on", 0);
                    LevelSelectBoardController.Instance.DisableMusic();
                }
            }
        }
        get
        {
            SoundManager.Instance.music_on = GameDataManager.PlayerPrefsGetInt("music_on", 1) == 1;
            return SoundManager.Instance.music_on;
        }
    }

    public UnityEngine.UI.Text soundsButtonTxt;
    public UnityEngine.UI.Text musicButtonTxt;
    public GuiImageAnim settingsBg;

    public GameObject soundsIconOn;
    public GameObject soundsIconOff;
    public GameObject musicIconOn;
    public GameObject musicIconOff;

    /// <summary>
    /// Because it is static, every Settings instance shares this value and it is never written to
    /// prefs. The property below only wraps it.
    /// </summary>
    public static bool hideDebugOn = true;
    private bool HideDebugOn
    {
        set
        {
            hideDebugOn = value;
        }
        get
        {
            return hideDebugOn;
        }
    }

    public GameObject autoplayerObject;

    public UnityEngine.UI.Text hideDebugButtonTxt;
    public UnityEngine.UI.Text showFpsButtonTxt;
    public UnityEngine.UI.Text silentAutoplayButtonTxt;
    public UnityEngine.UI.Text gcCollectButtonTxt;

    public GameObject gpgsLoginButton;

    /// <summary>
    /// The ShowFps getter rereads "showFps" from prefs on every call (default 0, meaning off), so
    /// prefs rather than this field hold the real value.
    /// </summary>
    private bool showFps;
    private bool ShowFps
    {
        set
        {
            showFps = value;
            if (showFps)
            {
                GameDataManager.PlayerPrefsSetInt("showFps", 1);
            }
            else
            {
                GameDataManager.PlayerPrefsSetInt("showFps", 0);
            }
        }
        get
        {
            showFps = GameDataManager.PlayerPrefsGetInt("showFps", 0) == 1;
            return showFps;
        }
    }

    public GameObject restoreButton;

    public GCCollectOption currentGCCollectOption;

    private bool silentAutoplay;
    /// <summary>
    /// Not persisted. Setting it also activates or deactivates autoplayerObject, which must be
    /// assigned.
    /// </summary>
    private bool SilentAutoplay
    {
        set
        {
            silentAutoplay = value;
            autoplayerObject.SetActive(silentAutoplay);
        }
        get
        {
            return silentAutoplay;
        }
    }

    /// <summary>
    /// Each value after off names a frame interval shown by UpdateTxts; for example, _15 is shown
    /// as "every 15 frames". LENGTH is not an option but the count SwitchGCCollect uses to wrap
    /// around, so new options must go before it.
    /// </summary>
    public enum GCCollectOption
    {
        off,
        _1,
        _5,
        _15,
        _30,
        _45,
        _60,
        _120,
        _240,

        LENGTH
    }

    /// <summary>
    /// Reading Sounds and Music already writes the saved flags into SoundManager. Doing this in
    /// Awake sets them before Start builds the labels.
    /// </summary>
    void Awake()
    {
        SoundManager.Instance.sfx_on = Sounds;
        SoundManager.Instance.music_on = Music;
    }

    /// <summary>
    /// The inspector must assign gpgsLoginButton and restoreButton, or this throws. The
    /// LanguageChanged subscription makes the sound and music labels retranslate.
    /// </summary>
    void Start()
    {
        gpgsLoginButton.SetActive(true);
        restoreButton.SetActive(false);
        if (disableRestoreButton)
        {
            restoreButton.SetActive(false);
        }

        UpdateTxts();
        Translator.LanguageChanged += HandleLanguageChanged;

    }

    void HandleLanguageChanged(string lang)
    {
        UpdateTxts();
    }

    /// <summary>
    /// Watches for the multi-touch gesture only while the panel is shown. HandleHide stops it, so
    /// the two methods are meant to be called as a pair.
    /// </summary>
    public void HandleShow()
    {
        settingsBg.Show();
        settDeb.StartCheckingPrefsClear();
        UpdateTxts();
    }

    public void HandleHide()
    {
        settingsBg.Hide();
        settDeb.StopCheckingPrefsClear();
    }

    public void SwitchHideDebugOn()
    {
        HideDebugOn = !HideDebugOn;
        UpdateTxts();
    }

    public void SwitchShowFps()
    {
        ShowFps = !ShowFps;
        UpdateTxts();
    }

    public void UnlockAllLevels()
    {
        GameDataManager.Instance.UnlockAllLevels();
        GameManager.Instance.BackButton();
    }

    public void AddFullEnergy24h()
    {
        EnergyManager.Instance.InfiniteEnergy24h();
        GameManager.Instance.BackButton();
    }

    /// <summary>
    /// Clears every saved pref, including sfx_on, music_on and showFps. No labels are refreshed
    /// here; later getter reads fall back to the defaults of sound and music on and fps off.
    /// </summary>
    public void ClearPrefs()
    {
        GameDataManager.PlayerPrefsDeleteAll();
    }

    /// <summary>
    /// The analytics value is the new state: with music currently on, false is sent because this
    /// switch turns it off.
    /// </summary>
    public void SwitchMusic()
    {
		CMPInfocCalls.InterfaceClickMusic();
		if (SoundManager.Instance.music_on)
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMMusic, false);
        else
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMMusic, true);
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        // Passing the negated current flag ensures the Music setter sees a difference and toggles
        // exactly once.
        Music = !SoundManager.Instance.music_on;
        UpdateTxts();
        // Reports the state after the switch.
        EventManager.SetCustomDimensionMusicSettings(SoundManager.Instance.music_on);
    }

    public void SwitchSounds()
    {
		CMPInfocCalls.InterfaceClickSounds();
		if (SoundManager.Instance.sfx_on)
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMSounds, false);
        else
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMSounds, true);
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        // Negating the current flag ensures the Sounds setter toggles exactly once; the analytics
        // value above is likewise the new state.
        Sounds = !SoundManager.Instance.sfx_on;
        UpdateTxts();
    }

    public void SwitchSilentAutoplay()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        SilentAutoplay = !SilentAutoplay;
        UpdateTxts();
    }

    /// <summary>
    /// Wraps after the last option. From _240 (index 8) the next index is 9, which equals LENGTH,
    /// so the option returns to off (0). This class only stores and displays the choice.
    /// </summary>
    public void SwitchGCCollect()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        int next = (int)currentGCCollectOption + 1;
        if (next >= (int)GCCollectOption.LENGTH)
        {
            next = 0;
        }
        currentGCCollectOption = (GCCollectOption)next;
        UpdateTxts();
    }

    /// <summary>
    /// Logging out is immediate, so the label is refreshed at once. Logging in is asynchronous:
    /// both the success and failure events route to GameCenterLoginFinished, and a progress label
    /// shows until one of them fires.
    /// </summary>
    public void SwitchGpgsLogin()
    {
        if (PluginsBinding.Instance.GameCenterIsSignedIn())
        {
            PluginsBinding.Instance.GameCenterLogOut();
            UpdateTxts();
        }
        else
        {
            PluginsBinding.Instance.GameCenterLogIn();
            PluginManager.LoginInGCSuccessfullEvent += GameCenterLoginFinished;
            PluginManager.LoginInGCFailEvent += GameCenterLoginFinished;
            gpgsLoginButton.GetComponentInChildren<Text>().text = "Logging in...";
        }
    }

    /// <summary>
    /// Unsubscribes from both events whichever one fired, so later attempts do not stack handlers.
    /// It then sets the label from the real sign-in state.
    /// </summary>
    void GameCenterLoginFinished()
    {
        PluginManager.LoginInGCSuccessfullEvent -= GameCenterLoginFinished;
        PluginManager.LoginInGCFailEvent -= GameCenterLoginFinished;
        UpdateTxts();
    }

    /// <summary>
    /// Rebuilds every label and visibility from the current flags. It reads ShowFps from prefs each
    /// time and needs fpsObjects, all the text fields and GameTimer.Instance.debTextMesh to be
    /// assigned.
    /// </summary>
    void UpdateTxts()
    {
        gpgsLoginButton.GetComponentInChildren<Text>().text = PluginsBinding.Instance.GameCenterIsSignedIn() ? "log out" : "log in";

        if (HideDebugOn)
        {
            hideDebugButtonTxt.text = "Show debug: OFF";
            if (!SilentAutoplay)
            {
            }
        }
        else
        {
            hideDebugButtonTxt.text = "Show debug: ON";
        }
        if (ShowFps)
        {
            showFpsButtonTxt.text = "Show fps: ON";
            for (int i = 0; i < fpsObjects.Length; i++)
            {
                fpsObjects[i].SetActive(true);
            }
        }
        else
        {
            showFpsButtonTxt.text = "Show fps: OFF";
            for (int i = 0; i < fpsObjects.Length; i++)
            {
                fpsObjects[i].SetActive(false);
            }
        }

        if (SilentAutoplay)
        {
            silentAutoplayButtonTxt.text = "Silent autoplay: ON";
        }
        else
        {
            silentAutoplayButtonTxt.text = "Silent autoplay: OFF";
        }

        switch (currentGCCollectOption)
        {
            case GCCollectOption.off:
                gcCollectButtonTxt.text = "GC.Collect: OFF";
                break;
            case GCCollectOption._1:
                gcCollectButtonTxt.text = "GC.Collect: every 1 frame";
                break;
            case GCCollectOption._5:
                gcCollectButtonTxt.text = "GC.Collect: every 5 frames";
                break;
            case GCCollectOption._15:
                gcCollectButtonTxt.text = "GC.Collect: every 15 frames";
                break;
            case GCCollectOption._30:
                gcCollectButtonTxt.text = "GC.Collect: every 30 frames";
                break;
            case GCCollectOption._45:
                gcCollectButtonTxt.text = "GC.Collect: every 45 frames";
                break;
            case GCCollectOption._60:
                gcCollectButtonTxt.text = "GC.Collect: every 60 frames";
                break;
            case GCCollectOption._120:
                gcCollectButtonTxt.text = "GC.Collect: every 120 frames";
                break;
            case GCCollectOption._240:
                gcCollectButtonTxt.text = "GC.Collect: every 240 frames";
                break;
        }

        // The debug text mesh is visible exactly when hideDebugOn is false.
        GameTimer.Instance.debTextMesh.gameObject.SetActive(!HideDebugOn);

        UpdateMusicSoundsButtons();
    }

    /// <summary>
    /// Each label joins two translated keys with a space, such as "music" and "off". The icons use
    /// the flags already held in SoundManager instead of reloading prefs.
    /// </summary>
    void UpdateMusicSoundsButtons()
    {
        if (SoundManager.Instance.sfx_on)
        {
            soundsButtonTxt.text = Translator.GetValidatedString("sounds") + " " +  Translator.GetValidatedString( "on");
        }
        else
        {
            soundsButtonTxt.text = Translator.GetValidatedString("sounds") + " " + Translator.GetValidatedString("off");
        }

        if (SoundManager.Instance.music_on)
        {
            musicButtonTxt.text = Translator.GetValidatedString("music") + " " + Translator.GetValidatedString("on");
        }
        else
        {
            musicButtonTxt.text = Translator.GetValidatedString("music") + " " + Translator.GetValidatedString("off");
        }

        soundsIconOn.SetActive(SoundManager.Instance.sfx_on);
        soundsIconOff.SetActive(!SoundManager.Instance.sfx_on);

        musicIconOn.SetActive(SoundManager.Instance.music_on);
        musicIconOff.SetActive(!SoundManager.Instance.music_on);
    }

    public UnityEngine.UI.Text debugGUIButtonText;
    public GameObject[] parentsOfGUIInGame;
    public UnityEngine.UI.Image startGameplayButton;

    public bool debugEnabledGUI = true;
    /// <summary>
    /// Toggles enabled on every Image and Text under each parent, including inactive children (the
    /// true argument), rather than deactivating GameObjects. Those objects and their scripts
    /// therefore keep running. The label is set here directly, not through UpdateTxts.
    /// </summary>
    public void SwitchInGameGUI_Debug()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        debugEnabledGUI = !debugEnabledGUI;
        if (debugEnabledGUI)
        {
            debugGUIButtonText.text = "GUI: on";
            for (int i = 0; i < parentsOfGUIInGame.Length; i++)
            {
                foreach (Image im in parentsOfGUIInGame[i].GetComponentsInChildren<UnityEngine.UI.Image>(true))
                {
                    im.enabled = true;
                }
                foreach (Text tex in parentsOfGUIInGame[i].GetComponentsInChildren<UnityEngine.UI.Text>(true))
                {
                    tex.enabled = true;
                }
            }
        }
        else
        {
            debugGUIButtonText.text = "GUI: off";
            for (int i = 0; i < parentsOfGUIInGame.Length; i++)
            {
                foreach (Image im in parentsOfGUIInGame[i].GetComponentsInChildren<UnityEngine.UI.Image>(true))
                {
                    im.enabled = false;
                }
                foreach (Text tex in parentsOfGUIInGame[i].GetComponentsInChildren<UnityEngine.UI.Text>(true))
                {
                    tex.enabled = false;
                }
            }
        }
        // Runs in both branches, so the start gameplay button stays enabled even when it sits
        // under a hidden parent.
        startGameplayButton.enabled = true;
    }

    public UnityEngine.UI.Text debugEffectsButtonText;
    public bool debugEnabledEffects = true;
    /// <summary>
    /// Only the public flag and the label change here.
    /// </summary>
    public void SwitchInGameEffects_Debug()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        debugEnabledEffects = !debugEnabledEffects;
        if (debugEnabledEffects)
        {
            debugEffectsButtonText.text = "Effects: on";
        }
        else
        {
            debugEffectsButtonText.text = "Effects: off";
        }
    }

    public GameObject[] fpsObjects;

    public UnityEngine.UI.Text settingsTutorialButtonText;
    /// <summary>
    /// Opens the tutorial board through BoardManager and then tracks the hints event.
    /// </summary>
    public void SwitchSettingsTutorialShowHide()
    {
		CMPInfocCalls.InterfaceClickTutorial();
		SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.tutorial);
        EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMHints);
    }

    public void ShowLanguages()
    {
		CMPInfocCalls.InterfaceClickLanguage();
		SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.languages);
    }
}
