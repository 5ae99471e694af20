using UnityEngine;

/// <summary>
/// The level's background; SceneLookManager colours its materials with the level's bg colours.
/// </summary>
public class BgControler : MonoBehaviour
{
    private static BgControler currentInstance;

    public static BgControler CurrentInstance
    {
        get
        {
            if (currentInstance == null)
            {
                currentInstance = FindObjectOfType<BgControler>();
            }
            return currentInstance;
        }
    }

    public Material[] bgMaterials;
}
