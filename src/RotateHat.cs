/*
 * Rocks an object back and forth around its starting rotation and can play a short vertical hop.
 * Start turns rotation0 into the start rotation plus the offset, and rotation1 into the start
 * minus it. Update moves factor between 0 and 1 at speed, reversing at each end, and maps it
 * through rotateCurve to a rotation between the two. Jump replays jumpCurve for 0.6 seconds as a Y
 * offset, then snaps back to the rest position.
 */
using UnityEngine;

public class RotateHat : MonoBehaviour {

    private Transform trans;
    public Vector3 rotation0;
    private Vector3 rotation1;
    public float speed = 2f;
    private Vector3 targetRotation;
    
    public AnimationCurve rotateCurve;
    private float factor;

    public AnimationCurve jumpCurve;
    private bool jump;
    private float jumpFactor;
    private float jumpLengthTime = 0.6f;
    private Vector3 defaultPos, currentPos;

    void Start ()
    {
        trans = transform;
        targetRotation = trans.localRotation.eulerAngles;
        rotation1 = targetRotation - rotation0;
        rotation0 = targetRotation + rotation0;
        // Starting at 0.5 begins the sweep midway between the two extremes.
        factor = 0.5f;
        defaultPos = trans.localPosition;
        currentPos = defaultPos;
    }

	void Update ()
	{
		factor += Time.deltaTime * speed;
        if (factor >= 1 || factor <= 0)
        {
            // On reversal, factor is stepped back twice. With speed 2, factor 0.98 and a frame
            // time of 0.02, it reaches 1.02, the speed becomes -2, and factor ends at 0.94.
            speed = -speed;
            factor += Time.deltaTime * speed;
            factor += Time.deltaTime * speed;
        }
        targetRotation = Vector3.Lerp(rotation0, rotation1, rotateCurve.Evaluate(factor));
        trans.localRotation = Quaternion.Euler(targetRotation);

        if (jump)
        {
            // jumpFactor counts seconds since Jump, so jumpCurve is read in seconds.
            jumpFactor += Time.deltaTime;
            currentPos.y = defaultPos.y + jumpCurve.Evaluate(jumpFactor);
            trans.localPosition = currentPos;
            if (jumpFactor >= jumpLengthTime)
            {
                jump = false;
                currentPos = defaultPos;
                trans.localPosition = currentPos;
            }
        }
	}

    public void Jump()
    {
        jump = true;
        jumpFactor = 0;
    }
}
