/*
 * Manages the scene's bricks and background for the current level. When LevelManager reports a
 * level loaded, InitLevel gathers every Brick in the scene, gives each a graph depth counted from
 * the first brick, records the depth of the game-over brick as the level's brick count, and then
 * lets the progress controller react. The counting and lookup methods read the brick array that
 * InitLevel caches, so they need a level to have loaded first. Background gradient colours live in
 * a material instance taken from the gradient sprite in Awake. A restartable coroutine eases them
 * toward new targets whenever GameColorManager reports a colour change, and the same change
 * recolours the per-instance brick materials. A static editor routine repeats the depth pass on a
 * local array and then initialises each brick's array in depth order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SceneLookManager : MonoBehaviour
{
    static SceneLookManager instance = null;
    /// <summary>
    /// Finds the component in the loaded scene on first access and caches it; returns null when
    /// none exists, so callers must check the result.
    /// </summary>
    public static SceneLookManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SceneLookManager)) as SceneLookManager;
                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Filled by InitLevel from every Brick in the scene; all counting and lookup methods read this
    /// array, so they must not run before a level has loaded.
    /// </summary>
    private Brick[] allSceneBricks;

    /// <summary>
    /// Optional marker; when it is assigned, Awake hides it and subscribes HandlerOnStep so it
    /// moves on each game step.
    /// </summary>
    public Transform editorDebugTargetBall;

    /// <summary>
    /// Set by InitLevel to the depth of the first brick flagged gameOverBrick; if no such brick is
    /// found it keeps its previous value.
    /// </summary>
    public int levelBricksCount;

    public int levelCoinsCount
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Both properties read straight through to LevelManager's current level info, so they reflect
    /// whichever level is loaded at the time of the call.
    /// </summary>
    public int StrokeIndex
    {
        get
        {
            return LevelManager.Instance.currentLevelInfo.strokeIndex;
        }
    }

    public float PerfectMarkerYOffset
    {
        get
        {
            return LevelManager.Instance.currentLevelInfo.perfectMarkerYOffset;
        }
    }

    [SerializeField]
    public SpriteRenderer gradientBgSprite;
    /// <summary>
    /// Material obtained from the gradient sprite in Awake; every gradient read and write goes
    /// through it.
    /// </summary>
    Material gradientBgMaterial;

    public GameObject bgCameraGameobject;

    public Material defaultBrickSharedMaterial;
    public Material disabledBrickSharedMaterial;
    /// <summary>
    /// Per-instance copies made in Awake from the shared materials, so ApplyColorChanges alters
    /// these copies and leaves the shared assets untouched.
    /// </summary>
    public Material defaultBrickMaterialInstance;
    public Material disabledBrickMaterialInstance;

    [SerializeField]
    Brick _firstBrick;

    /// <summary>
    /// Returns the serialized brick when it is set; otherwise it scans allSceneBricks for one
    /// flagged firstBrick without caching the result, so it depends on InitLevel having filled the
    /// array.
    /// </summary>
    Brick FirstBrick
    {
        get
        {
            if (_firstBrick == null)
            {
                if (allSceneBricks.Length > 0)
                {
                    for (int i = 0; i < allSceneBricks.Length; i++)
                    {
                        if (allSceneBricks[i].firstBrick)
                        {
                            return allSceneBricks[i];
                        }
                    }
                }
            }
            return _firstBrick;
        }
    }

    /// <summary>
    /// Set by both depth passes when a brick keeps depth -1, meaning it was not reached from the
    /// first brick; it is static and nothing in this class resets it.
    /// </summary>
    public static bool cancelSaveScene = false;

    /// <summary>
    /// Counts bricks of the given behaviour type, but counts teleport bricks only when waitForInput
    /// is true; for example, three teleports of which one waits for input give 1.
    /// </summary>
    public int GetBricksOfTypeCount(Brick.BehaviourType type)
    {
        int result = 0;
        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].myBehaviourType == type)
            {
                if(type == Brick.BehaviourType.teleport)
                {
                    if (allSceneBricks[i].waitForInput == false)
                    {
                        continue;
                    }
                }

                result ++;
            }
        }
        return result;
    }

    /// <summary>
    /// Counts normal bricks that have a turnBrick assigned.
    /// </summary>
    public int GetTurnsCount()
    {
        int result = 0;
        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].myBehaviourType == Brick.BehaviourType.normal && allSceneBricks[i].turnBrick != null)
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Seeds the gradient with the first level's colours so the background is set before any colour
    /// change arrives, copies the brick materials, and then subscribes to level-load, timer and
    /// colour events. Relies on the LevelManager, GameTimer and GameColorManager singletons already
    /// existing.
    /// </summary>
    void Awake()
    {
        gradientBgMaterial = gradientBgSprite.material;
        ForceSetBgGradientColors(LevelManager.Instance.levelsInfoList[0].LevelInfoDataRef.levelColorInfo.gradientBg0, LevelManager.Instance.levelsInfoList[0].LevelInfoDataRef.levelColorInfo.gradientBg1);

        if (editorDebugTargetBall)
        {
            editorDebugTargetBall.gameObject.SetActive(false);
        }

        defaultBrickMaterialInstance = new Material(defaultBrickSharedMaterial);
        disabledBrickMaterialInstance = new Material(disabledBrickSharedMaterial);

        LevelManager.Instance.OnLevelLoadIsDone += InitLevel;

        if (editorDebugTargetBall)
        {
            GameTimer.Instance.OnStep += HandlerOnStep;
        }

        GameColorManager.Instance.OnColorChanged += ApplyColorChanges;
    }

    public void InitLevel(int levelNo)
    {
		// Refreshes the cache on every level load, so the bricks of the new level replace those of
		// the old one.
		allSceneBricks = FindObjectsOfType<Brick>();

        // Depths start at 0 on the first brick; any brick still at arrayDepth -1 after this call
        // is treated below as out of graph.
        FirstBrick.SetArrayDepth(0);

        // Indexed directly by arrayDepth, so depths must stay within 0 to 999.
        List<Brick>[] bricksByDepth = new List<Brick>[1000];

        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].arrayDepth == -1)
            {
                // Gives default-named bricks a unique suffix so the error log shows which one is
                // detached.
                if (allSceneBricks[i].name == "BrickPrefab")
                {
                    allSceneBricks[i].name = allSceneBricks[i].name + "_outOfGraph" + i;
                }
                Debug.LogError("Some Bricks are out of graph! name = " + allSceneBricks[i].name);
                // Detached bricks only raise the static flag and are skipped, so they never enter
                // a depth bucket.
                cancelSaveScene = true;
                continue;
            }
            if (bricksByDepth[allSceneBricks[i].arrayDepth] == null)
            {
                bricksByDepth[allSceneBricks[i].arrayDepth] = new List<Brick>();
            }

            bricksByDepth[allSceneBricks[i].arrayDepth].Add(allSceneBricks[i]);
        }

        // Takes the first game-over brick in array order, and its depth becomes the brick count;
        // for example, a game-over brick at depth 42 gives levelBricksCount 42.
        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].gameOverBrick)
            {
                levelBricksCount = allSceneBricks[i].arrayDepth;
                break;
            }
        }

        Debug.Log("[DoGo] levelBricksCount = " + levelBricksCount);

        // Coins are placed only when levelCoinsCount is positive.
        if (levelCoinsCount > 0)
        {
            InitCoins();
        }

        // The progress controller is optional; when it exists, its level init runs after the
        // counts above have been set.
        if (GameplayProgressController.Instance)
        {
            GameplayProgressController.Instance.HandleLevelInit();
        }
    }

    /// <summary>
    /// Editor version of the depth pass. It works on a local array, prepares each active brick
    /// before depths are set, and then initialises the brick arrays. If several bricks are flagged
    /// firstBrick, the last one in array order is used.
    /// </summary>
    public static void InitLevelInEditor()
    {
        Brick[] tmpAllSceneBricks = FindObjectsOfType<Brick>();

        Brick firstBrick = null;

        for (int i = 0; i < tmpAllSceneBricks.Length; i++)
        {
            // Inactive bricks are renamed and logged but skip InitBrickBeforeSetArray; they can
            // still be chosen as the first brick.
            if (!tmpAllSceneBricks[i].gameObject.activeSelf)
            {
                tmpAllSceneBricks[i].name = tmpAllSceneBricks[i].name + "nonActive" + i;
                Debug.LogError("tmpAllSceneBricks[ " + i + " ] activeSelf = false; name = " + tmpAllSceneBricks[i].name);
            }
            else
            {
                tmpAllSceneBricks[i].InitBrickBeforeSetArray();
            }
            if (tmpAllSceneBricks[i].firstBrick)
            {
                firstBrick = tmpAllSceneBricks[i];
            }
		}

		firstBrick.SetArrayDepth(0);

        // Here the buckets allow depths 0 to 699.
        List<Brick>[] bricksByDepth = new List<Brick>[700];

        for (int i = 0; i < tmpAllSceneBricks.Length; i++)
        {
            if (tmpAllSceneBricks[i].arrayDepth == -1)
            {
                if (tmpAllSceneBricks[i].name == "BrickPrefab")
                {
                    tmpAllSceneBricks[i].name = tmpAllSceneBricks[i].name + "_outOfGraph" + i;
                }
                Debug.LogError("Some Bricks are out of graph! name = " + tmpAllSceneBricks[i].name);
                cancelSaveScene = true;
                continue;
            }
            if (bricksByDepth[tmpAllSceneBricks[i].arrayDepth] == null)
            {
                bricksByDepth[tmpAllSceneBricks[i].arrayDepth] = new List<Brick>();
            }

            bricksByDepth[tmpAllSceneBricks[i].arrayDepth].Add(tmpAllSceneBricks[i]);
        }

        // The first brick is initialised before all others, and the rest follow in ascending
        // depth, so each brick's initialisation can rely on shallower bricks being done; within
        // one depth the order follows FindObjectsOfType.
        firstBrick.InitFirstBrickArrayAfterSetDepth();

        for (int i = 0; i < bricksByDepth.Length; i++)
        {
            if (bricksByDepth[i] != null)
            {
                foreach (var item in bricksByDepth[i])
                {
                    if (!item.firstBrick)
                    {
                        item.InitBrickArrayAfterSetDepth();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the debug marker to the brick at the current step depth, or to that brick's target
    /// when the target has the same depth; if the target is null it returns without moving the
    /// marker.
    /// </summary>
    void HandlerOnStep(int stepCount)
    {
        if (PlayerMovingTowards.showTargetMarker && editorDebugTargetBall)
        {
            for (int i = 0; i < allSceneBricks.Length; i++)
            {
                if (allSceneBricks[i].arrayDepth == stepCount)
                {
                    Brick b = allSceneBricks[i].GetTargetNextBrick();
                    if (b == null)
                    {
                        return;
                    }
                    if (b.arrayDepth == allSceneBricks[i].arrayDepth)
                    {
                        editorDebugTargetBall.position = b.posCenter;
                    }
                    else
                    {
                        editorDebugTargetBall.position = allSceneBricks[i].posCenter;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For each coin, draws random bricks until it finds one deeper than 16 whose coin is not
    /// already active and has no active coin within 5 units. After more than 1000 draws it logs and
    /// enables the last brick drawn anyway.
    /// </summary>
    void InitCoins()
    {
        int randomIndex = -1;
        for (int i = 0; i < levelCoinsCount; i++)
        {
            int whilecount = 0;
            do
            {
                if (whilecount++ > 1000)
                {
                    Debug.LogError("wdexp");
                    break;
                }
                randomIndex = UnityEngine.Random.Range(0, allSceneBricks.Length);
            } while (IsCoinClosesThan(allSceneBricks[randomIndex].myCoin.transform.position, 5) || allSceneBricks[randomIndex].arrayDepth <= 16 || allSceneBricks[randomIndex].myCoin.activeSelf);

            allSceneBricks[randomIndex].SetCoinEnabled(true);
        }
    }

    /// <summary>
    /// True if any active brick's active coin lies closer than dist to pos.
    /// </summary>
    bool IsCoinClosesThan(Vector3 pos, float dist)
    {
        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].gameObject.activeSelf && allSceneBricks[i].myCoin.gameObject.activeSelf && Vector3.Distance(allSceneBricks[i].myCoin.transform.position, pos) < dist)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does nothing if the array is empty or no BgControler is current. One colour sets only the
    /// camera background. With more, colour i goes to bgMaterials[i], so bgColors needs at least as
    /// many entries as bgMaterials, and the camera gets the first colour blended halfway toward
    /// white.
    /// </summary>
    public void SetBgColors(Color[] bgColors)
    {
        if (bgColors.Length > 0 && BgControler.CurrentInstance != null)
        {
            if (bgColors.Length == 1)
            {
                CameraMove.Instance.gameCamera.backgroundColor = bgColors[0];
            }
            else
            {
                for (int i = 0; i < BgControler.CurrentInstance.bgMaterials.Length; i++)
                {
                    BgControler.CurrentInstance.bgMaterials[i].color = bgColors[i];
                }

                CameraMove.Instance.gameCamera.backgroundColor = Color.Lerp(bgColors[0], Color.white, 0.5f);
            }
        }
    }

    /// <summary>
    /// Cross-fades currentBgSprite in and lastBgSprite out in about half a second, since factor
    /// rises by 2 per second; it then hides the old sprite and keeps the new one as the last
    /// sprite.
    /// </summary>
    IEnumerator UpdateBg()
    {
        float factor = 0f;

        Color c0 = new Color(1, 1, 1, 0);
        Color c1 = new Color(1, 1, 1, 1);

        do
        {
            factor += Time.deltaTime * 2f;
            currentBgSprite.color = Color.Lerp(c0, c1, factor);

            if (lastBgSprite != null)
            {
                lastBgSprite.color = Color.Lerp(c1, c0, factor);
            }
            yield return 0;
        } while (factor < 1);

        if (lastBgSprite != null)
        {
            lastBgSprite.gameObject.SetActive(false);
        }

        lastBgSprite = currentBgSprite;
    }

    int currentBgID = 0;
    SpriteRenderer currentBgSprite;
    SpriteRenderer lastBgSprite;

    /// <summary>
    /// Returns the first cached brick at that depth in array order, or null if there is none.
    /// </summary>
    public Brick GetBrickWithDepth(int depth)
    {
        for (int i = 0; i < allSceneBricks.Length; i++)
        {
            if (allSceneBricks[i].arrayDepth == depth)
            {
                return allSceneBricks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Handles GameColorManager colour changes: eases the gradient toward the new colours, applies
    /// the background colours and recolours the brick material instances.
    /// </summary>
    void ApplyColorChanges()
    {
        SetBgGradientColors(GameColorManager.Instance.GetGradientTopColor(), GameColorManager.Instance.GetGradientBottomColor());
        SetBgColors(GameColorManager.Instance.currentLevelColorsDescription.bgColors);

        defaultBrickMaterialInstance.color = GameColorManager.Instance.currentLevelColorsDescription.defaultColor;
        disabledBrickMaterialInstance.color = GameColorManager.Instance.currentLevelColorsDescription.disabledColor;
    }

    /// <summary>
    /// Writes the shader colours immediately, with no transition.
    /// </summary>
    public void ForceSetBgGradientColors(Color cTop, Color cBottom)
    {
        gradientBgMaterial.SetColor("_ColorTop", cTop);
        gradientBgMaterial.SetColor("_ColorBot", cBottom);
    }

    /// <summary>
    /// Stores the targets and restarts the transition; the coroutine is started by name, so the
    /// string-based StopCoroutine can stop a running one.
    /// </summary>
    public void SetBgGradientColors(Color cTop, Color cBottom)
    {
        targetGradientColorTop = cTop;
        targetGradientColorBottom = cBottom;

        StopCoroutine("BgGradientCoroutine");
        StartCoroutine("BgGradientCoroutine");
    }

    public Color GetBgGradientTopColor()
    {
        return gradientBgMaterial.GetColor("_ColorTop");
    }

    public Color GetBgGradientBottomColor()
    {
        return gradientBgMaterial.GetColor("_ColorBot");
    }

    Color targetGradientColorTop;
    Color targetGradientColorBottom;

    /// <summary>
    /// Lerps from the colours present at start to the targets at speed 2, so a full change takes
    /// about 0.5 s; it exits at once if the colours already match. A restart partway through begins
    /// from the partly blended colours.
    /// </summary>
    IEnumerator BgGradientCoroutine()
    {
        Color currentTargetGradientColorTop = gradientBgMaterial.GetColor("_ColorTop");
        Color currentTargetGradientColorBottom = gradientBgMaterial.GetColor("_ColorBot");

        if (currentTargetGradientColorTop == targetGradientColorTop && currentTargetGradientColorBottom == targetGradientColorBottom)
        {
            yield break;
        }

        Color startTargetGradientColorTop = currentTargetGradientColorTop;
        Color startTargetGradientColorBottom = currentTargetGradientColorBottom;

        float factor = 0;
        float speed = 2f;

        do
        {
            factor += Time.deltaTime * speed;

            currentTargetGradientColorTop = Color.Lerp(startTargetGradientColorTop, targetGradientColorTop, factor);
            currentTargetGradientColorBottom = Color.Lerp(startTargetGradientColorBottom, targetGradientColorBottom, factor);

            gradientBgMaterial.SetColor("_ColorTop", currentTargetGradientColorTop);
            gradientBgMaterial.SetColor("_ColorBot", currentTargetGradientColorBottom);

            yield return null;
        } while (factor < 1);

        // Snaps to the exact targets because the last factor can overshoot 1.
        gradientBgMaterial.SetColor("_ColorTop", targetGradientColorTop);
        gradientBgMaterial.SetColor("_ColorBot", targetGradientColorBottom);
    }

    public void SetBgCameraActive(bool enableCamera)
    {
        bgCameraGameobject.SetActive(enableCamera);
    }

    public SpriteRenderer bgWhitePlaneRend;

    float whitePlaneAlpha;
    float whitePlaneSpeed;

    int whitePlaneCount = 1;

    /// <summary>
    /// The defaults are alpha 0.33 and speed 8. A new call restarts the flash from full alpha if
    /// one is already running.
    /// </summary>
    public void ShowWhitePlane(float _whitePlaneAlpha = 0.33f, float _whitePlaneSpeed = 8f)
    {
        whitePlaneAlpha = _whitePlaneAlpha;
        whitePlaneSpeed = _whitePlaneSpeed;

        StopCoroutine("ShowWhitePlaneCor");
        StartCoroutine("ShowWhitePlaneCor");
    }

    /// <summary>
    /// Fades the white plane from the given alpha to transparent. The factor eases toward 1.05 so
    /// that it passes 1 in finite time; easing toward exactly 1 would never reach it.
    /// </summary>
    IEnumerator ShowWhitePlaneCor()
    {
        Color c1 = new Color(1, 1, 1, whitePlaneAlpha);
        Color c0 = new Color(1, 1, 1, 0);
        do
        {
            bgWhitePlaneRend.color = c1;
            bgWhitePlaneRend.enabled = true;
            float factor = 0;
            do
            {
                factor = Mathf.Lerp(factor, 1.05f, Time.deltaTime * whitePlaneSpeed);

                bgWhitePlaneRend.color = Color.Lerp(c1, c0, factor);
                
                yield return 0;
            }
            while (factor < 1f);

        } while (--whitePlaneCount > 0);

        // The renderer is hidden once the plane has faded out.
        bgWhitePlaneRend.enabled = false;
    }
}
