/*
 * Runs MaterialManager's material conversion on Awake, once for each instance in a scene.
 */
using UnityEngine;

public class MaterialChanger : MonoBehaviour
{
    void Awake()
    {
        MaterialManager.Instance.ConvertMaterials();
    }
}
