/*
 * Runs the main menu's level picker: the player steps through the levels and sees each level's
 * name, progress, lock state and extreme-mode switch. The player hears the level's preview music,
 * can start the level, and can unlock a locked level for a while by watching a video. HandleShow
 * runs each time the board opens: it restores the 3D scene, clears a pending temporary unlock, and
 * may step to the next level by itself. FadeAndDisableWhole3DObject shrinks the scene away and
 * stops the music when the menu is left. Every change of level or mode is redrawn by
 * UpdateLevelView from saved data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelSelectBoardController : MonoBehaviour
{
    private static LevelSelectBoardController instance;
    /// <summary>
    /// Found once with FindObjectOfType and then cached; it is null when the scene has none.
    /// </summary>
    public static LevelSelectBoardController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(LevelSelectBoardController)) as LevelSelectBoardController;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Set when the menu scene starts fading out and cleared each time the board shows again.
    /// </summary>
    public static bool ignoreStartGameButton = false;

    public Text levelNameTxt;
    public Text levelProgressTxt;
    public GameObject startButtonObject;
    public GameObject lockedObject;
    public GameObject unlockByVideoButtonObject;
    public ExtremeModeSwitch extremeModeSwitch;

    // the menu's 3D scene behind the board
    public GameObject whole3DObject;
    public float fadeTime = 0.5f;

    [HideInInspector]
    public int currentLevelIndexOnList;
    [HideInInspector]
    public bool automaticShowNextLevel = false;
    [HideInInspector]
    public bool needToClearCurrentLevelTemporaryUnlocked = false;

    /// <summary>
    /// -1 means this board has recorded no temporary unlock.
    /// </summary>
    private int temporaryUnlockedLevelID = -1;
    private AudioSource musicSource;
    private Vector3 whole3DObjectScale;

    public bool CurrentLevelHardMode
    {
        get
        {
            return extremeModeSwitch.state == ExtremeModeSwitch.State.extreme;
        }
    }

    private void Awake()
    {
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
        // The scene's scale is stored here so HandleShow can restore it after FadeAndDisable has
        // shrunk it to zero.
        whole3DObjectScale = whole3DObject.transform.localScale;
    }

    private void Start()
    {
        // The saved index is clamped to the current level list; for example, a saved 7 with 5
        // levels shows index 4.
        currentLevelIndexOnList = Mathf.Clamp(GameDataManager.GetInt(GameDataManager.PrefsType.levelIndexInMainMenu, 0),
            0, LevelManager.Instance.LevelsCount - 1);

        extremeModeSwitch.OnSwitch += HandleExtremeModeSwitch;

        UpdateLevelView();
    }

    // onShow of the levelSelect board
    public void HandleShow()
    {
        StopCoroutine("FadeAndDisable");
        whole3DObject.SetActive(true);
        whole3DObject.transform.localScale = whole3DObjectScale;
        ignoreStartGameButton = false;

        // The unlock is cleared only when the flag is set and an unlock was recorded here. The
        // flag is reset either way, so it applies to one showing only.
        if (needToClearCurrentLevelTemporaryUnlocked && temporaryUnlockedLevelID >= 0)
        {
            GameDataManager.Instance.ClearTemporaryUnlocked(temporaryUnlockedLevelID);
            temporaryUnlockedLevelID = -1;
        }
        needToClearCurrentLevelTemporaryUnlocked = false;

        if (automaticShowNextLevel)
        {
            StartCoroutine(ShowNextLevelCor());
        }

        UpdateLevelView();
        EnableMusic();

        if (GameManager.Instance.shopTutorialController.CanShow())
        {
            GameManager.Instance.shopTutorialController.Show();
        }
    }

    private IEnumerator ShowNextLevelCor()
    {
        // Waits one second in real time so the step happens after the board has appeared. Buttons
        // are unblocked only after that.
        yield return new WaitForSecondsRealtime(1f);

        automaticShowNextLevel = false;
        NextLevelButton();
        GameManager.blockButtons = false;
    }

    public void NextLevelButton()
    {
        ShowLevel(currentLevelIndexOnList + 1);
    }

    public void PreviousLevelButton()
    {
        ShowLevel(currentLevelIndexOnList - 1);
    }

    private void ShowLevel(int index)
    {
        // Indices that are out of range or unchanged return early with no sound or redraw, so Next
        // on the last level does nothing.
        if (index < 0 || index >= LevelManager.Instance.LevelsCount || index == currentLevelIndexOnList)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        currentLevelIndexOnList = index;
        UpdateLevelView();
        EnableMusic();
    }

    private void UpdateLevelView()
    {
        LevelInfo levelInfo = LevelManager.Instance.GetLevelInfoWithIndex(currentLevelIndexOnList);
        int levelID = (int)levelInfo.levelID;
        bool unlocked = GameDataManager.Instance.IsLevelUnlocked(levelID);

        // Extreme mode is offered only when normal progress is at 100%. Below that, a switch still
        // set to extreme is switched at once, and the progress text below reads the switch's
        // resulting state.
        if (GameDataManager.Instance.GetLevelProgress(levelID) >= 100)
        {
            extremeModeSwitch.Unlock();
        }
        else
        {
            extremeModeSwitch.paddle.enabled = true;
            if (CurrentLevelHardMode)
            {
                extremeModeSwitch.SwitchImmediately();
            }
        }
        extremeModeSwitch.gameObject.SetActive(unlocked);

        levelNameTxt.text = levelInfo.levelNameTranslated;
        levelProgressTxt.text = GameDataManager.Instance.GetLevelProgress(levelID, CurrentLevelHardMode) + "%";

        startButtonObject.SetActive(unlocked);
        lockedObject.SetActive(!unlocked);
        unlockByVideoButtonObject.SetActive(!unlocked && ParametersFromConfig.SHOW_TEMPORARY_UNLOCK_LEVEL_BY_VIDEO &&
            PluginsBinding.Instance.IsVideoAvailable(PluginsBinding.BonusType.temporaryUnlockLevel));
    }

    private void HandleExtremeModeSwitch(ExtremeModeSwitch.State state)
    {
        UpdateLevelView();
    }

    public void StartButton()
    {
        int levelID = LevelManager.Instance.GetLevelIDWithIndex(currentLevelIndexOnList);

        // Only an unlocked level with no energy stops here for the energy panel; a locked level
        // still goes on to StartLevelButtonPressed.
        if (GameDataManager.Instance.IsLevelUnlocked(levelID) && !EnergyManager.Instance.HasEnergy())
        {
            GameManager.Instance.ShowEnergyPanel(true);
            return;
        }

        LevelManager.Instance.StartLevelButtonPressed(levelID);
    }

    public void UnlockByVideoButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        PluginsBinding.Instance.ShowVideo(PluginsBinding.BonusType.temporaryUnlockLevel, 0.5f);
    }

    public void TemporaryUnlockCurrentLevel()
    {
        // The ID is kept so that HandleShow can clear the unlock once
        // needToClearCurrentLevelTemporaryUnlocked is set.
        temporaryUnlockedLevelID = LevelManager.Instance.GetLevelIDWithIndex(currentLevelIndexOnList);
        GameDataManager.Instance.TemporaryUnlockLevel(temporaryUnlockedLevelID);
        UpdateLevelView();
    }

    public string GetTemporaryUnlockLevelName()
    {
        // Returns levelName, not the translated name the board shows.
        return LevelManager.Instance.GetLevelInfoWithIndex(currentLevelIndexOnList).levelName;
    }

    // back from the energy board once the energy is there
    public void BackToDefaultBoard()
    {
        if (BoardManager.Instance.currentBoard == BoardManager.Board.energy)
        {
            BoardManager.Instance.BackBoard();
        }
    }

    public void FadeAndDisableWhole3DObject()
    {
        ignoreStartGameButton = true;
        DisableMusic();

        StopCoroutine("FadeAndDisable");
        StartCoroutine("FadeAndDisable");
    }

    private IEnumerator FadeAndDisable()
    {
        Transform trans = whole3DObject.transform;
        float factor = 0f;

        while (factor < 1f)
        {
            // Unscaled time keeps the shrink going while paused. Lerp clamps, so the last frame
            // lands exactly on zero before the object is deactivated.
            factor += Time.unscaledDeltaTime / fadeTime;
            trans.localScale = Vector3.Lerp(whole3DObjectScale, Vector3.zero, factor);
            yield return null;
        }

        whole3DObject.SetActive(false);
    }

    public void EnableMusic()
    {
        // No preview plays while a level is loaded or while music is off.
        if (!SoundManager.Instance.music_on || LevelManager.Instance.isLevelLoaded)
        {
            return;
        }

        string soundName = LevelManager.Instance.GetLevelInfoWithIndex(currentLevelIndexOnList).levelPreviewSoundName;
        AudioClip clip = Resources.Load(SoundManager.Instance.musicPath + soundName) as AudioClip;

        // Restarts only when the clip has changed or has stopped, so returning to a level whose
        // preview is already playing does not restart it.
        if (musicSource.clip != clip || !musicSource.isPlaying)
        {
            musicSource.clip = clip;
            musicSource.Play();
        }
    }

    public void DisableMusic()
    {
        musicSource.Stop();
    }
}
