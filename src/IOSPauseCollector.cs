using UnityEngine;

#if UNITY_IPHONE || UNITY_ANDROID

public class IOSPauseCollector : MonoBehaviour {
    public event AdAction PMMakePauseEvent;

    public void CollectPause() {
        if (PMMakePauseEvent != null) {
            PMMakePauseEvent();
        }
    }
}
#endif
