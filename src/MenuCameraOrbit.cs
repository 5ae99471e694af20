/*
 * Spins this object at a constant rate and lets a drag that starts near its screen position add
 * extra yaw, which then eases back to zero.
 */
using UnityEngine;

public class MenuCameraOrbit : MonoBehaviour
{
    public Vector3 rotationSpeed;
    public Camera myCamera;
    public float rotationLerpSpeed = 3f, sensitivity = 1f;

    Vector3 targetEulerRot, zero = Vector3.zero;
    Transform trans;
    Vector2 deltamousePosition;
    Vector3 oldmousePosition, centerScreenPos;
    float trigger;
    bool updateRotation;

    void Start()
    {
        trans = transform;
        // A drag must start within 5% of screen height of the object's screen position; for
        // example, 54 pixels on a 1080-pixel-high screen.
        trigger = Screen.height * 0.05f;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && IsOnCenter())
        {
            deltamousePosition = Vector2.zero;
            oldmousePosition = Input.mousePosition;
            updateRotation = true;
        }
        else if (Input.GetMouseButton(0) && updateRotation)
        {
            deltamousePosition = Input.mousePosition - oldmousePosition;
            oldmousePosition = Input.mousePosition;
            // Dragging right makes the yaw boost negative, scaled by sensitivity.
            targetEulerRot.y += -deltamousePosition.x * sensitivity;
        }
        else
        {
            updateRotation = false;
        }

        trans.Rotate((rotationSpeed + targetEulerRot) * Time.deltaTime, Space.World);
        // The boost decays toward zero each frame, so after release the spin returns to
        // rotationSpeed alone.
        targetEulerRot = Vector3.Lerp(targetEulerRot, zero, rotationLerpSpeed * Time.deltaTime);
    }

    bool IsOnCenter()
    {
        centerScreenPos = myCamera.WorldToScreenPoint(trans.position);
        centerScreenPos.z = 0;
        return Vector3.Distance(Input.mousePosition, centerScreenPos) < trigger;
    }
}
