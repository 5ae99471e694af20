/*
 * Sets the Z rotation each frame from angleZ, replaying the curve every curveDuration seconds.
 */
using UnityEngine;

public class RotateRestartButton : MonoBehaviour {

    public AnimationCurve angleZ;
    private Transform trans;
    public float curveDuration = 1.5f;
    
    void Start () {
        trans = transform;
    }
    
    void Update ()
    {
        trans.localRotation = Quaternion.Euler(0, 0, angleZ.Evaluate(Time.time%curveDuration));
    }
}
