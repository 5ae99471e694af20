/*
 * Runs the missions board UI: it builds per-slot mission frames for both the missions board and
 * the game-over board, keeps a persisted countdown to the next missions change, and shows
 * whichever of the missions view, chest button or countdown fits the manager's state. Update ticks
 * once per real second. When the countdown ends, and no chest is pending or opening, it pays out
 * uncollected rewards, resets the ad counter and the timer, slides in fresh frames and asks
 * MissionsManager for new missions. Opening the chest runs a coroutine that collects missions,
 * slides the frames out and may route to the push-registration prompt. Update also eases the level
 * bar and applies a level-up when it fills. Gameplay notifications are queued and shown one at a
 * time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class MissionsBoardController : MonoBehaviour
{
    public Color[] buttonStateColors;
    public Color[] buttonStateSecondColors;

    public Transform buttonsParent;
	public Transform gameOverBoardButtonsParent;

    [HideInInspector]
    public MissionFrame[] missionFrames;
    public MissionFrame[] gameOverMissionFrames;
    
    private Transform[] missionFramesTrans;
    /// <summary>
    /// Local x the frames slide to when hidden on the right. The hide animation also measures its
    /// 100-unit snap distance from this value.
    /// </summary>
    public float hideRightPosX;
    public float hideLeftPosX;
    /// <summary>
    /// These per-slot arrays are sized to MissionsManager.constMissionsCount in Awake and indexed
    /// by mission slot.
    /// </summary>
    private Vector3[] hideRightPoss;
    private Vector3[] hideLeftPoss;
    private Vector3[] showPoss;
    private float[] buttonsSpeed;
    
    /// <summary>
    /// Taken from the same GameObject in Awake; the chest coroutine uses it to hide and reshow the
    /// board controls.
    /// </summary>
    private BoardAnim myBoardAnim;

    public MissionsIcon[] missionsButtons;

    public int Diamonds
    {
        get
        {
            return diamonds;
        }
        // Persists the balance, reports it as the gems balance, then writes it into every diamonds
        // text with a size picked by string length. Example: 1234567 formats as "1,234,567" under
        // a comma-grouping culture, so it has length 9 and uses diamondsFontSizes[9] = 65. The
        // separator comes from the current culture, so the length can vary by locale.
        set
        {
            diamonds = value;
            GameDataManager.SetInt(GameDataManager.PrefsType.diamonds, diamonds);
            ExponeaManager.Instance.UpdateGameState(ExponeaManager.GameStateParameters.gems_balance, (int)diamonds);

            string diamondsString = diamonds.ToString("N0");

            int fontSizeIndex = diamondsString.Length;
            // Strings of 14 characters or more clamp to the last entry, 40.
            if (fontSizeIndex >= diamondsFontSizes.Length)
            {
                fontSizeIndex = diamondsFontSizes.Length - 1;
            }

            for (int i = 0; i < diamondsTxt.Length; i++)
            {
                diamondsTxt[i].fontSize = diamondsFontSizes[fontSizeIndex];
                diamondsTxt[i].text = diamondsString;
            }
        }
    }

    /// <summary>
    /// Indexed by the formatted length, so longer numbers get smaller text. Index 0 is never
    /// reached because ToString always returns at least one character.
    /// </summary>
    private int[] diamondsFontSizes = { 120, 120, 120, 120, 100, 100, 90, 80, 65, 65, 60, 50, 50, 40 };

    /// <summary>
    /// True while the counter is positive. The counter is decremented by UnlockMissionByVideoAd and
    /// refilled from config on each missions change.
    /// </summary>
    public bool AllowWatchAd {
        get
        {
            return availableWatchAdCounter > 0;
        }
    }

    public Text levelTxt;
    public Text missionsTime;
    public Text toNewMissionsTime;
    public Text toNewMissionsTimeGameOver;    
    public Image levelProgressBar;

    public GuiRectAnim[] openChestAnims;
    public GuiRectAnim gameplayMissionNotificationAnim;
    private MissionFrame gameplayMissionFrame;

    public GuiRectAnim missionsTimeAnim;
	public GuiRectAnim toNewMissionsTimeAnim;

    public Text[] diamondsTxt;
    public Text chestDiamondsTxt;
    private ObscuredInt diamonds = 0;
    
    private int chestRewardForMission = 20;

    /// <summary>
    /// Fill value the level bar eases toward in Update while lerpLevelUpProgress is set.
    /// </summary>
    private float targetLevelUpProgress;
    public bool lerpLevelUpProgress;

    public Image missionsProgressBar;

	public GameObject gameOverBoard_toNewMissionsTimeObject;
	public GameObject gameOverBoard_missionsObject;

    //new missions
    private int[] missionChangeTimes = new int[] { 30, 60, 120, 240};
    /// <summary>
    /// Unix epoch; GetNowSeconds subtracts it from the current UTC time.
    /// </summary>
    private DateTime janFirst1970 = new DateTime(1970, 1, 1);
    private string tmpTimeString = string.Empty;
    /// <summary>
    /// Persisted under "missionAdWatchedForSet" so it survives restarts.
    /// </summary>
    private int availableWatchAdCounter = 0;

    public Transform openChestParticlesTransform;

    /// <summary>
    /// Set for the whole chest sequence. It blocks a second chest tap, and it stops Update from
    /// rolling new missions mid-animation.
    /// </summary>
    private bool openChestAnimCorIsRunning = false;

    /// <summary>
    /// Private and only ever set to true, so the YES handler runs at most once per component
    /// lifetime.
    /// </summary>
    private bool buttonRegisterLocalNotificationYESused = false;

    private void Awake()
    {
        // Restores the remaining ad skips; on first run it uses the config default.
        availableWatchAdCounter = GameDataManager.PlayerPrefsGetInt("missionAdWatchedForSet", ParametersFromConfig.AVAILABLE_MISSION_SKIP_WATCH_AD_COUNTER);

        // Starting empty makes the first UpdateMissionsIcons call animate the bar up from zero.
        levelProgressBar.fillAmount = 0;

        // Assigning through the property, not the field, so the texts and font size are filled at
        // startup; the loaded value is also written back and reported.
        Diamonds = GameDataManager.GetInt(GameDataManager.PrefsType.diamonds, 0);
        myBoardAnim = GetComponent<BoardAnim>();

        gameplayMissionFrame = gameplayMissionNotificationAnim.GetComponent<MissionFrame>();

        //setup missions anims
        {
            missionFramesTrans = new Transform[MissionsManager.constMissionsCount];
            hideRightPoss = new Vector3[MissionsManager.constMissionsCount];
            hideLeftPoss = new Vector3[MissionsManager.constMissionsCount];
            showPoss = new Vector3[MissionsManager.constMissionsCount];
            buttonsSpeed = new float[MissionsManager.constMissionsCount];
            missionFrames = new MissionFrame[MissionsManager.constMissionsCount];
            gameOverMissionFrames = new MissionFrame[MissionsManager.constMissionsCount];
            
            GameObject go = null;
            // The first child of buttonsParent is the template. Slot 0 uses it directly and slots
            // 1 and up are clones of it, because go is only assigned when i is 0. The game-over
            // board gets its own clone for every slot, including slot 0.
            for (int i = 0; i < MissionsManager.constMissionsCount; i++)
            {
                if (i == 0)
                {
                    go = buttonsParent.GetChild(i).gameObject;
                    missionFramesTrans[i] = go.transform;
                }
                else
                {
                    GameObject newGo = GameObject.Instantiate(go);
                    missionFramesTrans[i] = newGo.transform;
                    missionFramesTrans[i].SetParent(buttonsParent, false);
                    missionFramesTrans[i].localScale = Vector3.one;   
                }

                // Frames stack downward 140 units apart: slot 0 at y = -100 and slot 2 at y =
                // -380. The hidden positions keep the same y and differ only in x.
                showPoss[i] = new Vector3(0, -100 - 140 * i, 0);
                hideRightPoss[i] = new Vector3(hideRightPosX, -100 - 140 * i, 0);
                hideLeftPoss[i] = new Vector3(hideLeftPosX, -100 - 140 * i, 0);
                // Lerp rate per second falls with index: 5, 4.5, 4 and 3.5 for slots 0 to 3, so
                // lower frames trail the upper ones.
                buttonsSpeed[i] = (4 - i) * 0.5f + 3f;

                missionFramesTrans[i].localPosition = showPoss[i];

                missionFrames[i] = missionFramesTrans[i].GetComponent<MissionFrame>();
                missionFrames[i].SetIndex(i);

                GameObject gameoverGo = GameObject.Instantiate(go);
                gameoverGo.transform.SetParent(gameOverBoardButtonsParent, false);
                // Game-over copies share the main frames' local layout.
                gameoverGo.transform.localPosition = missionFramesTrans[i].localPosition;
                gameoverGo.transform.localScale = Vector3.one;
                gameOverMissionFrames[i] = gameoverGo.GetComponent<MissionFrame>();
                gameOverMissionFrames[i].SetIndex(i);
            }
        }


        // Restores the stored deadline, or on first run uses now plus the current interval. Saving
        // right away persists that default.
        timeOfNextMissionsChange = GameDataManager.GetInt(GameDataManager.PrefsType.nextMissionsChangeTime, GetNowSeconds() + GetMissionChangeInterval());
        SaveTimePrefs();

        // Schedules the local notification for the remaining seconds. The value is negative if the
        // deadline has already passed.
        PluginsBinding.Instance.SetLocalNotification(timeOfNextMissionsChange - GetNowSeconds(), "New missions available! Play now to open chest with gems!", true);
    }

    void Start()
    {
        Translator.LanguageChanged += HandleLanguageChange;

        for (int i = 0; i < openChestAnims.Length; i++)
        {
            openChestAnims[i].Hide();
        }

        // With all missions done, the chest already opened and time left, frames start parked off
        // to the right, matching where the chest coroutine leaves them.
        if (MissionsManager.Instance.AllMissionsAreDone
            && !MissionsManager.Instance.WaitingForOpenChest
            && GetSecondsToTimerEnd() > 0)
        {
            for (int i = 0; i < missionFramesTrans.Length; i++)
            {
                missionFramesTrans[i].localPosition = hideRightPoss[i];
            }
        }

        UpdateBoard(false);
    }

    /// <summary>
    /// The frame sets are refreshed index by index from currentActiveMissions, so that array must
    /// have at least constMissionsCount entries. Three states follow: missions still open (show the
    /// timer), all done with the chest pending (chest button animates only on board show), and all
    /// done with the chest opened (countdown shown only on board show). The onBoardShow flag also
    /// sends the display analytics call.
    /// </summary>
    public void UpdateBoard(bool onBoardShow = false)
    {
        if (onBoardShow)
        {
            CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName,
                    MissionsManager.Instance.PlayerLevel, CMPInfocCalls.missionsSystemScene, CMPInfocCalls.MissionsSystemComplete.complete_0, CMPInfocCalls.MissionsSystemAction.display_interface);
        }

        for (int i = 0; i < missionFrames.Length; i++)
        {
            missionFrames[i].UpdateView(MissionsManager.Instance.currentActiveMissions[i]);
            gameOverMissionFrames[i].UpdateView(MissionsManager.Instance.currentActiveMissions[i]);
        }

        bool allMissionsAreDone = MissionsManager.Instance.AllMissionsAreDone;
        bool waitingForChest = MissionsManager.Instance.WaitingForOpenChest;

        if (allMissionsAreDone)
        {
            if (waitingForChest)
            {
                if (onBoardShow)
                {                    
                    ShowOpenChestButtonAnim();
                }
                toNewMissionsTimeAnim.Hide();
				gameOverBoard_toNewMissionsTimeObject.SetActive (false);
				gameOverBoard_missionsObject.SetActive (true);
            }
            else
            {
                if (onBoardShow)
                {
                    toNewMissionsTimeAnim.Show();
					gameOverBoard_toNewMissionsTimeObject.SetActive (true);
					gameOverBoard_missionsObject.SetActive (false);
                    ForceUpdateTimeText();
                }
            }

            missionsTimeAnim.Hide();
        }
        else
        {
            missionsTimeAnim.Show();
            toNewMissionsTimeAnim.Hide();
			gameOverBoard_toNewMissionsTimeObject.SetActive (false);
			gameOverBoard_missionsObject.SetActive (true);
            ForceUpdateTimeText();
        }


        int doneMissionsCount = MissionsManager.Instance.DoneMissionsCount;

        if (doneMissionsCount == 0)
        {
            // Only ever hidden here; nothing in this method turns it back on.
            chestDiamondsTxt.gameObject.SetActive(false);
        }

        // Each done mission adds 0.25, so 3 done gives 0.75 and 4 fill the bar. After the chest is
        // opened the bar stays empty until new missions arrive.
        if (allMissionsAreDone && !waitingForChest)
        {
            missionsProgressBar.fillAmount = 0;
        }
        else
        {
            missionsProgressBar.fillAmount = doneMissionsCount * 0.25f;
        }
    }

    /// <summary>
    /// Applies the same game-over panel toggles as UpdateBoard, without refreshing any frames.
    /// </summary>
    public void UpdateInformationOnGameOverBoard()
    {
        if (MissionsManager.Instance.AllMissionsAreDone)
        {
            if (MissionsManager.Instance.WaitingForOpenChest)
            {
                gameOverBoard_toNewMissionsTimeObject.SetActive (false);
                gameOverBoard_missionsObject.SetActive (true);
            }
            else
            {
                gameOverBoard_toNewMissionsTimeObject.SetActive (true);
                gameOverBoard_missionsObject.SetActive (false);
            }
        }
        else
        {
            gameOverBoard_toNewMissionsTimeObject.SetActive (false);
            gameOverBoard_missionsObject.SetActive (true);
        }
    }

    public void ShowOpenChestButtonAnim()
    {
        if (BoardManager.Instance.currentBoard == BoardManager.Board.missions)
        {
            EventManager.TrackGAEvent(EventManager.GAEventType.ScrMissionScreen_OpenChestAvailable);
        }

        for (int i = 0; i < openChestAnims.Length; i++)
        {
            openChestAnims[i].Hide();
        }

        // Coroutines are started by name so these name-based StopCoroutine calls can cancel them.
        // The slide-in animation and any earlier pending chest reveal are stopped before
        // restarting.
        StopCoroutine("ShowNewMissionsAnimCor");
        StopCoroutine("ShowOpenChestButton");
        StartCoroutine("ShowOpenChestButton");
    }

    IEnumerator ShowOpenChestButton()
    {
        // Realtime wait, so the reveal still happens when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(1f);

        for (int i = 0; i < openChestAnims.Length; i++)
        {
            openChestAnims[i].Show();
        }
    }


    public void UpdateMissionsIcons()
    {
        // state is the done count, reset to 0 when every mission is done and the chest is already
        // opened. Example: 4 done with the chest pending gives 4; after opening, it gives 0.
        int state = 0;
        for (int i = 0; i < MissionsManager.Instance.currentActiveMissions.Length; i++)
        {
            if (MissionsManager.Instance.currentActiveMissions[i].isDone)
            {
                state++;
            }
        }

        if (state == MissionsManager.Instance.currentActiveMissions.Length 
            && !MissionsManager.Instance.WaitingForOpenChest)
        {
            state = 0;
        }

        for (int i = 0; i < missionsButtons.Length; i++)
        {
            missionsButtons[i].UpdateView(state, MissionsManager.Instance.UncollectedMissionsCount, MissionsManager.Instance.PlayerLevel);
        }

        levelTxt.text = Translator.GetValidatedString("LEVEL") + " <color=#ffff00ff>" + MissionsManager.Instance.PlayerLevel + "</color>";

        // Update picks this up and eases the level bar toward the manager's progress.
        targetLevelUpProgress = MissionsManager.Instance.PlayerLevelUpProgres;
        lerpLevelUpProgress = true;
    }

    private void HandleLanguageChange(string langName)
    {
        levelTxt.text = Translator.GetValidatedString("LEVEL") + " <color=#ffff00ff>" + MissionsManager.Instance.PlayerLevel + "</color>";
    }

    public void StartOpenChestAnim()
    {
        if(openChestAnimCorIsRunning)
        {
            return;
        }

        // The flag is set before the coroutine starts, so a repeat tap in the same frame returns
        // at the guard.
        EventManager.TrackGAEvent(EventManager.GAEventType.ScrMissionScreen_OpenChestTap);
        CMPInfocCalls.MissionsSystem((int)LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName,
                    MissionsManager.Instance.PlayerLevel, CMPInfocCalls.missionsSystemScene, CMPInfocCalls.MissionsSystemComplete.complete_4, CMPInfocCalls.MissionsSystemAction.open_chest);
        
        openChestAnimCorIsRunning = true;
        StartCoroutine(StartOpenChestAnimCor());

        for (int i = 0; i < openChestAnims.Length; i++)
        {
            openChestAnims[i].Hide();
        }
    }

    /// <summary>
    /// Collects every non-skipped, uncollected mission 0.25 s apart and marks per-level missions as
    /// used. It then grants the chest reward, clears WaitingForOpenChest and refreshes the icons.
    /// After that it empties the bar, slides the frames out, shows the countdown and may open the
    /// push prompt. All waits are realtime.
    /// </summary>
    IEnumerator StartOpenChestAnimCor()
    {
        myBoardAnim.HideControls();
        yield return new WaitForSecondsRealtime(0.25f);

        for (int i = 0; i < MissionsManager.Instance.currentActiveMissions.Length; i++)
        {
            if (MissionsManager.Instance.currentActiveMissions[i].isSkipped)
            {
                continue;
            }

            if (!MissionsManager.Instance.currentActiveMissions[i].isCollected)
            {
                missionFrames[i].CollectMission(false);
                yield return new WaitForSecondsRealtime(0.25f);
            }

            if (MissionsManager.Instance.currentActiveMissions[i].missionScope == MissionsManager.MissionScope.perLevel)
            {
                // Marking happens even for missions already collected, as long as they are not
                // skipped.
                MissionsManager.Instance.SetMissionPerLevelAsUsed((int)MissionsManager.Instance.currentActiveMissions[i].type, MissionsManager.Instance.currentActiveMissions[i].levelID);
            }
        }

        MissionsManager.Instance.CollectRewardForChest();

        ParticlesManager.Instance.ShowParticles(new Color(1, 0.5f, 0), openChestParticlesTransform.position, 125);
        SoundManager.Instance.Play(SoundManager.Sound.openChest);
        // Cleared before UpdateMissionsIcons so the icon state drops to 0 for the finished set.
        MissionsManager.Instance.WaitingForOpenChest = false;
        UpdateMissionsIcons();

        //hide progressBar
        {
            float startTime = Time.unscaledTime;
            float factor = 0;
            do
            {
                // factor counts real seconds. The fill reaches 0 after about 0.25 s (1 - 0.25 *
                // 4), and the loop keeps running until a full second has passed.
                factor += Time.unscaledDeltaTime;
                missionsProgressBar.fillAmount = 1 - factor * 4;

                yield return null;
            }
            while (factor < 1);
            missionsProgressBar.fillAmount = 0;
        }

        //hide missions board
        {
            // Each frame eases toward its right hide position and snaps once within 100 units of
            // hideRightPosX. The loop ends when the last slot snaps; that slot has the lowest
            // speed, so from a shared starting x the others are parked first.
            bool animIsDone = false;
            do
            {
                for (int i = 0; i < missionFramesTrans.Length; i++)
                {
                    missionFramesTrans[i].localPosition = Vector3.Lerp(missionFramesTrans[i].localPosition, hideRightPoss[i], buttonsSpeed[i] * Time.unscaledDeltaTime);
                    if (Mathf.Abs(missionFramesTrans[i].localPosition.x - hideRightPosX) < 100)
                    {
                        missionFramesTrans[i].localPosition = hideRightPoss[i];
                        if (i == missionFramesTrans.Length - 1)
                        {
                            animIsDone = true;
                        }
                    }
                }

                yield return null;
            }
            while (!animIsDone);
        }

        // With a second or less left, the countdown is skipped because Update is about to roll new
        // missions.
        if(GetSecondsToTimerEnd() > 1)
        {
            toNewMissionsTimeAnim.Show();
			gameOverBoard_toNewMissionsTimeObject.SetActive (true);
			gameOverBoard_missionsObject.SetActive (false);
            ForceUpdateTimeText();
        }

        myBoardAnim.Show();
        yield return new WaitForSecondsRealtime(0.5f);

        // board registration for local notification
        if (CanShowRegisterPushPopup())
        {
            BoardManager.Instance.SwitchBoard(BoardManager.Board.registerLocalNotifications);
        }

        yield return new WaitForSecondsRealtime(0.5f);
        // Cleared only after the final wait, so Update cannot generate new missions until the
        // whole sequence, prompt included, has finished.
        openChestAnimCorIsRunning = false;
    }

    // board registration for local notification

    private bool CanShowRegisterPushPopup()
    {
        //register local notification count
        int regCount = GameDataManager.PlayerPrefsGetInt("rlnc", 0, true, true);

        if (regCount == 0)
        {
            GameDataManager.PlayerPrefsSetInt("rlnc", 6, true);
            return true;
        }

        else if (regCount < 0)
        {
            return false;
        }
        else
        {
            GameDataManager.PlayerPrefsSetInt("rlnc", regCount - 1, true);
            return false;
        }
    }


    public void RegisterLocalNotificationYES()
    {
        if(buttonRegisterLocalNotificationYESused)
        {
            return;
        }
        buttonRegisterLocalNotificationYESused = true;

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        // Writing -1 stops CanShowRegisterPushPopup from ever returning true again.
        GameDataManager.PlayerPrefsSetInt("rlnc", -1, true);

        PluginsBinding.Instance.RegisterPush();
        // The delayed BackAfterRegister is found by name through Invoke.
        Invoke("BackAfterRegister", 0.66f);
    }

    private void BackAfterRegister()
    {
        BoardManager.Instance.BackBoard();
    }

    /// <summary>
    /// Leaves the counter untouched, so the 7-call cycle carries on.
    /// </summary>
    public void RegisterLocalNotificationNO()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.BackBoard();
    }


    public void ShowNewMissionsAnim()
    {
        StopCoroutine("ShowNewMissionsAnimCor");
        StartCoroutine("ShowNewMissionsAnimCor");
    }

    /// <summary>
    /// Snaps every frame to its left hide position and eases them all toward the shown positions.
    /// It finishes when the slowest, last slot's x is within 2 units of 0, then snaps all frames
    /// exactly into place.
    /// </summary>
    IEnumerator ShowNewMissionsAnimCor()
    {
        bool animIsDone = false;

        for (int i = 0; i < missionFramesTrans.Length; i++)
        {
            missionFramesTrans[i].localPosition = hideLeftPoss[i];
        }

        do
        {
            for (int i = 0; i < missionFramesTrans.Length; i++)
            {
                missionFramesTrans[i].localPosition = Vector3.Lerp(missionFramesTrans[i].localPosition, showPoss[i], buttonsSpeed[i] * Time.unscaledDeltaTime);
                if (i == missionFramesTrans.Length - 1)
                {
                    if (Mathf.Abs(missionFramesTrans[i].localPosition.x) < 2)
                    {
                        animIsDone = true;
                    }
                }
            }

            yield return null;
        }
        while (!animIsDone);

        for (int i = 0; i < missionFramesTrans.Length; i++)
        {
            missionFramesTrans[i].localPosition = showPoss[i];
        }
    }

    #region MISSIONS_TIME

    /// <summary>
    /// Returns seconds, for example 30 min × 60 = 1800 s at index 0.
    /// </summary>
    int GetMissionChangeInterval()
    {
        int missionChangeIntervalBrickIndex = GameDataManager.GetInt(GameDataManager.PrefsType.missionChangeIntervalBrickIndex, 0);

        if (missionChangeIntervalBrickIndex < missionChangeTimes.Length)
        {
            return missionChangeTimes[missionChangeIntervalBrickIndex] * 60;
        }

        return ParametersFromConfig.GAME_NEW_MISSIONS_INTERVAL_IN_MIN * 60;
    }

    public void IncrementMissionChangeIntervalIndex()
    {
        int missionChangeIntervalBrickIndex = GameDataManager.GetInt(GameDataManager.PrefsType.missionChangeIntervalBrickIndex, 0);

        // The index stops at the array length, which then selects the config interval.
        if (missionChangeIntervalBrickIndex < missionChangeTimes.Length)
        {
            GameDataManager.SetInt(GameDataManager.PrefsType.missionChangeIntervalBrickIndex, missionChangeIntervalBrickIndex + 1);
        }
    }

    int GetNowSeconds()
    {
        // Convert.ToInt32 rounds the fractional seconds to the nearest whole number.
        return Convert.ToInt32((DateTime.Now.ToUniversalTime() - janFirst1970).TotalSeconds);
    }

    /// <summary>
    /// Persisted deadline in Unix seconds; it converts implicitly to and from int in the arithmetic
    /// below.
    /// </summary>
    private ObscuredInt timeOfNextMissionsChange;

    /// <summary>
    /// Splits seconds into hours, minutes and seconds. Example: 3725 gives h = 1, m = 62 - 60 = 2
    /// and rest = 3725 - 120 - 3600 = 5, shown as "01:02:05". 125 gives "02:05". Hours are not
    /// capped, so 100 hours prints three digits.
    /// </summary>
    string GetTimeString(int sec)
    {
        int rest = sec;
        int m = sec / 60;
        int h = sec / 60 / 60;

        m = m - h * 60;
        rest = rest - m * 60 - h * 3600;

        if (h > 0)
        {
            return h.ToString("00") + ":" + m.ToString("00") + ":" + rest.ToString("00");
        }
        else
        {
            return m.ToString("00") + ":" + rest.ToString("00");
        }
    }
    
    void UpdateTxt(int sec)
    {
        // A deadline that has already passed shows as zero rather than a negative time.
        if(sec < 0)
        {
            sec = 0;
        }

        tmpTimeString = GetTimeString(sec);

        // Inactive icons are skipped.
        for (int i = 0; i < missionsButtons.Length; i++)
        {
            if (missionsButtons[i].gameObject.activeSelf)
            {
                missionsButtons[i].UpdateTime(tmpTimeString);
            }
        }

        // Each label is rewritten only while its panel is shown or its board is current.
        if(missionsTimeAnim.show)
        {
            missionsTime.text = Translator.GetValidatedString("TIMELEFT") + " <color=#ffff00ff>" + tmpTimeString + "</color>";
        }
        if(toNewMissionsTimeAnim.show)
        {
            toNewMissionsTime.text = Translator.GetValidatedString("NewMissionsAvailableIn") + " <color=#ffff00ff>" + tmpTimeString + "</color>";
        }
        if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver)
        {
            toNewMissionsTimeGameOver.text = Translator.GetValidatedString("NewMissionsAvailableIn") + " <color=#ffff00ff>" + tmpTimeString + "</color>";
        }
    }

    public void SaveTimePrefs()
    {
        GameDataManager.SetInt(GameDataManager.PrefsType.nextMissionsChangeTime, timeOfNextMissionsChange);
    }

    int GetSecondsToTimerEnd()
    {
        int sec = timeOfNextMissionsChange - GetNowSeconds();

        if(sec < 0)
        {
            sec = 0;
        }

        return sec;
    }

    /// <summary>
    /// Refreshes the texts immediately instead of waiting for the next one-second tick.
    /// </summary>
    void ForceUpdateTimeText()
    {
        UpdateTxt(timeOfNextMissionsChange - GetNowSeconds());
    }

    /// <summary>
    /// Starts at 0, so the first Update ticks at once.
    /// </summary>
    private float nextStepTime;
    
    void Update()
    {
        // missions
        {
            // Throttles the timer work to once per real second.
            if (Time.realtimeSinceStartup > nextStepTime)
            {
                nextStepTime = Time.realtimeSinceStartup + 1;

                int secondsLeft = timeOfNextMissionsChange - GetNowSeconds();

                if (secondsLeft <= 0)
                {
                    UpdateTxt(secondsLeft);

                    // While the chest is pending or its coroutine is running, nothing happens. The
                    // timer stays at 00:00 and the check repeats every second.
                    if(MissionsManager.Instance.AllMissionsAreDone 
                        && MissionsManager.Instance.WaitingForOpenChest)
                    {

                    }
                    else if(openChestAnimCorIsRunning)
                    {

                    }
                    else
                    {
                        MissionsManager.Instance.AddUncollectedMissionsReward();

                        // A new missions set also restores the full number of ad skips.
                        availableWatchAdCounter = ParametersFromConfig.AVAILABLE_MISSION_SKIP_WATCH_AD_COUNTER;
                        GameDataManager.PlayerPrefsSetInt("missionAdWatchedForSet", availableWatchAdCounter);

                        ResetMissionsTime();
                        ShowNewMissionsAnim();

                        MissionsManager.Instance.GenerateNewMissions();
                    }
                }
                else
                {
                    UpdateTxt(secondsLeft);
                }
            }
        }

        // level up
        {
            if (lerpLevelUpProgress)
            {
                // Eases by a fraction of 3 × deltaTime per frame and snaps within 0.01. Because of
                // the snap, the fill can equal exactly 1 only when the target is 1, which triggers
                // the level-up.
                levelProgressBar.fillAmount = Mathf.Lerp(levelProgressBar.fillAmount, targetLevelUpProgress, Time.unscaledDeltaTime * 3f);

                if (Mathf.Abs(targetLevelUpProgress - levelProgressBar.fillAmount) < 0.01f)
                {
                    levelProgressBar.fillAmount = targetLevelUpProgress;
                    lerpLevelUpProgress = false;
                }

                if (levelProgressBar.fillAmount == 1)
                {
                    ApplyLevelUp();
                }
            }
        }
    }

    /// <summary>
    /// Plays the level-up sound except during gameplay, then bumps the level and logs it. On the
    /// missions board it sets the bar target to 0, but the UpdateMissionsIcons call that follows
    /// replaces the target with the manager's current progress. It then logs the spent experience,
    /// raises the level-up event and reports the new level to the leaderboard.
    /// </summary>
    void ApplyLevelUp()
    {
        if (BoardManager.Instance.currentBoard != BoardManager.Board.gameplay)
        {
            SoundManager.Instance.Play(SoundManager.Sound.levelUp);
        }

        MissionsManager.Instance.PlayerLevel++;
        EventManager.LogProgressionLevelUpEvent();

        if (BoardManager.Instance.currentBoard == BoardManager.Board.missions)
        {
            ParticlesManager.Instance.ShowParticles(new Color(1, 0.5f, 0), levelTxt.transform.position, 75);
            targetLevelUpProgress = 0;
            lerpLevelUpProgress = true;
        }

        UpdateMissionsIcons();

        // Progression:Reward:Sink:Resource:0
        EventManager.LogResourcessEvent(EventManager.GACurrencyDef.exp, GAResourceFlowType.Sink,
           EventManager.ResourceItemType.level_up, EventManager.ResourceItemID.level_up, (int)MissionsManager.Instance.expForLevelUp);

        MissionsManager.Instance.InvokeLevelUpEvent();
        PluginsBinding.Instance.ReportScore(MissionsManager.Instance.PlayerLevel, PluginsBinding.LeaderboardName.PlayerLevel);
    }

    void ResetMissionsTime()
    {
        // The new interval comes from the persisted index, so the deadline follows any change to
        // it.
        timeOfNextMissionsChange = GetNowSeconds() + GetMissionChangeInterval();

        // Reschedules the reminder for the new deadline, with text in the current language.
        PluginsBinding.Instance.SetLocalNotification(timeOfNextMissionsChange - GetNowSeconds(), Translator.GetValidatedString("NewMissionsAvailablePlayNowToOpenChestWithGems"), true);

        SaveTimePrefs();
    }

    #endregion

    #region GAMEPLAY_NOTIFICATION

    Queue<MissionsManager.ActiveMission> missionNotificationQueue = new Queue<MissionsManager.ActiveMission>();
    /// <summary>
    /// Set when the coroutine starts and cleared when the queue drains, so only one display loop
    /// runs at a time.
    /// </summary>
    bool showMissionCorutineRunning = false;

    public void ShowGameplayNotification(MissionsManager.ActiveMission mission)
    {
        Debug.Log("ShowGameplayNotification " + mission.type + ", showMissionCorutineRunning = " + showMissionCorutineRunning + ", missionNotificationQueue.Count = " + missionNotificationQueue.Count);
        // Missions queued while the loop runs are picked up because it rechecks the count after
        // each display.
        missionNotificationQueue.Enqueue(mission);

        if (!showMissionCorutineRunning)
        {
            showMissionCorutineRunning = true;
            StartCoroutine("ShowMissionNotififationCor");
        }
    }

    IEnumerator ShowMissionNotififationCor()
    {
        // Each notification takes 3.5 real seconds: 2.5 s shown, then a 1 s gap after hiding.
        while (missionNotificationQueue.Count > 0)
        {
            gameplayMissionFrame.UpdateView(missionNotificationQueue.Dequeue());
            gameplayMissionNotificationAnim.Show();

            SoundManager.Instance.Play(SoundManager.Sound.notification);

            yield return new WaitForSecondsRealtime(2.5f);
            gameplayMissionNotificationAnim.Hide();
            yield return new WaitForSecondsRealtime(1f);
        }

        showMissionCorutineRunning = false;
    }

    #endregion
    
    public void UnlockMissionByVideoAd()
    {
        // Persisted right away, so spent skips survive a restart.
        availableWatchAdCounter--;
        GameDataManager.PlayerPrefsSetInt("missionAdWatchedForSet", availableWatchAdCounter);

        // If this unlock finished the set, the chest button is shown on whichever of the two
        // boards is current.
        if(MissionsManager.Instance.AllMissionsAreDone)
        {
            if(BoardManager.Instance.currentBoard == BoardManager.Board.missions)
            {
                ShowOpenChestButtonAnim();
            }
            else if(BoardManager.Instance.currentBoard == BoardManager.Board.gameOver)
            {
                GameOverBoard.Instance.ShowOpenChestAnim();
            }
        }
    }
}
