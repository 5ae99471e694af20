/*
 * Grades the timing of each tap on an input brick and turns perfect taps into a progress bar,
 * crowns and a combo counter. SetBrick hands each upcoming input brick to the next marker in a
 * ring of PerfectTimeMarker2 objects. ShowStroke then grades the tap, updates the perfect count
 * and the combo, and plays that brick's marker animation. Update eases the bar toward the perfect
 * ratio and fills the crowns in order. Level load resets all of this state, and game over, win or
 * unload disable the markers. Start subscribes to the manager events and caches the crown
 * transforms that every later handler indexes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class PerfectTimeManager : MonoBehaviour
{
    /// <summary>
    /// Cached on first use from the scene; the getter returns null when no instance exists, so
    /// callers must be able to handle that.
    /// </summary>
    static PerfectTimeManager instance = null;
    public static PerfectTimeManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(PerfectTimeManager)) as PerfectTimeManager;
                if (instance == null)
                    return null;
            }
            return instance;
        }
    }

    /// <summary>
    /// Pool of markers reused round-robin; its length is the most input bricks that can show a
    /// marker at the same time.
    /// </summary>
    public PerfectTimeMarker2[] strokeBuffer;

    int currentMarkerIndex;

    // UI
    public GuiRectAnim guiAnim;

    public Image perfectBar;
    public GameObject[] crowns;
    public Image[] crownsImagesOnGameOverBoard;
    public Image[] crownsEnabledOnGameOverBoard;
    public Image[] crownsDisabledOnGameOverBoard;
    Transform[] crownsTrans;
    /// <summary>
    /// Per-crown share of the perfect ratio at which that crown counts as full; Update divides the
    /// progress by it.
    /// </summary>
    public float[] crownTriggers;
    /// <summary>
    /// A tap counts as perfect below this factor; PerfectTimeMarker2 also treats factors under 1.5
    /// times this value as good.
    /// </summary>
    public float isPerfectTrigger = 0.09f;
    Vector3[] crownsDefaultScale;
    bool[] animCrown;
    public Image[] crownFill;
    public Image[] imagesToColorChange;

    Vector3 scale1;
    Vector3 scale2;

    /// <summary>
    /// Crown fill level at which Update snaps the crown to full and starts its animation.
    /// </summary>
    float maxFillAmountFactor = 0.9f;

    /// <summary>
    /// Counts the crowns whose fill has been snapped to 1 by Update.
    /// </summary>
    public int CrownsCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < crowns.Length; i++)
            {
                if (crownFill[i].fillAmount >= 1)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Returns one past the highest crown that has started animating, or 0 if none has; for example
    /// [true, true, false] gives 2.
    /// </summary>
    int CrownAnimsCount
    {
        get
        {
            for (int i = animCrown.Length - 1; i >= 0; i--)
            {
                if (animCrown[i]) return i + 1;
            }
            return 0;
        }
    }

    public Vector3 GetActiveCrownPosition()
    {
        // Points at the crown after the last animated one; with three crowns all animated, 3 is
        // clamped to index 2.
        return crowns[Mathf.Clamp(CrownAnimsCount, 0, crowns.Length - 1)].transform.position;
    }

	// Use this for initialization
	void Start ()
    {
        currentMarkerIndex = 0;

        LevelManager.Instance.OnLevelLoadIsDone += HandleLoadLevelIsDone;
        LevelManager.Instance.OnLevelUnload += HandleLevelUnload;

        GameManager.Instance.OnGameStart += HandleGameStart;
        GameManager.Instance.OnGameOver += HandleGameOver;
        GameManager.Instance.OnGameLevelWin += HandleGameOver;

        GameColorManager.Instance.OnColorChanged += HandleColorChanged;

        crownsTrans = new Transform[crowns.Length];
        crownsDefaultScale = new Vector3[crowns.Length];
        animCrown = new bool[crowns.Length];

        for (int i = 0; i < crownsTrans.Length; i++)
        {
            crownsTrans[i] = crowns[i].transform;
            crownsDefaultScale[i] = crownsTrans[i].localScale;
        }

        scale1 = new Vector3(1, 1, 1);
        float scaleFactor = 1.1f;
        scale2 = new Vector3(scaleFactor, scaleFactor, scaleFactor);

        // Needs the combo text set in the inspector, because InitCombo reads comboValueTxt's
        // current scale and color as its resting values.
        InitCombo();
	}

    void HandleColorChanged()
    {
        for (int i = 0; i < imagesToColorChange.Length; i++)
        {
            imagesToColorChange[i].color = GameColorManager.Instance.GetGUIColor();
        }
    }

    void HandleLoadLevelIsDone(int levelID)
    {
        currentPerfectInputCount = 0;
        for (int i = 0; i < crownsTrans.Length; i++)
        {
            animCrown[i] = false;
            crowns[i].SetActive(true);
            crownFill[i].fillAmount = 0;
            crownsTrans[i].localScale = crownsDefaultScale[i];
        }
        targetProgress = 0;
        perfectBar.fillAmount = targetProgress;

        SetProgress(0);

        comboCounter = 0;
        currentMaxCombo = 0;

        // After a continue, the level can no longer count as a perfect combo; otherwise it stays
        // perfect until the first non-perfect tap calls ResetCombo.
        if (GameManager.Instance.continueGame)
        {
            currentComboIsPerfect = false;
        }
        else
        {
            currentComboIsPerfect = true;
        }

        comboTxt.text = string.Empty;
        comboValueTxt.text = string.Empty;
        comboGuiAnim.Hide();

        currentComboIsBest = false;
    }

    void HandleGameStart()
    {
        // When the debug GUI setting is off, the crown reset and the bar show are skipped.
        if (!Settings.Instance.debugEnabledGUI) return;

        ResetCrowns();

        guiAnim.Show();
        firstTap = true;
    }

    void HandleLevelUnload()
    {
        guiAnim.HideImmediately();
        for (int i = 0; i < strokeBuffer.Length; i++)
        {
            strokeBuffer[i].DisableOnGameOver();
        }
        ResetCombo();
    }

    void HandleGameOver()
    {
        // Runs before the markers are disabled; it reads only the crowns' active flags, which the
        // load handler sets.
        UpdateCrownsOnGameOverBoard();
        for (int i = 0; i < strokeBuffer.Length; i++)
        {
            strokeBuffer[i].DisableOnGameOver();
        }
        guiAnim.Hide();
    }

    void UpdateCrownsOnGameOverBoard()
    {
        for (int i = 0; i < crowns.Length; i++)
        {
            if (crowns[i].activeSelf)
            {
                crownsImagesOnGameOverBoard[i].color = Color.yellow;
            }
            else
            {
                crownsImagesOnGameOverBoard[i].color = new Color(1, 1, 1, 0.25f);
            }
        }
    }

    /// <summary>
    /// Only bricks that need input, are not game-over bricks and do not stop and wait get a marker.
    /// With a pool of 3, the fourth such brick reuses marker 0 and replaces its brick.
    /// </summary>
    public void SetBrick(Brick brick)
    {
        if (brick.BrickWithInputNeeded && !brick.gameOverBrick && brick.myBehaviourType != Brick.BehaviourType.stopAndWait)
        {
            strokeBuffer[currentMarkerIndex].SetBrick(brick);
            currentMarkerIndex++;
            if (currentMarkerIndex >= strokeBuffer.Length) currentMarkerIndex = 0;
        }
    }

    public void ShowStroke(Brick brick, float perfectFactor)
    {
        // Needs both a small enough factor and an input brick. With the default trigger of 0.09, a
        // factor of 0.05 is perfect and 0.1 is not.
        bool perfect = perfectFactor < isPerfectTrigger && brick.BrickWithInputNeeded;

        if (perfect)
        {
            AddPrefectCounter();

            // Perfect combo
            AddCombo();
        }
        else
        {
            // Reset perfect combo
            ResetCombo();
        }

        // Finds the marker linked to this brick by a linear scan. If the marker was already reused
        // for a later brick, no stroke animation plays.
        for (int i = 0; i < strokeBuffer.Length; i++)
        {
            if (strokeBuffer[i].myBrick == brick)
            {
                strokeBuffer[i].ShowStrokeAnim(perfectFactor);
                break;
            }
        }
    }

    int currentPerfectInputCount;

    void AddPrefectCounter()
    {
        // Stops the Highlight pulse by name first so that a quick second perfect tap restarts it
        // instead of running two pulses at once.
        StopCoroutine("Highlight");
        StartCoroutine("Highlight");

        currentPerfectInputCount++;
        // Progress is the perfect count over the expected taps; for example, 6 perfects out of 20
        // expected taps gives 0.3.
        SetProgress((float)currentPerfectInputCount / GameTimer.Instance.expectedInputTapCount);
    }

    bool updateProgress;
    float targetProgress;
    /// <summary>
    /// Only sets the target; Update eases the bar and the crowns toward it over the following
    /// frames.
    /// </summary>
    void SetProgress(float progress)
    {
        updateProgress = true;
        targetProgress = progress;
    }

    void Update()
    {
        if (updateProgress)
        {
            // Moves the bar a share of the remaining gap each frame (deltaTime times 2), so it
            // slows as it nears the target and snaps once within 0.001.
            perfectBar.fillAmount = Mathf.Lerp(perfectBar.fillAmount, targetProgress, Time.deltaTime * 2);
            if (Mathf.Abs(perfectBar.fillAmount - targetProgress) < 0.001f)
            {
                perfectBar.fillAmount = targetProgress;
                updateProgress = false;
            }

            // The break lets only the first unfilled crown ease per frame, so crowns fill strictly
            // in order. Crowns advance only while the bar is still easing. With a target of 0.5
            // and a trigger of 0.3, a crown eases toward 1.67, passes 0.9, and is then snapped
            // full and animated.
            for (int i = 0; i < crownsTrans.Length; i++)
            {
                if (crownFill[i].fillAmount < maxFillAmountFactor)
                {
                    crownFill[i].fillAmount = Mathf.Lerp(crownFill[i].fillAmount, targetProgress / crownTriggers[i], Time.deltaTime * 2);
                    break;
                } else if (!animCrown[i])
                {
                    crownFill[i].fillAmount = 1;
                    animCrown[i] = true;
                    StartCoroutine(AnimCrown(i));
                    // Reports the number of crowns earned so far, which is this crown's index plus
                    // one.
                    MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.crowns, i + 1);
                }
            }
        }
    }

    public Transform barTrans;
    IEnumerator Highlight()
    {
        // Scales the bar up over about 1/8 second, then down over about 1/5 second. Vector3.Lerp
        // clamps f, so an overshoot past 1 only holds the full scale for a moment.
        float f = 0f;
        do
        {
            f += Time.deltaTime * 8;
            barTrans.localScale = Vector3.Lerp(scale1, scale2, f);
            yield return 0;
        }
        while (f < 1);

        do
        {
            f -= Time.deltaTime * 5;
            barTrans.localScale = Vector3.Lerp(scale1, scale2, f);
            yield return 0;
        }
        while (f > 0);
    }

    // COMBO day

    Transform comboTrans;
    Vector3 comboScale0, comboScale1;
    Color comboColor0, comboColor1;

    void InitCombo()
    {
        comboTrans = comboValueTxt.transform;
        comboScale0 = comboTrans.localScale;
        // Resting and peak values for the ComboGlow pulse, which peaks at 1.5 times the scale and
        // at white.
        comboScale1 = comboScale0 * 1.5f;

        comboColor0 = comboValueTxt.color;
        comboColor1 = Color.white;
    }

    public GuiRectAnim comboGuiAnim;
    public Text comboValueTxt;
    public Text comboTxt;
    public Color currentColor;

    /// <summary>
    /// Kept as ObscuredInt, like currentMaxCombo, so the value is not stored as a plain int in
    /// memory.
    /// </summary>
    ObscuredInt comboCounter;

    bool currentComboIsPerfect;

	public bool CurrentComboIsPerfect
	{
		get  
		{
			// True only when no tap has broken the streak since load, at least one combo was
			// scored, and the level is won.
			return currentComboIsPerfect && currentMaxCombo > 0 && GameManager.Instance.levelWin;
		}
	}

    public ObscuredInt currentMaxCombo;

    public bool currentComboIsBest;

    void AddCombo() 
    {
        comboCounter++;

        // The combo mission counter is only sent when the best combo of this level grows.
        if (currentMaxCombo < comboCounter)
        {
            currentMaxCombo = comboCounter;
            MissionsManager.Instance.SetMissionCounter(MissionsManager.CounterType.combo, (int)comboCounter);
        }

        comboTxt.text = Translator.GetValidatedString("Combo").ToUpper();
        comboValueTxt.text = "x " + comboCounter;
        comboGuiAnim.Show();

        // The first tap of a streak only shows the counter; the glow starts from the second tap
        // on.
        if (comboCounter > 1)
        {
            StartCoroutine(ComboGlow());
        }
    }

    void ResetCombo() 
    {
        // Any non-perfect tap also permanently removes the level's perfect-combo status until the
        // next level load.
        currentComboIsPerfect = false;
        comboCounter = 0;
        comboTxt.text = string.Empty;
        comboValueTxt.text = string.Empty;
        comboGuiAnim.Hide();
    }

    IEnumerator ComboGlow()
    {
        // At speed 10, each half of the pulse takes about a tenth of a second.
        float speed = 10f;
        float factor = 0;
        do
        {
            factor += Time.deltaTime * speed;
            comboTrans.localScale = Vector3.Lerp(comboScale0, comboScale1, factor);
            comboValueTxt.color = Color.Lerp(comboColor0, comboColor1, factor);
            yield return null;
        } while (factor < 1);

        do
        {
            factor -= Time.deltaTime * speed;
            comboTrans.localScale = Vector3.Lerp(comboScale0, comboScale1, factor);
            comboValueTxt.color = Color.Lerp(comboColor0, comboColor1, factor);
            yield return null;
        } while (factor > 0);
    }

    void ResetCrowns()
    {
        for (int i = 0; i < crowns.Length; i++)
        {
            // Resets to unit scale rather than crownsDefaultScale; the level-load handler restores
            // the default scale.
            crowns[i].transform.localScale = Vector3.one;
        }
    }

    Vector3 particlesOffset = new Vector3(0, 75, 0);
    IEnumerator AnimCrown(int crownIndex)
    {
        Transform targetTrans = crowns[crownIndex].transform;

        // Grows to 1.5 times the scale captured at start, then settles at 1.15 times that scale,
        // so the earned crown stays slightly larger.
        Vector3 scale0 = targetTrans.localScale;
        Vector3 scale1 = scale0 * 1.5f;
        Vector3 scale2 = scale0 * 1.15f;
        float speed = 10f;
        float factor = 0;

        bool playParticle = true;

        do
        {
            factor += Time.deltaTime * speed;
            targetTrans.localScale = Vector3.Lerp(scale0, scale1, factor);

            // Particles fire once, halfway through the grow phase; the last argument grows by 25
            // per crown index, for example 50 for crown 0 and 100 for crown 2.
            if (playParticle && factor > 0.5f)
            {
                playParticle = false;
                ParticlesManager.Instance.ShowParticles(Color.yellow, targetTrans.position, 50+ crownIndex*25);
            }
            yield return null;
        } while (factor < 1);

        factor = 0;
        speed = 15f;
        do
        {
            factor += Time.deltaTime * speed;
            targetTrans.localScale = Vector3.Lerp(scale1, scale2, factor);
            yield return null;
        } while (factor < 1);
    }

    public AnimatedText badGoodPerfectTxt;

	bool firstTap;
	PerfectTimeMarker2.Type lastTapType;

    Color fromColor, toColor;
    float z;

	public void ShowTapTxt(PerfectTimeMarker2.Type type)
	{
    }
}
