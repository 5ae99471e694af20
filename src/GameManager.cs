/*
 * Coordinates a level's life cycle and the menu boards around it. It listens to LevelManager's
 * load and start events, switches BoardManager boards, and decides between a loss, a quit or a win
 * when gameplay ends. Button handlers route through ShowLevelsBoard, GameRestartCurrentLevel and
 * SetPause. These methods read the shared flags IsPlaying, gameOver, levelWin, paused and
 * continueGame to reject calls that arrive in the wrong phase. It also counts sessions and
 * retention days from stored timestamps, and raises C# actions at game start, game over, win,
 * pause and unpause, with many steps also sending analytics through EventManager and
 * CMPInfocCalls.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Cached scene instance. The getter searches the scene with FindObjectOfType only while this
    /// is null, and returns null when no GameManager exists, so callers that can run without one
    /// must check.
    /// </summary>
    private static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameManager)) as GameManager;

                if (instance == null)
                { 
                    return null;
                }
            }
            return instance;
        }
    }

    #region public bool

    /// <summary>
    /// Read live from the level select board on every access, so it reflects the difficulty chosen
    /// there rather than a value saved when the level started.
    /// </summary>
    public bool UseHardMode
    {
        get
        {
            return
                LevelSelectBoardController.Instance.CurrentLevelHardMode;
        }
    }

    /// <summary>
    /// True from GameStart until GameOver or GameLevelWin; OnApplicationPause auto-pauses only
    /// while it is set.
    /// </summary>
    public bool IsPlaying
    {
        get;
        private set;
    }

    /// <summary>
    /// Static, so it is shared across instances; in this class it is set only by GamePlayNextLevel
    /// and never cleared.
    /// </summary>
    public static bool blockButtons = false;

    #endregion public bool

    #region public scrolls

    public Scroller shopBallsScroller;

    public Scroller shopHatsScroller;

    #endregion public scrolls

    #region rate me

    public RateMeController rateMeController;

    #endregion rate me

    #region public pause board
    public PauseBoardController pauseBoardController;
    #endregion public pause board

    #region Utils

    /// <summary>
    /// Stored in gameOverType before the loss board is shown; pauseMenu takes a separate path in
    /// GameOver that records a quit and shows no board.
    /// </summary>
    public enum GameOverType
    {
        defaultFalling,
        explosion,
        jumpFalling,
        pauseMenu,
        missclickFalling
    }

    /// <summary>
    /// Each action is invoked directly after a null check, so an exception thrown by one subscriber
    /// stops the calling method at that point.
    /// </summary>
    public System.Action OnGameStart;
    public System.Action OnGameOver;
    public System.Action OnGameLevelWin;
    public System.Action OnGamePause;
    public System.Action OnGameUnpause;

    /// <summary>
    /// Every entry is shown when play starts or resumes, and hidden on level load, on pause and at
    /// game over.
    /// </summary>
    public GuiRectAnim[] pauseButton;
    public GameObject gpgsButton;

    /// <summary>
    /// Set by the level load event and used as the id for progression analytics.
    /// </summary>
    public int currentLevelID;

    public ShopTutorialController shopTutorialController;
    public EnergyTutorialController energyTutorialController;

    /// <summary>
    /// Days since the stored first launch day, recomputed by UpdateDaysStatistics.
    /// </summary>
    public int todayRetentionDay = 0;
    public int sessionCount = 0;
    /// <summary>
    /// Unix seconds of the last app pause or counted session; -1 means none yet, which makes the
    /// first UpdateDaysStatistics call count a new session.
    /// </summary>
    private int lastApplicationPauseTime = -1;

    /// <summary>
    /// When true, the next level start replays the checkpoint brick animation. It is set by
    /// GameContinueCurrentLevel and cleared by game over, win, ShowLevelsBoard and the pause menu
    /// buttons.
    /// </summary>
    public bool continueGame = false;

    public GameOverType gameOverType;

    /// <summary>
    /// Minimum unscaled seconds between two accepted BackButton presses.
    /// </summary>
    private float blockBackButtonTime = 1f;
    private float lastBackButtonUseTime;
    #endregion Utils

    private void Awake()
    {
		// Awake runs before any Start, so these analytics calls precede level loading.
		// ServiceActive is deferred five seconds through Invoke, which takes the method name as a
		// string, so renaming After5SecondInfocCall without updating that string stops the call.
		CMPProvider.InitCMP();

        CMPInfocCalls.infocSessionID++;
        CMPInfocCalls.DancingBallPublic();
        CMPInfocCalls.GameShowStart();
        this.Invoke("After5SecondInfocCall", 5f);
    }

    private void After5SecondInfocCall()
    {
        CMPInfocCalls.ServiceActive();
    }

    private IEnumerator Start()
    {
        // These subscriptions go through LevelManager.Instance, so a LevelManager must exist when
        // this Start runs.
        LevelManager.Instance.OnLevelLoadStarts += HandleOnLevelLoadStart;
        LevelManager.Instance.OnLevelLoadIsDone += HandleOnLevelLoaded;
        LevelManager.Instance.OnLevelStarts += HandleOnLevelStarts;

        Application.targetFrameRate = 60;

        // Stays disabled until HandleOnLevelStarts re-enables it when a level actually starts.
        this.enabled = false;

        // On launch, the prelude video is shown when it is available; otherwise the level select
        // board is opened instead.
        if (VideoTutorialController.IsVideoAvailable(
                LevelManager.LevelID.Prelude))
        {
            VideoTutorialController.Instance.Show(
                LevelManager.LevelID.Prelude);
        }
        else
        {
            BoardManager.Instance.SwitchBoard(
                BoardManager.Board.levelSelect, 0.5f);
        }

        // PMIsReady runs either immediately, when the plugin manager is already ready, or later
        // when its ready event fires.
        if (PluginManager.IsPluginManagerReady)
        {
            PMIsReady();
        }
        else
        {
            PluginManager.PluginManagerIsReadyEvent += PMIsReady; 
        }

        // Yielding makes Start a coroutine, but all of the work above runs synchronously in the
        // first frame.
        yield return 0;
    }

    private void PMIsReady()
    {
        // FirstLaunchDay is written only while the stored value is still 0, as whole days since
        // 1970. It must be set before UpdateDaysStatistics so that retention is computed against
        // it.
        if (GameDataManager.GetInt(GameDataManager.PrefsType.FirstLaunchDay, 0) == 0)
        {
            GameDataManager.SetInt(GameDataManager.PrefsType.FirstLaunchDay, GetNowDays());
        }

        UpdateDaysStatistics();

        GameDataManager.SetInt(GameDataManager.PrefsType.UserLastGamePlayedDate, GetNowSeconds());
    }

    /// <summary>
    /// Going to the background pauses gameplay only when a level is running and not already paused,
    /// while returning to the foreground updates session and retention statistics. In both cases
    /// the current time is stored afterwards, so the next resume measures the time spent away.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (!this.paused)
            {
                if (IsPlaying)
                {
                    SetPause(true);
                }
            }
        }
        else
        {
            UpdateDaysStatistics();
        }

        lastApplicationPauseTime = GetNowSeconds();
    }

    /// <summary>
    /// Compares two different gaps against the time since the last pause: 60 seconds bumps the
    /// analytics session id, and PluginsBinding's newSessionTriggerInSeconds counts a new stored
    /// session. For example, with a pause at 1000, a resume at 1090 and a trigger of 300, the
    /// session id increments but sessionCount stays the same.
    /// </summary>
    private void UpdateDaysStatistics()
    {
        if (lastApplicationPauseTime == -1 || GetNowSeconds() - lastApplicationPauseTime >= 60) //60s
        {
            CMPInfocCalls.infocSessionID++;
        }

        // If FirstLaunchDay is still 0 because the plugin manager was not ready yet, this equals
        // the days since 1970; no retention event is sent in that case, because the method returns
        // below.
        todayRetentionDay = GetNowDays() - GameDataManager.GetInt(GameDataManager.PrefsType.FirstLaunchDay, 0);
        sessionCount = GameDataManager.GetInt(GameDataManager.PrefsType.SessionNumber, 0);

        // A new session is counted and stored even when the plugin manager is not ready; only the
        // Session analytics event waits for readiness, and it is not resent later for that
        // session.
        if (lastApplicationPauseTime == -1 || (GetNowSeconds() - lastApplicationPauseTime) >= PluginsBinding.Instance.newSessionTriggerInSeconds)
        {
            sessionCount++;
            lastApplicationPauseTime = GetNowSeconds();
            GameDataManager.SetInt(GameDataManager.PrefsType.SessionNumber, sessionCount);

            if (PluginManager.IsPluginManagerReady)
            {
                EventManager.TrackGAEvent(EventManager.GAEventType.Session, sessionCount);

                if (PluginsBinding.Instance.galmelorDebug)
                {
                    Debug.Log("[GalmeLor] Session: " + sessionCount);
                }
            }
        }

        // Retention is handled only once plugins are ready; earlier calls stop after updating the
        // counters.
        if (!PluginManager.IsPluginManagerReady)
        {
            if (PluginsBinding.Instance.galmelorDebug)
            {
                Debug.Log("[GalmeLor] (PMRE FALSE) ___ UpdateDaysStatistics: ___ GetNowDays() = " + GetNowDays() + ", todayRetentionDay = " + todayRetentionDay + ", FirstLaunchDay: " + GameDataManager.GetInt(GameDataManager.PrefsType.FirstLaunchDay, 0));
            }
            return;
        }

        if (PluginsBinding.Instance.galmelorDebug)
        {
            Debug.Log("[GalmeLor] PrefsType.LastRetentionSendDay: " + GameDataManager.GetInt(GameDataManager.PrefsType.LastRetentionSendDay, -1) + ", todayRetentionDay = " + todayRetentionDay);
        }

        // Sends Retention at most once per retention day by remembering the last day sent, and the
        // -1 default means day 0 is also sent on first launch. The stored session number is reset
        // to 0 after the new day's Session event, so the next counted session that day is number
        // 1.
        if (GameDataManager.GetInt(GameDataManager.PrefsType.LastRetentionSendDay, -1) != todayRetentionDay)
        {
            GameDataManager.SetInt(GameDataManager.PrefsType.LastRetentionSendDay, todayRetentionDay);
            EventManager.TrackGAEvent(EventManager.GAEventType.Retention, todayRetentionDay);

            GameDataManager.SetInt(GameDataManager.PrefsType.SessionNumber, 0);

            if (PluginsBinding.Instance.galmelorDebug)
            {
                Debug.Log("[GalmeLor] Retention: " + todayRetentionDay);
            }
        }

        if (PluginsBinding.Instance.galmelorDebug)
        {
            Debug.Log("[GalmeLor] (PMRE TRUE) _______ UpdateDaysStatistics: _______ GetNowDays() = " + GetNowDays() + ", todayRetentionDay = " + todayRetentionDay + 
                            ", sessionCount = " + sessionCount + ", elapsedSeconds: " + (GetNowSeconds() - lastApplicationPauseTime) + ", newSessionTriggerInSeconds = " + 
                            PluginsBinding.Instance.newSessionTriggerInSeconds + ", FirstLaunchDay: " + GameDataManager.GetInt(GameDataManager.PrefsType.FirstLaunchDay, 0));
        }
    }

    /// <summary>
    /// Runs when LevelManager begins loading; it records the id for progression events and applies
    /// the background colors before the level is shown.
    /// </summary>
    private void HandleOnLevelLoadStart(int levelID)
    {
        currentLevelID = levelID;
        SceneLookManager.Instance.SetBgColors(GameColorManager.Instance.GetBgColor());
    }

    /// <summary>
    /// After loading, the gameplay board is shown but the pause buttons stay hidden until
    /// GameStart, so pausing is not possible between load and start.
    /// </summary>
    private void HandleOnLevelLoaded(int levelID)
    {
        if (BoardManager.Instance != null)
        {
            BoardManager.Instance.SwitchBoard(BoardManager.Board.gameplay);
        }

        for (int i = 0; i < this.pauseButton.Length; i++)
        {
            this.pauseButton[i].Hide();
        }
    }

    /// <summary>
    /// Re-enables this component. For a checkpoint continue, it replays every AnimationPlay found
    /// among the depth 0 brick's persistent OnBall listeners from a quarter second before
    /// GameTimer's start time; for example, a start time of 12 gives 11.75. GetPersistentTarget
    /// only sees listeners assigned in the inspector, not ones added from code.
    /// </summary>
    private void HandleOnLevelStarts(int levelID)
    {
        this.enabled = true;

        if (continueGame)
        {
            var brick = SceneLookManager.Instance.GetBrickWithDepth(0);
            
            for (int i = 0; i < brick.OnBall.GetPersistentEventCount(); ++i)
            {
                var animationScript = brick.OnBall.GetPersistentTarget(i) as AnimationPlay;
                if (animationScript != null)
                {
                    animationScript.PlayFromTime(GameTimer.Instance.StartTime - 0.25f);
                }
            }
        }

        GameStart();
    }

    /// <summary>
    /// Resets the gameOver and levelWin flags that guard GameOver, shows the pause buttons and
    /// marks play as running. It then logs the progression start and raises OnGameStart last, so
    /// subscribers already see IsPlaying as true.
    /// </summary>
    public void GameStart()
    {
        this.gameOver = false;
        this.levelWin = false;

        for (int i = 0; i < this.pauseButton.Length; i++)
        {
            this.pauseButton[i].Show();
        }

        LevelSelectBoardController.Instance.needToClearCurrentLevelTemporaryUnlocked = true;

        IsPlaying = true;

        EventManager.LogProgressionEvent(GAProgressionStatus.Start, currentLevelID);

        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    public bool gameOver = false;
    public bool levelWin = false;

    /// <summary>
    /// IsPlaying is cleared before the guard, so a repeated call or a call after a win still stops
    /// play but does nothing else.
    /// </summary>
    public void GameOver(GameOverType type = GameOverType.defaultFalling)
    {
        if (PluginsBinding.Instance.galmelorDebug)
        {
            Debug.Log("GameOver: IsPlaying = " + IsPlaying +
                ", gameOver = " + gameOver + ", levelWin = " + levelWin);
        }
        IsPlaying = false;

        if (gameOver || levelWin)
            return;

        this.continueGame = false;
        GameTimer.Instance.startStep = 0;

        // Quitting from the pause menu records a quit and skips fail logging, energy loss, the
        // mission counter, progress saving and the game over board; every other type is recorded
        // as a loss.
        if (type == GameOverType.pauseMenu)
        {
            ExponeaManager.Instance.endLevelParameters.levelResult =
                ExponeaManager.EndLevelParameters.LevelResult.quit;
        }
        else
        {
            ExponeaManager.Instance.endLevelParameters.levelResult =
                ExponeaManager.EndLevelParameters.LevelResult.loss;

            if (!levelWin)
            {
                EventManager.LogProgressionEvent(GAProgressionStatus.Fail, currentLevelID);

                EnergyManager.Instance.DecreaseEnergy();

                // mission event finish level
                MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.finishPercent,
                    (int)GameplayProgressController.Instance.currentProgress);
            }

            if (GameplayProgressController.Instance)
            {
                GameplayProgressController.Instance.SaveProgress();
            }

            gameOverType = type;
            ShowGameOverBoard();
        }
        
        // From here on, both the quit and the loss paths mark the game over, hide the pause
        // buttons, raise OnGameOver and ask the tutorial manager to show the cause.
        this.gameOver = true;

        for (int i = 0; i < this.pauseButton.Length; i++)
        {
            this.pauseButton[i].Hide();
        }

        if (OnGameOver != null)
        {
            OnGameOver();
        }

        TutorialManager.Instance.ShowGameOverCause();
    }

    /// <summary>
    /// Records the win result and reports completion details when the stored progress for this
    /// level and difficulty is at least 100. It then sets levelWin and gameOver, so a later
    /// GameOver call returns early, saves progress and shows the end board, and finally updates
    /// progression logging and mission counters.
    /// </summary>
    public void GameLevelWin()
    {
        this.continueGame = false;
        GameTimer.Instance.startStep = 0;

        ExponeaManager.Instance.endLevelParameters.levelResult =
            ExponeaManager.EndLevelParameters.LevelResult.win;

        float progress = GameDataManager.Instance.GetLevelProgress(
            (int)LevelManager.Instance.currentLevelInfo.levelID,
            this.UseHardMode);

        // The retry count is read for the completion event first and increased afterwards, so the
        // event carries the count from before this completion.
        if (progress >= 100)
        {
            string difficulty = UseHardMode ? "extreme" : "normal";

            CMPInfocCalls.LevelComplete(
                (int)LevelManager.Instance.currentLevelInfo.levelID,
                LevelManager.Instance.currentLevelInfo.levelName,
                difficulty, MissionsManager.Instance.PlayerLevel,
                CMPInfocCalls.retryAmountForLevelID(
                    (int)LevelManager.Instance.currentLevelInfo.levelID,
                    difficulty),
                    PerfectTimeManager.Instance.CrownsCount);

            CMPInfocCalls.retryAmountIncreaseForLevelID(
                (int)LevelManager.Instance.currentLevelInfo.levelID,
                difficulty);
        }

        IsPlaying = false;
        levelWin = true;
        this.gameOver = true;

        if (GameplayProgressController.Instance)
        {
            GameplayProgressController.Instance.SaveProgress();
        }

        ShowGameOverBoard();

        EventManager.LogProgressionEvent(GAProgressionStatus.Complete, currentLevelID);

        MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.crowns,
            PerfectTimeManager.Instance.CrownsCount);

        MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.finishPercent,
            (int)GameplayProgressController.Instance.currentProgress);

        // A win with music switched off counts toward the winWithoutMusic mission.
        if (!SoundManager.Instance.music_on)
        {
            MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.winWithoutMusic, 1);
        }

        EventManager.OnLevelWinLogAppsFlyerEventIfNeeded();

        if (OnGameLevelWin != null)
        {
            OnGameLevelWin();
        }
    }

    /// <summary>
    /// Ignored when already paused, while the resume countdown runs, or after the level has ended;
    /// otherwise it plays the click and pauses.
    /// </summary>
    public void SetPauseButton()
    {
        if (paused)
            return;

        if (this.pauseBoardController.countdownIsRunning)
        {
            return;
        }

        if (gameOver || levelWin)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        SetPause(true);
    }

    public bool paused = false;

    /// <summary>
    /// Returns early when the state is unchanged, so repeated pause or resume requests do not
    /// switch boards twice. Pausing disables player and camera movement and sets Time.timeScale to
    /// 0, and resuming restores 1. GameTimer is told last, after the events have run.
    /// </summary>
    public void SetPause(bool state)
    {
        if (this.paused == state)
        {
            return;
        }

        this.paused = state;
        
        if (this.paused)
        {
            PlayerMovingTowards.Instance.enabled = false;
            CameraMove.Instance.enabled = false;
            // With timeScale at 0 scaled time stops, which is why the delayed UI waits in this
            // class use WaitForSecondsRealtime.
            Time.timeScale = 0;

            for (int i = 0; i < this.pauseButton.Length; i++)
            {
                this.pauseButton[i].Hide();
            }

            BoardManager.Instance.SwitchBoard(BoardManager.Board.pause);
            PerfectTimeManager.Instance.guiAnim.Hide();

            if (OnGamePause != null)
            {
                OnGamePause();
            }

            GameplayProgressController.Instance.HidePathMarkersRenderers();
        }
        else
        {
            PlayerMovingTowards.Instance.enabled = true;
            CameraMove.Instance.enabled = true;
            Time.timeScale = 1;

            for (int i = 0; i < this.pauseButton.Length; i++)
            {
                this.pauseButton[i].Show();
            }

            BoardManager.Instance.SwitchBoard(BoardManager.Board.gameplay);
            PerfectTimeManager.Instance.guiAnim.Show();

            if (OnGameUnpause != null)
            {
                OnGameUnpause();
            }

            GameplayProgressController.Instance.ShowPathMarkersRenderers();
        }

        GameTimer.Instance.SetPause(this.paused);
    }

    /// <summary>
    /// Unlike SetPause(false), this resets the pause state without switching boards, showing the
    /// pause buttons or the perfect time animation, or notifying GameTimer; it does nothing when
    /// not paused.
    /// </summary>
    public void ClearPauseFlag()
    {
        if (paused)
        {
            PlayerMovingTowards.Instance.enabled = true;
            CameraMove.Instance.enabled = true;
            Time.timeScale = 1;

            this.paused = false;

            if (OnGameUnpause != null)
            {
                OnGameUnpause();
            }

            GameplayProgressController.Instance.ShowPathMarkersRenderers();
        }
    }

    public void MenuPlayButtonDown()
    {
        EventManager.TrackEvent(EventManager.EventType.main_menu_play);

        ShowLevelsBoard();
    }

    public void GpgsButtonDown()
    {
        Application.OpenURL("market://details?id=com.velbevo.dancingball");
    }

    /// <summary>
    /// Ignored while LevelManager is busy. Otherwise it clears the continue state and logs a back
    /// event that depends on whether the player came from gameplay or the game over board. It then
    /// cancels any pending start and unloads the level before switching to level select.
    /// </summary>
    public void ShowLevelsBoard()
    {
        if (LevelManager.IsBusy)
        {
            return;
        }

        this.continueGame = false;
        GameTimer.Instance.startStep = 0;

        if (BoardManager.Instance.currentBoard == BoardManager.Board.gameplay)
        {
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrLevelStart_Back,
                LevelManager.Instance.currentLevelInfo.levelName);
        }
        else if (BoardManager.Instance.currentBoard == BoardManager.Board.gameOver)
        {
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_Back,
                LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);

            CMPInfocCalls.Revive(
                (int)LevelManager.Instance.currentLevelInfo.levelID,
                LevelManager.Instance.currentLevelInfo.levelName,
                GameManager.Instance.UseHardMode ? "extreme" : "normal",
                CMPInfocCalls.ReviveAction.close_btn, 0);
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        LevelManager.Instance.CancelLevelStart();
        LevelManager.Instance.UnloadLoadedLevel();

        BoardManager.Instance.SwitchBoard(BoardManager.Board.levelSelect);

        FadePlaneAndLoadingInfoControler.Instance.Hide(1.66f);
    }

    /// <summary>
    /// Keeps continueGame and startStep as they are, so GameContinueCurrentLevel can set them
    /// before calling this, while PauseButtonRestart resets them first. The board switches to
    /// loading before the unload and reload.
    /// </summary>
    public void GameRestartCurrentLevel()
    {
        if (LevelManager.IsBusy)
        {
            return;
        }

        ExponeaManager.Instance.startLevelParameters.startCause =
            ExponeaManager.StartLevelParameters.StartCause.retry;

        EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_Replay,
            LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);

        BoardManager.Instance.SwitchBoard(BoardManager.Board.loading);

        LevelManager.Instance.UnloadLoadedLevel();
        LevelManager.Instance.ReloadLevel();
    }

    /// <summary>
    /// Flags automatic display of the next level only when the current level is not the last one in
    /// levelsInfoList. With 10 levels, index 8 sets the flags and index 9 does not. In both cases
    /// the player returns to level select.
    /// </summary>
    public void GamePlayNextLevel()
    {
        if (LevelManager.Instance.GetIndexOfLevelInfo(
                LevelManager.Instance.currentLevelInfo)
            < LevelManager.Instance.levelsInfoList.Count - 1)
        {
            LevelSelectBoardController.Instance.automaticShowNextLevel = true;
            blockButtons = true;
        }

        ShowLevelsBoard();
    }

    /// <summary>
    /// Acts only while the continue-from-checkpoint board is shown. It sets the start step to the
    /// checkpoint brick depth, clamped to 0 when negative so that -1 becomes 0, then restarts the
    /// level, which keeps these values.
    /// </summary>
    public void GameContinueCurrentLevel()
    {
        if (BoardManager.Instance.currentBoard != BoardManager.Board.continueFromCheckpoint)
            return;

        this.continueGame = true;
        GameTimer.Instance.startStep = GameplayProgressController.Instance.GetCheckpointBrickDepth();

        if (GameTimer.Instance.startStep < 0)
            GameTimer.Instance.startStep = 0;

        GameRestartCurrentLevel();
    }

    public void ShowSettings()
    {
        CMPInfocCalls.InterfaceClickSettings();

        EventManager.TrackEvent(EventManager.EventType.main_menu_settings);
        EventManager.TrackGAEvent(EventManager.GAEventType.ScrMainMenu_SettingsButton);

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        BoardManager.Instance.SwitchBoard(BoardManager.Board.settings);
        Settings.Instance.HandleShow();
    }

    /// <summary>
    /// Chooses the analytics event and the missions scene from the board the player came from; any
    /// other board logs nothing and leaves missionsSystemScene unchanged.
    /// </summary>
    public void ShowMissionsPanel()
    {
        CMPInfocCalls.InterfaceClickMissions();

        switch (BoardManager.Instance.currentBoard)
        {
            case BoardManager.Board.levelSelect:
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrMainMenu_ChestButton);
                CMPInfocCalls.missionsSystemScene = CMPInfocCalls.MissionsSystemScene.main_page;
                break;

            case BoardManager.Board.gameplay:
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrLevelStart_Chest,
                    LevelManager.Instance.currentLevelInfo.levelName);
                CMPInfocCalls.missionsSystemScene =
                    CMPInfocCalls.MissionsSystemScene.enter_at_result_page;
                break;

            // On the end board, tapping while all missions are done and a chest is waiting logs an
            // open chest tap instead of a plain chest visit.
            case BoardManager.Board.gameOver:
                if (MissionsManager.Instance.AllMissionsAreDone &&
                    MissionsManager.Instance.WaitingForOpenChest)
                {
                    EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_openChestTap,
                        LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);
                }
                else
                {
                    EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_Chest,
                        LevelManager.Instance.currentLevelInfo.levelName);
                }
                CMPInfocCalls.missionsSystemScene =
                    CMPInfocCalls.MissionsSystemScene.enter_at_result_page;
                break;

            case BoardManager.Board.pause:
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrPause_Chest,
                    LevelManager.Instance.currentLevelInfo.levelName);
                CMPInfocCalls.missionsSystemScene =
                    CMPInfocCalls.MissionsSystemScene.pause_scene;
                break;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.missions);
    }

    public void ShowShop()
    {
        CMPInfocCalls.InterfaceClickSkins();
        CMPInfocCalls.Purchase(
            CMPInfocCalls.PurchaseItem.empty,
            CMPInfocCalls.PurchaseAction.display,
            string.Empty, 0, string.Empty, string.Empty);

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.shop);
    }

    public void HideShop()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.levelSelect);
    }

    public void ExitGameYes()
    {
        // Mission data is saved before the application is asked to quit.
        MissionsManager.Instance.SaveMissionsData();

        CMPInfocCalls.GameShowClose();
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        Application.Quit();
    }

    public void ExitGameNo()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.levelSelect);
    }

    /// <summary>
    /// Shows the continue-from-checkpoint offer when it can be shown, otherwise the game over
    /// board. When no ContinueFromCheckpointController exists in the scene, neither board is shown.
    /// </summary>
    private void ShowGameOverBoard()
    {
        if (ContinueFromCheckpointController.Instance)
        {
            if (ContinueFromCheckpointController.Instance.CanShow())
            {
                ContinueFromCheckpointController.Instance.Show();
            }
            else
            {
                GameOverBoard.Instance.Show(1f);
            }
        }
    }

    /// <summary>
    /// Epoch reference for GetNowSeconds and GetNowDays, which subtract it from the current UTC
    /// time.
    /// </summary>
    readonly System.DateTime janFirst1970 =
        new System.DateTime(1970, 1, 1);

    /// <summary>
    /// Seconds since 1970 in UTC, rounded to an int by Convert.ToInt32, used as timestamps for
    /// pause gaps and the last played date.
    /// </summary>
    public int GetNowSeconds()
    {
        return System.Convert.ToInt32((System.DateTime.Now.ToUniversalTime() - this.janFirst1970).TotalSeconds);
    }

    /// <summary>
    /// Whole days since 1970 in UTC. TimeSpan.Days truncates, so this value changes at UTC midnight
    /// rather than at local midnight.
    /// </summary>
    public int GetNowDays()
    {
        return (System.DateTime.Now.ToUniversalTime() - this.janFirst1970).Days;
    }

    public void ShowTutorialControlls(float delay)
    {
        StartCoroutine(ShowTutorialControllsAfter(delay));
    }

    /// <summary>
    /// Waits in real time, so it still fires while Time.timeScale is 0, then shows the tutorial
    /// board through its enum index and unblocks the back button.
    /// </summary>
    public IEnumerator ShowTutorialControllsAfter(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        BoardManager.Instance.boards[(int)BoardManager.Board.tutorial].Show();
        BoardManager.Instance.blockBackButton = false;
    }

    public void LoadDevelopementLevel(int developementLevelID)
    {
        LevelManager.Instance.LoadLevel(developementLevelID);
    }

    public void StartLevelGameplay()
    {
        if (PluginsBinding.Instance.galmelorDebug)
        {
            Debug.Log("[GalmeLor] StartLevelGameplay");
        }

        LevelManager.Instance.StartLevelGameplay();
    }

    /// <summary>
    /// Ignored during the resume countdown. It records a quit and ends the level through GameOver
    /// with pauseMenu, which skips the loss path, then returns to level select.
    /// </summary>
    public void PauseButtonMenu()
    {
        if (this.pauseBoardController.countdownIsRunning)
        {
            return;
        }

        this.continueGame = false;
        GameTimer.Instance.startStep = 0;

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        ExponeaManager.Instance.endLevelParameters.deathCause =
            ExponeaManager.EndLevelParameters.DeathCause.quit;

        GameOver(GameManager.GameOverType.pauseMenu);

        EventManager.TrackGAEvent(EventManager.GAEventType.ScrPause_Menu,
            LevelManager.Instance.currentLevelInfo.levelName);

        ShowLevelsBoard();
    }

    /// <summary>
    /// Same quit handling as PauseButtonMenu, but it restarts the level instead, and startStep is
    /// reset so the restart begins from the start.
    /// </summary>
    public void PauseButtonRestart()
    {
        if (this.pauseBoardController.countdownIsRunning)
        {
            return;
        }

        this.continueGame = false;
        GameTimer.Instance.startStep = 0;

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        ExponeaManager.Instance.endLevelParameters.deathCause =
            ExponeaManager.EndLevelParameters.DeathCause.quit;

        GameOver(GameManager.GameOverType.pauseMenu);

        EventManager.TrackGAEvent(EventManager.GAEventType.ScrPause_Restart,
            LevelManager.Instance.currentLevelInfo.levelName);

        GameRestartCurrentLevel();
    }

    /// <summary>
    /// Does not unpause directly; it starts the pause board countdown, and while that runs the
    /// menu, restart and resume buttons are ignored.
    /// </summary>
    public void PauseButtonResume()
    {
        if (this.pauseBoardController.countdownIsRunning)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        EventManager.TrackGAEvent(EventManager.GAEventType.ScrPause_Resume,
            LevelManager.Instance.currentLevelInfo.levelName);

        this.pauseBoardController.StartCountdown();
    }

    /// <summary>
    /// Logs an analytics event chosen by context: when a level is loaded, it depends on whether the
    /// level has ended or is running; otherwise, on whether the panel came from the play button
    /// with zero energy or from the plain energy button.
    /// </summary>
    public void ShowEnergyPanel(bool zeroEnergyAfterPlayButton = false)
    {
        CMPInfocCalls.InterfaceClickLives();
        CMPInfocCalls.Purchase(
            CMPInfocCalls.PurchaseItem.empty,
            CMPInfocCalls.PurchaseAction.display,
            string.Empty, 0, string.Empty, string.Empty);

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        if (LevelManager.Instance.isLevelLoaded)
        {
            if (GameManager.Instance.gameOver)
            {
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrEndGame_Energy,
                    LevelManager.Instance.currentLevelInfo.levelName, GameManager.Instance.levelWin);
            }
            else
            {
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrLevelStart_Energy,
                    LevelManager.Instance.currentLevelInfo.levelName);
            }
        }
        else
        {
            if (zeroEnergyAfterPlayButton)
            {
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrMainMenu_PlayGameShowEnergy,
                    LevelManager.Instance.GetLevelInfoWithIndex(
                        LevelSelectBoardController.Instance.currentLevelIndexOnList).levelName);
            }
            else
            {
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrMainMenu_EnergyButton);
            }
        }

        BoardManager.Instance.SwitchBoard(BoardManager.Board.energy);

        // The coroutine is started by name so that StopCoroutine with the same string can stop an
        // earlier pending popup first, leaving at most one running.
        if (zeroEnergyAfterPlayButton && energyTutorialController.CanShow())
        {
            StopCoroutine("ShowEnergyTutorialPopup");

            StartCoroutine("ShowEnergyTutorialPopup");
        }
    }

    /// <summary>
    /// Hides the energy board's controls, waits 1.2 seconds of real time, then shows the energy
    /// tutorial.
    /// </summary>
    IEnumerator ShowEnergyTutorialPopup()
    {
        BoardManager.Instance.boards[(int)BoardManager.Board.energy].HideControls();

        yield return new WaitForSecondsRealtime(1.2f);

        energyTutorialController.Show();
    }

    /// <summary>
    /// Debounced on unscaled time, so it also works while paused. With the last accepted press at
    /// 10.0 and a 1 second block, a press at 10.6 is ignored and one at 11.0 is accepted. Because
    /// lastBackButtonUseTime starts at 0, presses in the first second after launch are ignored too.
    /// </summary>
    public void BackButton()
    {
        if (lastBackButtonUseTime + blockBackButtonTime > Time.unscaledTime)
        {
            return;
        }

        lastBackButtonUseTime = Time.unscaledTime;

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        // Only energy, missions and settings log an event; navigation for every board is left to
        // BoardManager.BackBoard.
        switch (BoardManager.Instance.currentBoard)
        {
            case BoardManager.Board.energy:
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrEnergy_Back);
                break;
            case BoardManager.Board.missions:
                EventManager.TrackGAEvent(EventManager.GAEventType.ScrMissionScreen_BackButton);
                break;

			case BoardManager.Board.settings:
				EventManager.TrackGAEvent(EventManager.GAEventType.ScrSettings_SMBack);
				break;
        }

        Debug.Log("Button Back; currentBoard = " + BoardManager.Instance.currentBoard +
            ", IsPlaying = " + IsPlaying);

        BoardManager.Instance.BackBoard();
    }

    public void RestoreIAppButton()
    {
        CMPInfocCalls.InterfaceClickRestorePurchase();
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        PluginsBinding.Instance.RestoreInapps();
    }

    public void ShowDiamondShop()
    {
        CMPInfocCalls.InterfaceClickDiamonds();

        CMPInfocCalls.Purchase(
            CMPInfocCalls.PurchaseItem.empty,
            CMPInfocCalls.PurchaseAction.display,
            string.Empty, 0, string.Empty, string.Empty);

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.diamondShop);
    }

    public void ShowLeaderboards ()
    {
        CMPInfocCalls.InterfaceClickLeaderboards();

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        PluginsBinding.Instance.ShowLeaderboard(PluginsBinding.LeaderboardName.PlayerLevel);
    }
}
