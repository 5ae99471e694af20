/*
 * Bakes a renderer's colour or texture into per-vertex colours on a copied mesh and swaps in one
 * shared vertex-colour material, so converted objects all use the same material. The singleton is
 * found lazily and builds that material and subscribes to the level-load event in Initialize,
 * which either Awake or the first Instance access runs. ConvertMaterials handles every renderer
 * under SceneElementFbx objects, while ConvertObjectsToOneMaterial handles a caller's renderers
 * after filtering them by shader. Both paths go through GetColorizedMesh and then ReplaceMesh.
 */
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
    static MaterialManager _instance;
    public static MaterialManager Instance
    {
        get
        {
            // Instance finds the scene object on first use and initializes it if its Awake has not
            // run yet, so callers from other Awake methods still get a ready material.
            if (_instance == null)
            {
                _instance = FindObjectOfType<MaterialManager>();
            }

            if (_instance.initialized == false)
            {
                _instance.Initialize();
            }

            return _instance;
        }
    }

    public Material SharedMaterial
    {
        get;
        private set;
    }
    public bool SkinnedMeshesPrepared { get; private set; }

    private bool initialized;

    void Awake()
    {
        if (initialized == false)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        SharedMaterial = new Material(Shader.Find("CustomMobile/VertexColor"));
        // This subscription is what updates SkinnedMeshesPrepared after each level load.
        LevelManager.Instance.OnLevelLoadIsDone += HandleOnLevelLoadIsDone;
        initialized = true;
    }

    public void ConvertMaterials()
    {
        PrepareFbxSceneElements();
    }

    private void HandleOnLevelLoadIsDone(int unused)
    {
        MaterialChanger materialChanger = FindObjectOfType<MaterialChanger>();
        // Records whether the loaded level contains any MaterialChanger.
        SkinnedMeshesPrepared = materialChanger != null;
    }

    void PrepareFbxSceneElements()
    {
        var sceneElements = FindObjectsOfType<SceneElementFbx>();
        foreach (var sceneElementFbx in sceneElements)
        {
            var renderers = sceneElementFbx.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                var newMesh = GetColorizedMesh(renderer);
                // Renderers whose mesh could not be copied keep their original mesh and material.
                if (newMesh == null)
                {
                    continue;
                }

                ReplaceMesh(renderer, newMesh);
                renderer.material = SharedMaterial;
            }
        }
    }

    public void ConvertObjectsToOneMaterial(Renderer[] renderers)
    {
        foreach (var renderer in renderers)
        {
            //don't convert bricks
            if (renderer.GetComponentInParent<Brick>() != null)
            {
                continue;
            }

            //ignore static batched and multi-material renderers
            if (renderer.isPartOfStaticBatch == true ||
                renderer.materials.Length != 1)
            {
                continue;
            }

            // Only plain colour shaders, or Standard and textured-colour shaders with no main
            // texture, qualify, since their look can be carried by vertex colour alone.
            if (renderer.material.shader.name == "Mobile/Diffuse(Color-mat)" ||
                renderer.material.shader.name == "CustomMobile/Col (Diffuse)" ||
                (renderer.material.shader.name == "Standard" && renderer.material.mainTexture == null) ||
                (renderer.material.shader.name == "CustomMobile/Tex+Col (Diffuse)" && renderer.material.mainTexture == null))
            {
                var newMesh = GetColorizedMesh(renderer);
                if (newMesh == null)
                {
                    continue;
                }

                ReplaceMesh(renderer, newMesh);
                renderer.material = SharedMaterial;
            }
        }
    }

    private static Mesh GetColorizedMesh(Renderer renderer)
    {
        // A material without a colour or main-texture property has nothing to bake, so null tells
        // callers to skip the renderer.
        if (renderer.material == null || (!renderer.material.HasProperty("_Color") && !renderer.material.HasProperty("_MainTex")))
        {
            return null;
        }

        var skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
        // A renderer that is not skinned must carry a MeshFilter here.
        var originalMesh = skinnedMeshRenderer ? skinnedMeshRenderer.sharedMesh : renderer.GetComponent<MeshFilter>().sharedMesh;

        // Reading vertices and UVs needs a readable mesh; unreadable ones are skipped with a
        // warning.
        if (!originalMesh.isReadable)
        {
            Debug.LogWarning(renderer.gameObject.name + ": mesh is not readable, cannot prepare batching!");
            return null;
        }

        // Working on a copy leaves the shared source mesh unchanged for any other object that uses
        // it.
        Mesh newMesh = Object.Instantiate(originalMesh);

        var colors = new Color[originalMesh.vertexCount];
        var mainTexture = renderer.material.HasProperty("_MainTex") ? (Texture2D)renderer.material.mainTexture : null;
        if (mainTexture)
        {
            //works only if the texture readable
            for (int i = 0; i < colors.Length; i++)
            {
                // Each vertex takes the texel under its UV; for example, UV (0.5, 0.25) on a
                // 256x256 texture samples pixel (128, 64).
                int x = (int)(newMesh.uv[i].x * mainTexture.width);
                int y = (int)(newMesh.uv[i].y * mainTexture.height);

                var pixel = mainTexture.GetPixel(x, y);
                colors[i] = pixel;
            }
        }
        else
        {
            // Without a texture, every vertex gets the material's single colour.
            Color c = renderer.material.color;
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = c;
            }

            newMesh.colors = colors;
        }

        newMesh.colors = colors;
        return newMesh;
    }

    private static void ReplaceMesh(Renderer renderer, Mesh newMesh)
    {
        //replace old mesh
        var skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
        if (skinnedMeshRenderer)
        {
            skinnedMeshRenderer.sharedMesh = newMesh;
        }
        else
        {
            var mf = renderer.GetComponent<MeshFilter>();
            if (mf)
            {
                mf.sharedMesh = newMesh;
            }
        }
    }
}
