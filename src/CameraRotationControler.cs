/*
 * Per-level camera keyframes indexed by brick depth: interpolateRotation marks keyframe depths,
 * and eulerRotations and cameraDistance hold their values in parallel arrays. The scene's instance
 * registers itself in CurrentInstance. CameraMove asks it whether a brick starts a segment, which
 * keyframe comes next and how long reaching it takes, and at level start the pose for a given
 * brick. Depths between keyframes are linearly interpolated, and editor helpers build, patch or
 * clear the arrays.
 */
using UnityEngine;

public class CameraRotationControler : MonoBehaviour
{

    public static CameraRotationControler CurrentInstance;

    public bool[] interpolateRotation;

    public Vector3[] eulerRotations;

    public float[] cameraDistance;

    private EditorCamera editorCamera;

    public void InitializeInEditor()
    {
        // Arrays are sized to the bricks in the scene, and the first two depths become keyframes
        // with the default rotation and distance 42.5; existing data is left untouched with an
        // error.
        if (interpolateRotation == null || interpolateRotation.Length == 0)
        {
            interpolateRotation = new bool[FindObjectsOfType<Brick>().Length];
            eulerRotations = new Vector3[interpolateRotation.Length];
            cameraDistance = new float[interpolateRotation.Length];

            for (int i = 0; i < 2; i++)
            {
                interpolateRotation[i] = true;
                eulerRotations[i] = eulerRotationDefault;
                cameraDistance[i] = 42.5f;
            }
        }
        else
        {
            Debug.LogError("[DoGo] Clear level data first (red button)");
        }
    }

    public void Fix()
    {
        // Runs only when distances are missing: keyframe depths get 42.5 and others stay 0, and
        // interpolateRotation must be at least as long as eulerRotations.
        if (cameraDistance == null || cameraDistance.Length == 0)
        {
            cameraDistance = new float[eulerRotations.Length];

            for (int i = 0; i < cameraDistance.Length; i++)
            {
                if(interpolateRotation[i])
                    cameraDistance[i] = 42.5f;
            }

            Debug.LogError("FIXED! cameraDistance.Length = " + cameraDistance.Length);
        }
    }

    Vector3 eulerRotationDefault = new Vector3(39.5f, -48.2f, 0);

    Vector3 GetEulerRotation(int i)
    {
        return eulerRotations[i];
    }

    public EditorCamera EditorCamera
    {
        get
        {
            if (editorCamera == null)
            {
                editorCamera = FindObjectOfType<EditorCamera>();
            }

            return editorCamera;
        }
    }
    
	/// <summary>
	/// Nulling everything lets InitializeInEditor rebuild the arrays, since its guard accepts null.
	/// </summary>
	public void ClearLevelRotationInfo()
	{
		interpolateRotation = null;
		eulerRotations = null;
		interpolateRotation = null;

        cameraDistance = null;
	}
	
	private Vector3 currentPositionOfTargetRotation;
	private float startDistance;

	/// <summary>
	/// Fraction of the approach covered: 1 minus current distance over starting distance, e.g.
	/// start 10 and now 4 away gives 0.6; a zero start distance returns 1.
	/// </summary>
	public float GetRotationFactor(Vector3 pos)
	{
		if (startDistance == 0)
        {
            Debug.LogError("GetRotationFactor: 1f");

			return 1;
        }

	    return 1f - Vector3.Distance(PlayerMovingTowards.Instance.trans.position, currentPositionOfTargetRotation) / startDistance;
    }

    public float GetRotationFactorInEditor(Vector3 pos)
    {
        if (startDistance == 0)
        {
            return 1;
        }

        // Same measure, taken from the editor camera's position.
        return 1f - Vector3.Distance(EditorCamera.transform.position, currentPositionOfTargetRotation) / startDistance;
    }

    /// <summary>
    /// Depth 0 always needs an update and depths past the array never do; otherwise the keyframe
    /// flag decides.
    /// </summary>
    public bool NeedToUpdateRotationData(Brick brick)
    {
        if (brick.arrayDepth == 0)
        {
            return true;
        }
        
        if (interpolateRotation.Length <= brick.arrayDepth)
        {
            return false;
        }

        return interpolateRotation[brick.arrayDepth];
    }

    /// <summary>
    /// Steps to the next keyframe after this brick times the step interval: depth 3 with the next
    /// keyframe at 7 and interval 0.5 gives 2 s. With no later keyframe it returns infinity, which
    /// CameraMove turns into zero speed.
    /// </summary>
    public float GetRotationTime(Brick brick)
    {
        if (brick.arrayDepth < eulerRotations.Length - 1)
        {
            for (int i = brick.arrayDepth + 1; i < eulerRotations.Length; i++)
            {
                if (interpolateRotation[i])
                {
                    return (i - brick.arrayDepth) * GameTimer.Instance.currentStepInterval;
                }
            }
        }

        return float.PositiveInfinity;
    }

