using PM.Utils;
using UnityEngine;

#if UNITY_IPHONE || UNITY_ANDROID

public class IOSCrasheyeProvider : MonoBehaviour, IProvider {
    public bool IsProviderEnable{
        get { return _isProviderEnable; }
        set {
            _isProviderEnable = value;
        }
    }

    public event AdAction FalseBackFromBackgroundEvent;

    private bool _isProviderEnable = true;

    public void Initialize(Transform parent, string[] ids) {
        if (PMLogger.DEBUG) {
            PMLogger.Log("Start Crasheye Initialization");
        }

        if (parent != null) {
            transform.parent = parent;
        }

        Crasheye.StartInitCrasheye (ids [0]);

        if (PMLogger.DEBUG) {
            PMLogger.Log ("End Crasheye Initialization");
        }
    }

}

#endif
