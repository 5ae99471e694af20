/*
 * Camera rig that follows a target transform in LateUpdate, steering its rotation and the child
 * camera's distance toward per-brick values from CameraRotationControler. It stays disabled until
 * the game starts. A level load sets the start pose from the starting brick, and
 * SetCameraTargetRotation sets new targets as bricks are reached. Game over runs a shake that
 * suspends following, and ShowEndLevelAnimation switches LateUpdate to moving the rig toward a
 * fixed point instead of the target.
 */
using UnityEngine;
using System.Collections;

public class CameraMove:MonoBehaviour
{
	public enum CameraMoveMode { defaultMove, targetPositionLookAtBall,targetRotationFollowBall, targetPositionAndRotation };

    private static CameraMove instance = null;

    public static CameraMove Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(CameraMove)) as CameraMove;

                if (instance == null)
                {
                    return null;
                }
            }

            return instance;
        }
    }

	private CameraMoveMode currentCameraMoveMode;

	public float startSpeed=8f;
	private float currentSpeed;

    public float startRotationSpeed = 1f;

	private float currentRotationSpeed;

    private float currentTargetRotationSpeed;
    
    private Vector3 currentCameraTargetPos;

    private float currentDistanceSpeed;

    private float currentTargetDistanceSpeed;

    
	public Transform trans;
	public Transform cameraTrans;
	public Transform target;

	private bool showEndLevelAnimation;

	private Vector3 targetPositionVector3;

	private Vector3 bgStartOffset;
	
	[HideInInspector]
	public Camera gameCamera;

	private Vector3 targetPosition;

    private Quaternion targetRotation;
    
	private Quaternion currentTargetRotation = Quaternion.identity;
	private Quaternion currentRotation = Quaternion.identity;

    private float currentTargetDistance = 42.5f;
    private float currentDistance = 42.5f;

    public float currentFarClipPlane = 800f;

	void Awake()
	{
		trans = transform;
        // The first child holds the camera; its local z is the viewing distance read and written
        // by GetCameraDistance and SetCameraDistance.
        cameraTrans = trans.GetChild(0);

		gameCamera = cameraTrans.GetComponent<Camera>();

		trans.position = target.position;

        GameManager.Instance.OnGameStart += HandleGameStart;
        GameManager.Instance.OnGameOver += HandleGameOver;
        LevelManager.Instance.OnLevelLoadIsDone += HandleLevelLoad;
		// Disabled so LateUpdate does nothing until HandleGameStart turns it on.
		enabled = false;
	}
    
    void HandleLevelLoad(int levelID)
    {
        SetStartRotation();
    }

    void HandleGameStart()
    {
        // Clearing both flags lets a restarted game resume normal following after a shake or
        // end-level animation.
        enabled = true;

		showEndLevelAnimation = false;

        shake = false;

        trans.GetChild(0).GetComponent<Camera>().farClipPlane = currentFarClipPlane;

    }

    void HandleGameOver()
    {
        StartCoroutine("Shake");
    }
    
   
    bool shake;

	void LateUpdate()
	{
        // While shaking, the Shake coroutine owns the rig position; the flag stays set until the
        // next game start.
        if (shake)
        {

        }
        else if (showEndLevelAnimation)
		{
            if (introAnimationIsPlaying)
            {
                if (introAnimTargetLerp)
                {
                    trans.position = Vector3.Lerp(trans.position, introAnimTargetPos, Time.deltaTime * currentSpeed*0.2f);
                }
                else
                {
                    // Without lerp mode, an intermediate point travels at the player's speed
                    // toward the end point and the rig smoothly follows that point.
                    targetPositionVector3 = Vector3.MoveTowards(targetPositionVector3, introAnimTargetPos, Time.deltaTime * GameTimer.Instance.playerSpeed);

                    trans.position = Vector3.Lerp(trans.position, targetPositionVector3, Time.deltaTime * currentSpeed);
                }
                

                // Snapping within 0.03 units ends the animation instead of approaching forever.
                if (Vector3.Distance(trans.position, introAnimTargetPos) < 0.03f)
                {
                    trans.position = introAnimTargetPos;

                    introAnimationIsPlaying = false;
                }
            }

            return;
		}

		targetPosition = target.position;

		trans.position = Vector3.Lerp(trans.position, targetPosition, Time.deltaTime * currentSpeed);

        // Rotation and distance speeds are themselves eased toward their targets at rate 12, so
        // each new segment starts gently.
        currentRotationSpeed = Mathf.Lerp(currentRotationSpeed, currentTargetRotationSpeed, Time.deltaTime * 12f);

        // The target gets the same rotation so both stay aligned; gaps under 0.1 degrees are
        // ignored.
        if (Quaternion.Angle(currentRotation, currentTargetRotation) > 0.1f)
        {
            currentRotation = Quaternion.Lerp(currentRotation, currentTargetRotation, Time.deltaTime * currentRotationSpeed);

            trans.rotation = currentRotation;
            target.rotation = currentRotation;
        }

        currentDistanceSpeed = Mathf.Lerp(currentDistanceSpeed, currentTargetDistanceSpeed, Time.deltaTime * 12f);

        if (Mathf.Abs(currentDistance - currentTargetDistance) > 0.05f)
        {
            currentDistance = Mathf.MoveTowards(currentDistance, currentTargetDistance, Time.deltaTime * currentDistanceSpeed);

            SetCameraDistance(currentDistance);
        }
	}

    /// <summary>
    /// Factor starts at 3 and eases toward -0.1 at rate 4; aiming below zero makes it cross zero in
    /// finite time, ending the loop. Each frame adds a random offset of up to 0.75 per axis scaled
    /// by the factor, so up to 2.25 units at first, and the centre is restored afterwards.
    /// </summary>
    IEnumerator Shake()
    {
        shake = true;

        Vector3 posCenter = trans.position;

        float factor = 3f;
        float speed = 4f;
        float deltaMove = 0.75f;

        do
        {

            factor = Mathf.Lerp(factor, -0.1f, Time.deltaTime * speed);

            trans.position = posCenter +
                factor * new Vector3(
                    UnityEngine.Random.Range(-deltaMove, deltaMove),
                    UnityEngine.Random.Range(-deltaMove, deltaMove),
                    UnityEngine.Random.Range(-deltaMove, deltaMove));
            
            yield return 0;
        } while (factor > 0f);

        trans.position = posCenter;
    }

    public bool introAnimationIsPlaying;

    private Vector3 introAnimTargetPos;

    private bool introAnimTargetLerp;

	public void ShowEndLevelAnimation(Vector3 animTargetPos,bool useLerp=false)
	{
        introAnimTargetLerp = useLerp;

        introAnimationIsPlaying = true;

        // The intermediate point starts at the current rig position so the move begins from where
        // the camera is.
        targetPositionVector3 = trans.position;

        introAnimTargetPos = animTargetPos;

		showEndLevelAnimation = true;
	}

    /// <summary>
    /// Rotation speed is the angle divided by the time to the next keyframe, times Deg2Rad, used as
    /// a Lerp rate: 45 degrees over 2 s gives about 0.39. Distance speed covers the gap in that
    /// time: 42.5 to 30 over 2 s gives 6.25 units per second. An infinite time gives zero speeds.
    /// </summary>
    public void SetCameraTargetRotation(Brick brick)
    {
        if (CameraRotationControler.CurrentInstance != null && CameraRotationControler.CurrentInstance.NeedToUpdateRotationData(brick))
        {
            currentTargetRotation = CameraRotationControler.CurrentInstance.GetTargetRotation(brick);
            currentTargetRotationSpeed = (Quaternion.Angle(trans.rotation, currentTargetRotation) / CameraRotationControler.CurrentInstance.GetRotationTime(brick)) * Mathf.Deg2Rad;

            currentTargetDistance = CameraRotationControler.CurrentInstance.GetTargetDistance(brick);
            currentTargetDistanceSpeed = Mathf.Abs(GetCameraDistance() - currentTargetDistance) / CameraRotationControler.CurrentInstance.GetRotationTime(brick);
        }
    }

    private void SetStartRotation()
    {
        int startStep = 0;

        if (GameManager.Instance.continueGame)
        {
            startStep = GameTimer.Instance.startStep;
        }

        Brick startBrick = SceneLookManager.Instance.GetBrickWithDepth(startStep);

        trans.position = startBrick.posCenter;
        currentSpeed = startSpeed;

        // Without a controller or keyframe data, the default angle and a 42.5 distance are used.
        if (CameraRotationControler.CurrentInstance == null || CameraRotationControler.CurrentInstance.eulerRotations == null)
        {
            currentRotation = Quaternion.Euler(39.5f, -48.2f, 0);
            currentTargetDistance = 42.5f;
            currentDistance = currentTargetDistance;
            
            SetCameraDistance(currentDistance);
        }
        else
        {
            currentRotation = CameraRotationControler.CurrentInstance.GetRotationForSpecificBrick(startBrick);

            currentTargetDistance = CameraRotationControler.CurrentInstance.GetCameraDistanceForSpecificBrick(startBrick);
            currentDistance = currentTargetDistance;
        }

        if (CameraRotationControler.CurrentInstance != null)
        {
            SetCameraDistance(currentDistance);
        }

        // Matching target and current rotation and zeroing all speeds keeps LateUpdate from
        // carrying motion over from a previous level.
        currentTargetRotation = currentRotation;

        trans.rotation = currentRotation;
        target.rotation = currentRotation;

        currentRotationSpeed = 0f;
        currentTargetRotationSpeed = 0f;

        currentDistanceSpeed = 0f;
        currentTargetDistanceSpeed = 0f;
    }

    public float GetCameraDistance()
    {
        // The camera sits on the rig's negative local z axis, so the distance is that value
        // negated.
        return -cameraTrans.localPosition.z;
    }

    public void SetCameraDistance(float dist)
    {
        // The write also resets the camera's local x and y to zero.
        if (dist != -cameraTrans.localPosition.z)
        {
            cameraTrans.localPosition = new Vector3(0, 0, -dist);
        }
    }
}
