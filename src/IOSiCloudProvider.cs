using PM.Utils;
using UnityEngine;

#if UNITY_IPHONE || UNITY_ANDROID
public class IOSiCloudProvider : MonoBehaviour {
    public void Initialize(Transform parent) {
        if (parent != null) {
            transform.SetParent(parent);
        }

        if (PMLogger.DEBUG) {
                Debug.Log ("----> iCloud Init");
        }
    }
}
#endif
