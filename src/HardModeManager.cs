/*
 * Turns a loaded level dark when the game's hard mode is on. Awake subscribes to the level-load
 * event. The handler collects bricks by arrayDepth and drops duplicates, finds the first and last
 * jump, teleport or turn bricks, gives the scenery per-level material copies, and switches scenery
 * and brick shaders to dark fade variants driven by global shader values. It then subscribes to
 * the game timer's steps. With useTransition set, these fade the level to black a few steps before
 * the first such brick and back after the last. OnDisable restores the camera background and
 * removes both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HardModeManager : MonoBehaviour
{
    /// <summary>
    /// Fade radii in world units; the shaders receive them squared, so 80 is sent as 6400 and 200
    /// as 40000.
    /// </summary>
    private const float FadeDistanceNear = 80;
    private const float FadeDistanceFar = 200;

    private static HardModeManager _instance;

    [SerializeField] private GameObject bricksParent;
    [SerializeField] private GameObject sceneryParent;
    [SerializeField] private GameObject sceneElementsParent;
    /// <summary>
    /// When false, SetHardMode hides the scenery at once; when true, the scenery stays until
    /// PaintItBlack finishes on the step trigger.
    /// </summary>
    [SerializeField] private bool useTransition;

    private Camera mainCamera;

    private Shader darkShaderCaustic;
    private Shader darkPrcColor;
    private Shader darkPrcCaustic;
    private Shader darkPrcSpecular;

    /// <summary>
    /// Keys into bricks of the first and last brick that has a turnBrick or is a jump or teleport;
    /// firstTurnBrickId stays -1 when no brick qualifies.
    /// </summary>
    private int firstTurnBrickId;
    private int lastTurnBrickId;

    /// <summary>
    /// Set only when the load handler has run, so OnDisable never writes a background colour that
    /// was not recorded.
    /// </summary>
    private bool initialized;
    private bool transitionStarted;

    private Color baseClearColor;

    /// <summary>
    /// Parallel lists: the material at position n of the original list has its copy at position n
    /// of the changed list, and only the copies get dark shaders.
    /// </summary>
    private List<Material> originalLevelMaterials;
    private List<Material> changedLevelMaterials;

    private Material brickMaterial;

    /// <summary>
    /// bricks keeps the first brick met for each arrayDepth and duplicateBricks the second; any
    /// further brick with that depth is in neither.
    /// </summary>
    private Dictionary<int, Brick> bricks;
    private List<Renderer> brickRenderers;
    private Dictionary<int, Brick> duplicateBricks;

    void Awake()
    {
        // Subscribes only in hard mode, so in normal mode none of the setup below runs.
        if (GameManager.Instance.UseHardMode)
        {
            LevelManager.Instance.OnLevelLoadIsDone += HandleOnLevelLoadIsDone;
        }
    }

    void OnDestroy()
    {
        // Guards against a level manager that no longer exists during teardown.
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnLevelLoadIsDone -= HandleOnLevelLoadIsDone;
        }
    }

    void OnDisable()
    {
        if (!initialized)
        {
            return;
        }

        if (mainCamera != null)
        {
            mainCamera.backgroundColor = baseClearColor;
        }

        var lm = LevelManager.Instance;

        if (lm != null)
        {
            lm.OnLevelLoadIsDone -= HandleOnLevelLoadIsDone;
        }

        var gt = GameTimer.Instance;

        if (gt != null)
        {
            gt.OnStep -= HandleOnStep;
        }
    }


    /// <summary>
    /// The int argument is ignored. This must run before HandleOnStep, because it fills bricks and
    /// the turn-brick ids that the step handler and both coroutines read.
    /// </summary>
    void HandleOnLevelLoadIsDone(int unused)
    {
        initialized = true;

        // Looks the camera up by object name; without an object named Main Camera, GetComponent is
        // called on null and throws.
        mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        baseClearColor = mainCamera.backgroundColor;

        // Shader.Find returns null for a shader not included in the build, which leaves that dark
        // variant unset.
        darkShaderCaustic = Shader.Find("Custom/Dark Mode Fade/Caustic");
        darkPrcColor = Shader.Find("Custom/Dark Mode Fade/PRC/Diffuse");
        darkPrcCaustic = Shader.Find("Custom/Dark Mode Fade/PRC/Caustic");
        darkPrcSpecular = Shader.Find("Custom/Dark Mode Fade/PRC/Specular");

        // sort bricks by arrayDepth
        List<Brick> sortedBricks = new List<Brick>();
        for (int i = 0; i < bricksParent.transform.childCount; i++)
        {
            Brick brick = bricksParent.transform.GetChild(i).GetComponent<Brick>();
            if (brick != null)
            {
                sortedBricks.Add(brick);
            }
        }
        // Ascending arrayDepth order decides which brick of a depth is met first below.
        sortedBricks.Sort((a, b) => (a.arrayDepth.CompareTo(b.arrayDepth)));
        
        // remove duplicate bricks
        bricks = new Dictionary<int, Brick>();
        duplicateBricks = new Dictionary<int, Brick>();
        // Example: depths 0,1,1,1,2 give bricks keys 0,1,2 and duplicateBricks key 1, and the
        // third brick at depth 1 is dropped.
        for (int i = 0; i < sortedBricks.Count; i++)
        {
            if (!bricks.ContainsKey(sortedBricks[i].arrayDepth))
            {
                bricks.Add(sortedBricks[i].arrayDepth, sortedBricks[i]);
            }
            else if (!duplicateBricks.ContainsKey(sortedBricks[i].arrayDepth))
            {
                duplicateBricks.Add(sortedBricks[i].arrayDepth, sortedBricks[i]);
            }
        }
        
        // find first and last turn bricks
        firstTurnBrickId = -1;
        // Reads bricks by key i from 0 to Count-1, which expects depths to run from 0 without
        // gaps. If bricks 3 and 9 qualify, first is 3 and last is 9.
        for (int i = 0; i < bricks.Count; i++)
        {
            if (bricks[i].turnBrick == null && bricks[i].myBehaviourType != Brick.BehaviourType.jump &&
                bricks[i].myBehaviourType != Brick.BehaviourType.teleport)
            {
                continue;
            }
            if (firstTurnBrickId == -1)
            {
                firstTurnBrickId = i;
            }
            lastTurnBrickId = i;
        }

        // Only exact SpriteRenderer instances are excluded; every other scenery renderer gets a
        // dark material.
        Renderer[] mainRenderers = sceneryParent.GetComponentsInChildren<Renderer>().Where(x => ((x).GetType() != typeof(SpriteRenderer))).ToArray();

        originalLevelMaterials = new List<Material>();
        changedLevelMaterials = new List<Material>();

        for (int i = 0; i < mainRenderers.Length; i++)
        {
            int index = originalLevelMaterials.IndexOf(mainRenderers[i].material);
            // A material not yet recorded gets a fresh copy, stored at the same position in the
            // changed list and assigned as the renderer's shared material.
            if (index == -1)
            {
                originalLevelMaterials.Add(mainRenderers[i].material);
                changedLevelMaterials.Add(new Material(mainRenderers[i].material));
                mainRenderers[i].sharedMaterial = changedLevelMaterials[changedLevelMaterials.Count - 1];
            }
            else
            {
                mainRenderers[i].sharedMaterial = changedLevelMaterials[i];
            }
        }

        // Changing the shader of this shared material below affects every brick that uses it; an
        // empty sortedBricks throws here.
        brickMaterial = sortedBricks[0].GetComponentInChildren<Renderer>().sharedMaterial;

        RenderSettings.fogColor = Color.white;

        // Order matters: SetupMaterialShaders reads bricks[firstTurnBrickId], SetHardMode reads
        // both dictionaries, and the step handler is attached last so it never sees unfilled
        // fields.
        SetupMaterialShaders();
        SetHardMode();
        GameTimer.Instance.OnStep += HandleOnStep;
    }
    
    /// <summary>
    /// Caches one mesh renderer per kept brick, inactive children included, so that the transitions
    /// can toggle them.
    /// </summary>
    private void SetHardMode()
    {
        brickRenderers = new List<Renderer>();
        foreach (var brick in bricks.Values)
        {
            brickRenderers.Add(brick.GetComponentInChildren<MeshRenderer>(true));
        }
        foreach (var brick in duplicateBricks.Values)
        {
            brickRenderers.Add(brick.GetComponentInChildren<MeshRenderer>(true));
        }

        mainCamera.backgroundColor = Color.black;

        if (!useTransition && sceneryParent != null)
        {
            sceneryParent.SetActive(false);
        }

        if (sceneElementsParent != null)
        {
            sceneElementsParent.SetActive(false);
        }
    }
    
    private void HandleOnStep(int step)
    {
        if (useTransition)
        {
            // With firstTurnBrickId 20, the fade to black starts at step 14 and runs only once;
            // PaintItBack starts whenever the step equals lastTurnBrickId exactly.
            if (step >= firstTurnBrickId - 6 && !transitionStarted)
            {
                transitionStarted = true;
                StartCoroutine(PaintItBlack());
            }

            if (step == lastTurnBrickId)
            {
                StartCoroutine(PaintItBack());
            }
        }
    }
    
    void SetupMaterialShaders()
    {
        for (int i = 0; i < changedLevelMaterials.Count; i++)
        {
            // Shader names containing Underwater get the dark caustic shader, and names containing
            // Universal keep their shader with DB_DARK_MODE enabled; any other shader is logged
            // and left as it is.
            if (changedLevelMaterials[i].shader.name.Contains("Underwater"))
            {
                changedLevelMaterials[i].shader = darkShaderCaustic;
            }
            else if (changedLevelMaterials[i].shader.name.Contains("Universal"))
            {
                changedLevelMaterials[i].EnableKeyword("DB_DARK_MODE");
            }
            else
            {
                Debug.LogError("Invalid shader used on map elements!");
            }
        }

        Shader.SetGlobalColor("_FadeCol", Color.black);
        // The dictionary indexer throws KeyNotFoundException when firstTurnBrickId is -1.
        Shader.SetGlobalVector("_Center", bricks[firstTurnBrickId].transform.position);
        Shader.SetGlobalFloat("_DistNear", 6400); // 80.0 * 80.0
        Shader.SetGlobalFloat("_DistFar", 40000); // 200.0 * 200.0

        string currentBrickShaderName = brickMaterial.shader.name;

        // The brick shader is matched by substring in the order Diffuse, Specular, Caustic; a name
        // matching none keeps its shader.
        if (currentBrickShaderName.Contains("Diffuse"))
        {
            brickMaterial.shader = darkPrcColor;
        }
        else if (currentBrickShaderName.Contains("Specular"))
        {
            brickMaterial.shader = darkPrcSpecular;
        }
        else if (currentBrickShaderName.Contains("Caustic"))
        {
            brickMaterial.shader = darkPrcCaustic;
        }
    }
    
    void HideAllBrickRenderers()
    {
        for (int i = 0; i < brickRenderers.Count; i++)
        {
            brickRenderers[i].enabled = false;
        }
    }

    void ShowAllBrickRenderers()
    {
        for (int i = 0; i < brickRenderers.Count; i++)
        {
            brickRenderers[i].enabled = true;
        }
    }

    /// <summary>
    /// Shrinks both radii to zero over 2 seconds around the first turn brick. p2 reaches 1 a
    /// quarter of the way in, so the far radius first closes onto the near one. At ct = 0.25 s, p =
    /// 0.125 and p2 = 0.5, giving near 70 and far lerp(140, 0, 0.125) = 122.5, sent as 4900 and
    /// 15006.25.
    /// </summary>
    IEnumerator PaintItBlack()
    {
        float duration = 2f;

        float ct = 0;

        Shader.SetGlobalVector("_Center", bricks[firstTurnBrickId].transform.position);

        while (ct < duration)
        {
            ct += Time.deltaTime;
            float p = Mathf.Clamp01(ct / duration);
            float p2 = Mathf.Clamp01(4f * p);

            float squaredNear = Mathf.Lerp(FadeDistanceNear, 0f, p);
            squaredNear *= squaredNear;

            float squaredFar = Mathf.Lerp(Mathf.Lerp(FadeDistanceFar, FadeDistanceNear, p2), 0f, p);
            squaredFar *= squaredFar;
            
            Shader.SetGlobalFloat("_DistNear", squaredNear);
            Shader.SetGlobalFloat("_DistFar", squaredFar);

            yield return null;
        }

        // Once the fade is complete, brick renderers and scenery are switched off so they stop
        // drawing.
        HideAllBrickRenderers();
        sceneryParent.SetActive(false);
    }

    /// <summary>
    /// Re-enables bricks and scenery first, then over 3 seconds runs p from 1 down to 0 around the
    /// last turn brick. The radii grow from 0 to 160 near and 400 far. At ct = 2.25 s, p = 0.25 and
    /// p2 = 1, so near and far are both 120.
    /// </summary>
    IEnumerator PaintItBack()
    {
        ShowAllBrickRenderers();

        sceneryParent.SetActive(true);

        float duration = 3f;

        float ct = 0;

        Shader.SetGlobalVector("_Center", bricks[lastTurnBrickId].transform.position);

        while (ct < duration)
        {
            ct += Time.deltaTime;
            float p = 1.0f - Mathf.Clamp01(ct / duration);
            float p2 = Mathf.Clamp01(4f * p);

            float squaredNear = Mathf.Lerp(160f, 0f, p);
            squaredNear *= squaredNear;

            float squaredFar = Mathf.Lerp(Mathf.Lerp(400f, 160f, p2), 0f, p);
            squaredFar *= squaredFar;


            Shader.SetGlobalFloat("_DistNear", squaredNear);
            Shader.SetGlobalFloat("_DistFar", squaredFar);

            yield return null;
        }
    }

}
