/*
 * Scrolls a water texture vertically at a constant rate across several renderers that share one
 * material copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaterUVAnim : MonoBehaviour
{
    public Material waterSharedMaterial;
    public Renderer[] renderers;

    public float speed;

    Vector2 uvV2;
    Material materialInstance;

    void Awake()
    {
        uvV2 = new Vector2(0.0f, 0.0f);
        // The first renderer's material property creates a per-renderer copy. The rest are given
        // that same copy, so all scroll in step.
        for (int i = 0; i < renderers.Length; i++)
        {
            if (materialInstance == null)
            {
                materialInstance = renderers[i].material;
            }
            else
            {
                renderers[i].material = materialInstance;
            }
        }

        materialInstance.mainTextureOffset = uvV2;
    }

    void Update()
    {
        // Scaled by deltaTime, so the scroll speed is per second and does not depend on the frame
        // rate.
        uvV2.y += speed * Time.deltaTime;
        materialInstance.mainTextureOffset = uvV2;
    }

    /// <summary>
    /// The copied material is not destroyed with the renderers, so it is destroyed here.
    /// </summary>
    void OnDestroy()
    {
        Destroy(materialInstance);
    }
}
