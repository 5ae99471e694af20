/*
 * Spins the object each frame around its local axes at rotationSpeed degrees per second.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {

    private Transform trans;
    public Vector3 rotationSpeed;

    void Start()
    {
        trans = transform;
    }
	void Update () {
        trans.Rotate(rotationSpeed * Time.deltaTime, Space.Self);
	}
}
