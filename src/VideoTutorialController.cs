/*
 * Runs a swipeable sequence of tutorial video slides and records which tutorial clips the player
 * has seen. Show is used before a level and ShowExplicit on request; both call Init to build the
 * level's clip list and page dots, then slide in the first panel. Navigation goes through
 * ShowNextClip, ShowPrevClip and ShowSpecificClip, started by the button, the dots or a horizontal
 * swipe in Update. Each navigation marks clips as seen and locks input until the incoming panel
 * finishes sliding. Hide marks every listed clip as seen, then either returns to the previous
 * board or starts the level. Seen clips live in a saved integer for level tutorials and in a
 * static field for explicit viewing.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoTutorialController : MonoBehaviour
{
    /// <summary>
    /// Each member is a distinct bit, so a set of clips is one value combined with | and tested
    /// with &amp;. Enum.GetValues returns them in ascending bit order, and the loops below use that
    /// order as the slide order.
    /// </summary>
    [Flags]
    public enum TutorialClip
    {
        TapToTurn = 1 << 0,
        DontTapOnTurns = 1 << 1,
        DontSwipe = 1 << 2,
        Music = 1 << 3,
        DontTapOnUp = 1 << 4,
        Jumps = 1 << 5,
        DesertTowers = 1 << 6,
        Teleports = 1 << 7,
        DarkMode = 1 << 8,
        PerfectTaps = 1 << 9
    }
    
    #region StaticStuff
    
    /// <summary>
    /// With ten members, -1 &lt;&lt; 10 leaves the low ten bits clear, and inverting it gives 0x3FF
    /// (1023): every clip bit set.
    /// </summary>
    private static readonly TutorialClip AllClips = (TutorialClip)~(-1 << Enum.GetValues(typeof(TutorialClip)).Length);
    private static VideoTutorialController _instance;
    /// <summary>
    /// Holds seen clips only while a tutorial is viewed explicitly, so replaying from a menu never
    /// touches the saved progress.
    /// </summary>
    static volatile TutorialClip _shownClipsVolatile;
    public static VideoTutorialController Instance
    {
        // Falls back to a scene search when Awake has not yet assigned the instance. The static
        // clip queries below read through this property.
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<VideoTutorialController>();
            return _instance;
        }
    }
    
    /// <summary>
    /// Compares whole sets, so it is true only when all ten bits are recorded as seen.
    /// </summary>
    [PublicAPI]
    public static bool AllClipsShown => ShownClips == AllClips;

    /// <summary>
    /// True if any bit of clip is set in the seen set. For a single clip this means that clip was
    /// seen.
    /// </summary>
    public static bool WasClipShown(TutorialClip clip)
    {
        return (clip & ShownClips) != 0;
    }

    /// <summary>
    /// Clears the seen bits from the level's clip set. For example, with level clips
    /// Jumps|Teleports (160) and Jumps seen, 128 remains, so a video is available.
    /// </summary>
    public static bool IsVideoAvailable(LevelManager.LevelID levelId)
    {
        var clipsForLevel = ClipsMatchingLevel(levelId);
        var notSeen = clipsForLevel & ~ShownClips;
        return notSeen != 0;
    }

    /// <summary>
    /// The storage depends on the current instance's requestedExplicitly flag. Set that flag before
    /// reading or writing, or the wrong store is used.
    /// </summary>
    static TutorialClip ShownClips
    {
        get => Instance.requestedExplicitly
            ? _shownClipsVolatile
            : (TutorialClip)GameDataManager.GetInt(GameDataManager.PrefsType.shownVideoClips);
        set
        {
            if (Instance.requestedExplicitly)
                _shownClipsVolatile = value;
            else
                GameDataManager.SetInt(GameDataManager.PrefsType.shownVideoClips, (int)value);
        }
    }

    /// <summary>
    /// ORs the bit in, so marking the same clip again changes nothing.
    /// </summary>
    static void MarkClipAsSeen(TutorialClip clip)
    {
        ShownClips |= clip;
    }

    /// <summary>
    /// Choice order: none gives every clip, hard mode gives only DarkMode, and anything else uses
    /// the clips configured on the level's info.
    /// </summary>
    static TutorialClip ClipsMatchingLevel(LevelManager.LevelID levelId)
    {
        if (levelId == LevelManager.LevelID.none) return AllClips;
        return GameManager.Instance.UseHardMode
            ? TutorialClip.DarkMode
            : LevelManager.Instance.GetLevelInfoWithID((int) levelId).tutorialClips;
    }

    /// <summary>
    /// Returns the first clip, in bit order, that belongs to the level and is unseen. It throws
    /// when every matching clip has been seen, so callers need IsVideoAvailable to be true first.
    /// </summary>
    TutorialClipData GetNextClipForLevel(LevelManager.LevelID levelId)
    {
        var clipsMatchingLevel = ClipsMatchingLevel(levelId);
        var shownClips = ShownClips;
        foreach (TutorialClip myClip in Enum.GetValues(typeof(TutorialClip)))
        {
            if ((myClip & clipsMatchingLevel) == 0)
                continue;

            if ((myClip & shownClips) != 0)
                continue;

            return GetClipData(myClip);
        }

        throw new Exception("There are no video clips left to see for level ID " + levelId);
    }
    #endregion

    /// <summary>
    /// The three helpers below move currentTutorialForLevel and index the level list without a
    /// bounds check. Their callers check the range first.
    /// </summary>
    TutorialClipData GetPreviousClip()
    {
        currentTutorialForLevel--;
        return clipsForLevelData[currentTutorialForLevel];
    }

    TutorialClipData GetNextClip()
    {
        currentTutorialForLevel++;
        return clipsForLevelData[currentTutorialForLevel];
    }

    TutorialClipData GetSpecificClip(int clipNum)
    {
        currentTutorialForLevel = clipNum;
        return clipsForLevelData[currentTutorialForLevel];
    }

    /// <summary>
    /// Inspector-configured description of one clip. specificPanelID -1 means the clip plays on the
    /// generic video sub-panels. Any other value indexes specificPanels, which then shows the slide
    /// instead.
    /// </summary>
    [Serializable]
    class TutorialClipData
    {
        [UsedImplicitly]
        public TutorialClip identifier;

        [UsedImplicitly]
        public string translatorKey;

        [UsedImplicitly]
        public VideoClip clip;

        [UsedImplicitly]
        public int specificPanelID = -1;
    }

    /// <summary>
    /// Lookup table searched by GetClipData. Every clip a level can request needs an entry here.
    /// </summary>
    [SerializeField] List<TutorialClipData> clipsData;

    [SerializeField] VideoTutorialSubPanel[] subPanels;

    [SerializeField] VideoTutorialSubPanelBase[] specificPanels;

    [SerializeField] Transform parentDots;

    [SerializeField] Transform dot;

    [SerializeField] GameObject backButton;

    /// <summary>
    /// The ordered slides for the current tutorial. currentTutorialForLevel indexes this list and
    /// the dot images.
    /// </summary>
    List<TutorialClipData> clipsForLevelData = new List<TutorialClipData>();

    LevelManager.LevelID currentLevelId;
    TutorialClipData currentClipData;

    /// <summary>
    /// Tells which generic sub-panel is on screen: false means subPanels[0], true means
    /// subPanels[1]. Each navigation flips it so the two panels alternate as outgoing and incoming.
    /// </summary>
    bool panelSwapFlag;
    /// <summary>
    /// Set while a panel slides, and cleared by the slide-in completion callback, so taps, dots and
    /// swipes cannot start overlapping transitions.
    /// </summary>
    bool lockInput;
    bool requestedExplicitly;
    int currentTutorialForLevel;

    Image[] dotsImages;
    Color dotEnabled;
    Color dotDisabled;

    float xMousePosDown;
    float mouseDownTime;
    
    /// <summary>
    /// Input stays locked until a Show call slides the first panel in.
    /// </summary>
    void Awake()
    {
        lockInput = true;

        if (_instance == null)
            _instance = this;
    }

    /// <summary>
    /// Clears the old dots and rebuilds the slide list from the level's clip bits in enum order.
    /// </summary>
    void Init(LevelManager.LevelID levelId)
    {
        dotEnabled = Color.white;
        dotDisabled = dotEnabled;
        dotDisabled.a = 0.5f;

        foreach (Transform child in parentDots.transform)
        {
            Destroy(child.gameObject);
        }

        currentTutorialForLevel = 0;
        clipsForLevelData.Clear();
        var clipsMatchingLevel = ClipsMatchingLevel(levelId);
        foreach (TutorialClip myClip in Enum.GetValues(typeof(TutorialClip)))
        {
            if ((myClip & clipsMatchingLevel) == 0)
                continue;

            clipsForLevelData.Add(GetClipData(myClip));
        }

        // Dots are built only for two or more slides. UpdateDotColors uses the same condition, so
        // dotsImages is never read for a single slide.
        if (clipsForLevelData.Count > 1)
        {
            dotsImages = new Image[clipsForLevelData.Count];
            for (int i = 0; i < clipsForLevelData.Count; i++)
            {
                dotsImages[i] = Instantiate(dot, Vector3.zero, Quaternion.identity, parentDots).GetComponent<Image>();
                // Copies the loop index so each listener keeps its own dot number rather than
                // sharing i.
                var dotIndex = i;
                dotsImages[i].gameObject.SetActive(true);
                dotsImages[i].GetComponent<Button>().onClick.AddListener(() => DotClicked(dotIndex));
            }

            int distance = 80;
            int yPos = -800;

            int numDots = clipsForLevelData.Count;
            bool isEven = (numDots % 2 == 0);

            // Centres the row on x = 0. Three dots start at -80, giving -80, 0 and 80. Four dots
            // start at -160 and shift half a gap to -120, giving -120, -40, 40 and 120.
            int initialX = -(numDots / 2) * distance;
            if (isEven)
            {
                initialX = initialX + distance / 2;
            }

            for (int i = 0; i < numDots; i++)
            {
                dotsImages[i].transform.localPosition = new Vector3(initialX + i * distance, yPos, 0);
            }
        }

        UpdateDotColors();
    }

    public void Show(LevelManager.LevelID levelId)
    {
        backButton.SetActive(false);
        // Cleared before any seen-state access, so the saved progress is both read and updated.
        requestedExplicitly = false;

        currentLevelId = levelId;
        panelSwapFlag = false;
        lockInput = true;
        Init(currentLevelId);
        // Starts at the first unseen clip rather than slide 0. IndexOf turns that clip into its
        // list position so the dots and later navigation match it.
        currentClipData = GetSpecificClip(clipsForLevelData.IndexOf(GetNextClipForLevel(currentLevelId)));
        UpdateDotColors();

        // A generic clip loads into subPanels[0], which fits panelSwapFlag being false. Every
        // other panel is hidden so only one slide is visible.
        if(currentClipData.specificPanelID == -1)
        {
            subPanels[0].SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            subPanels[0].SlideIn(() => lockInput = false);
            subPanels[1].HideImmediately();

            foreach (var panel in specificPanels)
            {
                panel.HideImmediately();
            }
        }
        else
        {
            subPanels[0].HideImmediately();
            subPanels[1].HideImmediately();

            foreach (var panel in specificPanels)
            {
                panel.HideImmediately();
            }

            specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
        }
        
        BoardManager.Instance.SwitchBoard(BoardManager.Board.videoTutorial);
    }

    public void ShowExplicit(bool showAll = false)
    {
        backButton.SetActive(showAll);
        // Set before the volatile set is cleared and before GetNextClipForLevel, so those calls
        // use the in-memory store instead of saved progress.
        requestedExplicitly = true;

        currentLevelId = showAll ? (LevelManager.LevelID) (-1) : LevelManager.Instance.currentLevelInfo.levelID;
        panelSwapFlag = false;
        lockInput = true;
        // With nothing counted as seen, the next clip is the first in the list. That is why
        // currentTutorialForLevel can stay at the 0 that Init set.
        _shownClipsVolatile = 0;
        Init(currentLevelId);
        // The panels may not have set up in Awake, which skips setup once all clips are shown, so
        // they are set up here. Initialize returns early on later calls.
        subPanels[0].Initialize();
        subPanels[1].Initialize();

        foreach (var panel in specificPanels)
        {
            panel.Initialize();
            panel.HideImmediately();
        }

        currentClipData = GetNextClipForLevel(currentLevelId);

        if (currentClipData.specificPanelID == -1)
        {
            subPanels[0].SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            subPanels[0].SlideIn(() => lockInput = false);
            subPanels[1].HideImmediately();
        }
        else
        {
            subPanels[0].HideImmediately();
            subPanels[1].HideImmediately();

            specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
        }
        
        BoardManager.Instance.SwitchBoard(BoardManager.Board.videoTutorial);
    }

    /// <summary>
    /// Linear search by identifier. It throws when clipsData has no entry for the clip.
    /// </summary>
    TutorialClipData GetClipData(TutorialClip clip)
    {
        for (var i = 0; i < clipsData.Count; i++)
            if (clipsData[i].identifier == clip)
                return clipsData[i];

        throw new Exception("Unable to find data for video clip " + clip);
    }

    /// <summary>
    /// Forward transition: the new slide enters from the right and the old one leaves to the left.
    /// Both clips are marked seen.
    /// </summary>
    void ShowNextClip()
    {
        var fromPanel = panelSwapFlag ? subPanels[1] : subPanels[0];
        var toPanel = panelSwapFlag ? subPanels[0] : subPanels[1];

        var prevClipData = currentClipData;
        MarkClipAsSeen(currentClipData.identifier);

        currentClipData = GetNextClip();
        MarkClipAsSeen(currentClipData.identifier);
        lockInput = true;
        panelSwapFlag = !panelSwapFlag;

        // There are four cases, depending on whether the outgoing and incoming slides use a
        // generic sub-panel (-1) or a dedicated panel. Generic content goes into toPanel, the one
        // not currently shown.
        if(prevClipData.specificPanelID == -1 && currentClipData.specificPanelID == -1)
        {
            toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            toPanel.SlideIn(() => lockInput = false);
            fromPanel.SlideOut();
        }
        else if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID != -1)
        {
            fromPanel.SlideOut();
            specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
        }
        else if (prevClipData.specificPanelID != -1 && currentClipData.specificPanelID == -1)
        {
            specificPanels[prevClipData.specificPanelID].SlideOut();
            toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            toPanel.SlideIn(() => lockInput = false);
        }
        else
        {
            specificPanels[prevClipData.specificPanelID].SlideOut();
            specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
        }

        UpdateDotColors();
    }

    /// <summary>
    /// Mirror of ShowNextClip for going back: the new slide enters from the left and the old one
    /// leaves to the right.
    /// </summary>
    void ShowPrevClip()
    {
        var fromPanel = panelSwapFlag ? subPanels[1] : subPanels[0];
        var toPanel = panelSwapFlag ? subPanels[0] : subPanels[1];

        var prevClipData = currentClipData;
        MarkClipAsSeen(currentClipData.identifier);

        currentClipData = GetPreviousClip();
        MarkClipAsSeen(currentClipData.identifier);
        lockInput = true;
        panelSwapFlag = !panelSwapFlag;

        if(prevClipData.specificPanelID == -1 && currentClipData.specificPanelID == -1)
        {
            toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            toPanel.SlideInLeft(() => lockInput = false);
            fromPanel.SlideOutRight();
        }
        else if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID != -1)
        {
            fromPanel.SlideOutRight();
            specificPanels[currentClipData.specificPanelID].SlideInLeft(() => lockInput = false);
        }
        else if (prevClipData.specificPanelID != -1 && currentClipData.specificPanelID == -1)
        {
            specificPanels[prevClipData.specificPanelID].SlideOutRight();
            toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
            toPanel.SlideInLeft(() => lockInput = false);
        }
        else
        {
            specificPanels[prevClipData.specificPanelID].SlideOutRight();
            specificPanels[currentClipData.specificPanelID].SlideInLeft(() => lockInput = false);
        }

        UpdateDotColors();
    }

    /// <summary>
    /// Jumps to a dot's slide. It slides like ShowNextClip when the target lies after the current
    /// slide and like ShowPrevClip otherwise. For example, moving from slide 1 to 3 slides forward,
    /// and from 3 to 0 slides back.
    /// </summary>
    void ShowSpecificClip(int clipNum)
    {
        var fromPanel = panelSwapFlag ? subPanels[1] : subPanels[0];
        var toPanel = panelSwapFlag ? subPanels[0] : subPanels[1];

        var prevIndex = currentTutorialForLevel;
        var prevClipData = currentClipData;
        MarkClipAsSeen(currentClipData.identifier);
        currentClipData = GetSpecificClip(clipNum);
        MarkClipAsSeen(currentClipData.identifier);
        lockInput = true;
        panelSwapFlag = !panelSwapFlag;

        int side = 0;
        if (clipNum > prevIndex)
            side = 0;
        else
            side = 1;

        if (side == 0)
        {
            if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID == -1)
            {
                toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
                toPanel.SlideIn(() => lockInput = false);
                fromPanel.SlideOut();
            }
            else if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID != -1)
            {
                fromPanel.SlideOut();
                specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
            }
            else if (prevClipData.specificPanelID != -1 && currentClipData.specificPanelID == -1)
            {
                specificPanels[prevClipData.specificPanelID].SlideOut();
                toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
                toPanel.SlideIn(() => lockInput = false);
            }
            else
            {
                specificPanels[prevClipData.specificPanelID].SlideOut();
                specificPanels[currentClipData.specificPanelID].SlideIn(() => lockInput = false);
            }
        }
        else
        {
            if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID == -1)
            {
                toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
                toPanel.SlideInLeft(() => lockInput = false);
                fromPanel.SlideOutRight();
            }
            else if (prevClipData.specificPanelID == -1 && currentClipData.specificPanelID != -1)
            {
                fromPanel.SlideOutRight();
                specificPanels[currentClipData.specificPanelID].SlideInLeft(() => lockInput = false);
            }
            else if (prevClipData.specificPanelID != -1 && currentClipData.specificPanelID == -1)
            {
                specificPanels[prevClipData.specificPanelID].SlideOutRight();
                toPanel.SetData(currentClipData.clip, Translator.GetString(currentClipData.translatorKey));
                toPanel.SlideInLeft(() => lockInput = false);
            }
            else
            {
                specificPanels[prevClipData.specificPanelID].SlideOutRight();
                specificPanels[currentClipData.specificPanelID].SlideInLeft(() => lockInput = false);
            }
        }

        UpdateDotColors();
    }

    [UsedImplicitly]
    public void ButtonClicked()
    {
        if (lockInput)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        // On the last slide the button closes the tutorial instead of advancing.
        if(currentTutorialForLevel < clipsForLevelData.Count - 1)
        {
            ShowNextClip();
        }
        else
        {
            Hide();
        }
    }

    public void DotClicked(int value)
    {
        if (lockInput)
        {
            return;
        }

        // Tapping the dot of the slide already shown does nothing, so no transition or sound
        // starts.
        if (value == currentTutorialForLevel)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        ShowSpecificClip(value);
    }

    void UpdateDotColors()
    {
        if (clipsForLevelData.Count > 1)
        {
            for (var i = 0; i < dotsImages.Length; i++)
            {
                if (i == currentTutorialForLevel)
                {
                    dotsImages[i].color = dotEnabled;
                }
                else
                {
                    dotsImages[i].color = dotDisabled;
                }
            }
        }
    }

    /// <summary>
    /// Honours the input lock like the other controls, so the tutorial cannot close mid-slide.
    /// </summary>
    public void BackButton()
    {
        if (lockInput)
        {
            return;
        }

        Hide();
    }

    /// <summary>
    /// Marks every listed clip as seen, even ones skipped or never reached, so they are not offered
    /// again.
    /// </summary>
    public void Hide()
    {
        var panelToHide = panelSwapFlag ? subPanels[1] : subPanels[0];
        lockInput = true;

        foreach (var clip in clipsForLevelData)
            MarkClipAsSeen(clip.identifier);

        // Marking happens while requestedExplicitly is still set, so an explicit viewing writes
        // only the volatile set. The flag is cleared afterwards.
        if (requestedExplicitly)
        {
            requestedExplicitly = false;
            panelToHide.SlideOut(() => {
                BoardManager.Instance.BackBoard();
            });
        }
        else 
        {
            // After the level's tutorial, the level-select board is restored and the level launch
            // that the tutorial interrupted goes ahead.
            panelToHide.SlideOut(() => 
            {
                BoardManager.Instance.SwitchBoard(BoardManager.Board.levelSelect);
                LevelManager.Instance.StartLevelButtonPressed((int) currentLevelId);
            });
        }
    }

    void Update()
    {
        //While on video tutorial board, we will check for swipes, so we can slide between tutorial slides
        if (BoardManager.Instance.currentBoard != BoardManager.Board.videoTutorial) return; 
        if (lockInput)
        {
            return;
        }

        // A press records where and when the gesture started. The release is compared with it.
        if (Input.GetMouseButtonDown(0))
        {
            xMousePosDown = Input.mousePosition.x;
            mouseDownTime = Time.time;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            float xDelta = Input.mousePosition.x - xMousePosDown;
            // A swipe counts only if released within 0.66 seconds and moved more than a tenth of
            // the screen width. On a 1080-pixel-wide screen that is 108 pixels. A rightward swipe
            // goes back and a leftward swipe goes forward, and a leftward swipe on the last slide
            // closes the tutorial.
            if (Time.time - mouseDownTime < 0.66f)
            {
                if (xDelta > Screen.width * 0.1f)
                {
                    if (currentTutorialForLevel > 0)
                        ShowPrevClip();
                }
                else if (xDelta < -Screen.width * 0.1f)
                {
                    if (currentTutorialForLevel < clipsForLevelData.Count - 1)
                        ShowNextClip();
                    else
                        Hide();
                }
            }
            else
            {
            }
        }
    }
}
