/*
 * Finds the scene's SafeAreaController when first needed and tells whether the screen is 1125 by
 * 2436 pixels, portrait or landscape.
 */
using UnityEngine;

public class SafeAreaController : MonoBehaviour
{
    private static SafeAreaController instance;
    public static SafeAreaController Instance
    {
        get
        {
            // While nothing is cached, every get searches the scene again, and it gives null as
            // long as no controller exists.
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SafeAreaController)) as SafeAreaController;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    // iPhone X (XS, 11 Pro) screen: 1125 x 2436 pixels
    public bool IsIphoneX
    {
        get
        {
            return (Screen.width == 1125 && Screen.height == 2436) || (Screen.width == 2436 && Screen.height == 1125);
        }
    }
}
