/*
 * Moves its object to targetPosition after AnimStart enables it, then disables itself on arrival.
 */
using UnityEngine;

public class MoveTowardObject : MonoBehaviour {

    public Vector3 targetPosition;
    private Transform trans;
    public float speedMultiply = 1.0f;

    public void AnimStart()
    {
        enabled = true;
    }

	void Start () {
        trans = transform;
        enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
        trans.position = Vector3.MoveTowards(trans.position, targetPosition, Time.deltaTime* GameTimer.Instance.playerSpeed * speedMultiply); 

        // MoveTowards never overshoots, so this exact equality is reached and ends the move.
        if (trans.position == targetPosition)
        {
            enabled = false;
        }
	}
}