    //to specific depth
    public Quaternion GetTargetRotation(Brick brick)
    {
        if (interpolateRotation == null || interpolateRotation.Length == 0 || brick.arrayDepth > interpolateRotation.Length)
        {
            return Quaternion.identity;
        }

        if (brick.arrayDepth < eulerRotations.Length - 1)
        {
            for (int i = brick.arrayDepth + 1; i < eulerRotations.Length; i++)
            {
                if (interpolateRotation[i])
                {
                    return Quaternion.Euler(GetEulerRotation(i));
                }
            }
        }

        return Quaternion.identity;
    }


    //to specific depth
    public float GetTargetDistance(Brick brick)
    {
        if (interpolateRotation == null || interpolateRotation.Length == 0 || brick.arrayDepth > interpolateRotation.Length)
        {
            return 42.5f;
        }

        if (brick.arrayDepth < cameraDistance.Length - 1)
        {
            for (int i = brick.arrayDepth + 1; i < cameraDistance.Length; i++)
            {
                if (interpolateRotation[i])
                {
                    return cameraDistance[i];
                }
            }
        }

        return 42.5f;
    }

    //for specific brick
    public Quaternion GetRotationForSpecificBrick(Brick brick)
    {
        if (interpolateRotation == null || interpolateRotation.Length == 0 || brick.arrayDepth >= interpolateRotation.Length || brick.GetTargetNextBrick() == null)
        { 
            return Quaternion.identity;
        }

        if (interpolateRotation[brick.arrayDepth])
        {
            return Quaternion.Euler(GetEulerRotation(brick.arrayDepth));
        }

        int arrayDepth = brick.arrayDepth;
        int positiveInterpolateDepth = -1;
        int negativeInterpolateDepth = -1;
        Quaternion result = Quaternion.identity;

        if (arrayDepth > 0)
        {
            for (int i = arrayDepth; i >= 0; i--)
            {
                if (interpolateRotation[i])
                {
                    result = Quaternion.Euler(GetEulerRotation(i));

                    positiveInterpolateDepth = i;
                    break;
                }
            }
        }

        if (arrayDepth < eulerRotations.Length - 1)
        {
            for (int i = arrayDepth + 1; i < eulerRotations.Length; i++)
            {
                if (interpolateRotation[i])
                {
                    // The later keyframe is recorded only when an earlier one exists, since
                    // interpolation needs both ends.
                    if (positiveInterpolateDepth != -1)
                    {
                        negativeInterpolateDepth = i;
                    }

                    break;
                }
            }
        }

        if (positiveInterpolateDepth == -1 || negativeInterpolateDepth == -1)
        {
            return result;
        }

        result = Quaternion.Lerp(Quaternion.Euler(GetEulerRotation(positiveInterpolateDepth)),
            Quaternion.Euler(GetEulerRotation(negativeInterpolateDepth)), ((float)arrayDepth - positiveInterpolateDepth) / (negativeInterpolateDepth - positiveInterpolateDepth));

        return result;
    }

    //for specific brick
    public float GetCameraDistanceForSpecificBrick(Brick brick)
    {
        if (interpolateRotation == null || interpolateRotation.Length == 0 || brick == null || brick.arrayDepth >= interpolateRotation.Length || brick.GetTargetNextBrick() == null)
        {
            return 0f;
        }

        if (interpolateRotation[brick.arrayDepth])
        {
            return cameraDistance[brick.arrayDepth];
        }

        int arrayDepth = brick.arrayDepth;
        int positiveInterpolateDepth = -1;
        int negativeInterpolateDepth = -1;
        float result = 0;

        if (arrayDepth > 0)
        {
            for (int i = arrayDepth; i >= 0; i--)
            {
                if (interpolateRotation[i])
                {
                    result = cameraDistance[i];

                    positiveInterpolateDepth = i;
                    break;
                }
            }
        }

        if (arrayDepth < cameraDistance.Length - 1)
        {
            for (int i = arrayDepth + 1; i < cameraDistance.Length; i++)
            {
                if (interpolateRotation[i])
                {
                    if (positiveInterpolateDepth != -1)
                    {
                        negativeInterpolateDepth = i;
                    }

                    break;
                }
            }
        }

        if (positiveInterpolateDepth == -1 || negativeInterpolateDepth == -1)
        {
            return result;
        }

        result = Mathf.Lerp(cameraDistance[positiveInterpolateDepth], cameraDistance[negativeInterpolateDepth], ((float)arrayDepth - positiveInterpolateDepth) / (negativeInterpolateDepth - positiveInterpolateDepth));

        return result;
    }

    void Awake()
    {
        // The latest awakened instance is the one CameraMove uses.
        CurrentInstance = this;
    }

    void OnDestroy()
    {
        // Clearing on destroy makes CameraMove's null checks fall back to default values.
        CurrentInstance = null;
    }
}
