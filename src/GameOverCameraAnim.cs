/*
 * Flies the camera to a fixed end pose at game over. StartAnim turns off CameraMove, takes its
 * current camera distance and enables this component, which Start had disabled. From then on,
 * LateUpdate moves the camera toward targetPosition, an optional targetRotation and
 * targetCameraDistance at a shared speed. That speed ramps up toward moveForwardSpeed and slows
 * down inside two distance zones.
 */
using UnityEngine;

public class GameOverCameraAnim : MonoBehaviour {
	
	public Vector3 targetPosition;
	
	public bool animRotation;
	public Vector3 targetRotation;
	
	public float targetCameraDistance;
	
	public float moveForwardSpeed;
 	public float moveForwardAcceleration;
	
	/// <summary>
	/// Distance thresholds from the target: within the first the speed floor is 3, within the
	/// second it is 0.5.
	/// </summary>
	public float slowDownFactor1 = 100.0f;
 	public float slowDownFactor2 = 5.0f;

	private float currentSpeed;
	private float currentCameraDistance;
	
	private float lastCameraDistance;

	private static GameOverCameraAnim instance = null;
	public static GameOverCameraAnim Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameOverCameraAnim)) as GameOverCameraAnim;
				if(instance == null)
				{
					return null;
				}
            }
            return instance;
        }
    }
    
    private void OnDestroy()
    {
    	instance = null;
    }
    
    private void Start() {
    	enabled = false;
    }
    
    public void StartAnim() {
    	CameraMove.Instance.enabled = false;
    	
    	currentSpeed = 0;
    	currentCameraDistance = CameraMove.Instance.GetCameraDistance();
    	
    	// Set to -1 so the first LateUpdate always pushes the distance to CameraMove.
    	lastCameraDistance = -1;
    	
    	enabled = true;
    }
    
    private void LateUpdate() {
    	
    	// Inside the first zone, once speed has dropped to 3 and the camera is still beyond the
    	// second zone, both tests fail. The else branch then speeds back up, so speed hovers near
    	// 3 until the camera enters the inner zone.
    	if(currentSpeed > 3.0f && Vector3.Distance(CameraMove.Instance.trans.position, targetPosition) < slowDownFactor1) {
    		currentSpeed = Mathf.MoveTowards(currentSpeed, 0, moveForwardAcceleration * Time.deltaTime);
    		if(currentSpeed < 3.0f) {
    			currentSpeed = 3.0f;
    		}
    	
    	}else if(currentSpeed > 0.5f && Vector3.Distance(CameraMove.Instance.trans.position, targetPosition) < slowDownFactor2) {
    		
    		currentSpeed = Mathf.MoveTowards(currentSpeed, 0, moveForwardAcceleration * Time.deltaTime);
    		if(currentSpeed < 0.5f) {
    			currentSpeed = 0.5f;
    		}
    		
    	}else{
    		currentSpeed = Mathf.MoveTowards(currentSpeed, moveForwardSpeed, moveForwardAcceleration * Time.deltaTime);
    	}
    	    	
    	if(animRotation) {
    		// The rotation blend grows with speed, at a quarter of the speed per second.
    		CameraMove.Instance.trans.rotation = Quaternion.Lerp(CameraMove.Instance.trans.rotation, Quaternion.Euler(targetRotation), (currentSpeed * 0.25f) * Time.deltaTime);
    	}
    	
    	CameraMove.Instance.trans.position = Vector3.MoveTowards(CameraMove.Instance.trans.position, targetPosition, currentSpeed * Time.deltaTime);
    	
    	// The camera distance moves at the same units per second as the position.
    	currentCameraDistance = Mathf.MoveTowards(currentCameraDistance, targetCameraDistance, currentSpeed * Time.deltaTime);
    	
    	// CameraMove is only called when the distance actually changed this frame.
    	if(lastCameraDistance != currentCameraDistance) {
    		CameraMove.Instance.SetCameraDistance(currentCameraDistance);
    	}
    	
    	lastCameraDistance = currentCameraDistance;    	
    }
}
