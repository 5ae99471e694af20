/*
 * Represents one tile of a path that a ball travels, handling both its scene setup and its in-game
 * reactions. Setup runs in a fixed order: InitBrickBeforeSetArray on every brick resets links and
 * raycasts for up to four adjacent bricks, SetArrayDepth then flood-fills path depths from a start
 * brick, and InitFirstBrickArrayAfterSetDepth or InitBrickArrayAfterSetDepth use those depths to
 * pick the previous, straight-ahead and turn bricks and to compute the ball's waypoints. During
 * play SetHighlight fades the brick's color, reveals bricks ahead through ShowSpawnAnimRecursive
 * and hides bricks left behind through AnimDisableObject. The InputDown setter and
 * GetInputNextBrick decide whether the ball goes straight, turns or waits, based on waitForInput.
 * Bricks share a static stagger factor for their spawn animations and read colors from the
 * GameColorManager singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

/// <summary>
/// Clicking any child mesh in the Scene view selects this root object, so editor moves and the grid
/// snapping below act on the brick as a whole.
/// </summary>
[SelectionBase]
public class Brick : MonoBehaviour {
	/// <summary>
	/// How the ball treats the brick: barrier and jump make the previous brick wait for input,
	/// teleport routes nextBrick to teleportNextBrick, and stopAndWait always sends the ball to
	/// teleportNextBrick in GetInputNextBrick.
	/// </summary>
	public enum BehaviourType {
		normal,
		barrier,
		jump,
		teleport,
		stopAndWait
	}

	/// <summary>
	/// Shared by the show coroutine (StartSpawnAnimCor) and the hide coroutine (AnimDisableObject);
	/// disableAndFbxAnim has no show case, so showing it ends at once, and nothing skips both
	/// animations and also leaves the object active after hiding.
	/// </summary>
	public enum BrickAnimType {
		defaultRotation,
		moveUp,
		moveDownFromSky,
		disableAndFbxAnim,
		nothing,
		rotateAndScale,
		moveUpAndScale,
		scale,
	}

	/// <summary>
	/// Starting at -1 puts scale at 0 and moveDown at 1; SetHighlight starts the matching extra
	/// coroutine, and none adds nothing beyond the color fade.
	/// </summary>
	public enum BrickHighlightAnimType {
		none = -1,
		scale,
		moveDown
	}

	/// <summary>
	/// Fired through InvokeEvent each time BallOnCenterOfThisBrick runs.
	/// </summary>
	public UnityEvent OnBall;
	/// <summary>
	/// Invoked when StartSpawnAnimCor finishes, including for show types that have no animation
	/// case.
	/// </summary>
	public System.Action OnShowBrickAnimCompleted;

	/// <summary>
	/// Grid spacing for editor snapping in OnDrawGizmosSelected; static, so changing it affects
	/// every brick.
	/// </summary>
	public static float snapStep = 2.5f;

	public bool animColorOnHighlight = true;

	public bool debigHideRenderer = false;

	public bool changeColorsOnThisBrick = false;

	/// <summary>
	/// Palette handed to GameColorManager.ChangeGameColors when the ball reaches this brick and
	/// changeColorsOnThisBrick is set.
	/// </summary>
	[SerializeField]
	private LevelColorInfo levelColorsDescription;

	public BrickAnimType animShowType;
	public BrickAnimType animHideType;
	public GameObject objToDisableIf_disableAndFbxAnim;
	public Vector3 animRotationIf_disableAndFbxAnim;

	public BrickHighlightAnimType animHighlightType;

	public BehaviourType myBehaviourType;

	/// <summary>
	/// In play mode SetBrickBehaviourType destroys whichever of barrier and toJumpOver the
	/// behaviour does not use, so only the matching one may be touched after Awake.
	/// </summary>
	public BrickBarrier barrier;

	public BrickToJumpOver toJumpOver;
	public int waitForSteps = 0;

	public bool changeCameraMoveSettingsOnThisBrick = false;

	public CameraMove.CameraMoveMode newCameraMoveMode;
	public Vector3 newCameraTargetPos;
	public Vector3 newCameraTargetRotEuler;
	public float newCameraMoveSpeed =  8;
    public float newCameraRotationSpeed = 1;
	
	public Renderer obstacleRenderer;

	/// <summary>
	/// Index into typeObject; SetBrickType activates that entry and deactivates the rest.
	/// typeObject[0] carries the MeshRenderer recolored at runtime.
	/// </summary>
	public int brickType;
	public GameObject[] typeObject;
	public GameObject bottomObject;

	/// <summary>
	/// Filled by InitBrickBeforeSetArray with at most one brick per local direction plus a teleport
	/// target; its order decides which candidate wins in the previous-brick and turn searches.
	/// </summary>
	public List<Brick> neighbors;
	public Transform trans;

	/// <summary>
	/// Marks which world axis the brick's up vector lies along, set by InitBrickBeforeSetArray; it
	/// selects the axis of the 1.7 ball offset and feeds the plane-change test in SetArrayDepth.
	/// </summary>
	public bool planeX;
	public bool planeY;
	public bool planeZ;

	/// <summary>
	/// Checked in SetHighlight: gameOverBrick and stopCameraBrick take a screenshot and block
	/// input, hideBall hides the ball, and stopCameraBrick starts the end-level camera.
	/// </summary>
	public bool firstBrick;
	public bool gameOverBrick;
	public bool hideBall;
	public bool stopCameraBrick;

	public Transform typeObjectParent;
	public GameObject myCoin;
	public GameObject jumpPlaceholder;

	private Renderer brickRenderer;
	private MaterialPropertyBlock propertyBlock;

	private static int lastColorIndex = -1;

	private Color _defaultColor;
	/// <summary>
	/// When true, the next read of defaultColor fetches a fresh value from GameColorManager;
	/// RefreshColors sets it again so a palette change is picked up. The enabled and disabled
	/// colors below follow the same pattern.
	/// </summary>
	private bool updateMyDefaultColor = true;
	private Color defaultColor {
		get {
			if (updateMyDefaultColor) {
				updateMyDefaultColor = false;
				_defaultColor = GameColorManager.Instance.DefaultColor();
			}
			return _defaultColor;
		}
	}

	private Color _enabledColor;
	private bool updateMyEnabledColor = true;
	private Color enabledColor {
		get {
			if (updateMyEnabledColor) {
				updateMyEnabledColor = false;
				_enabledColor = GameColorManager.Instance.EnabledColor();
			}
			return _enabledColor;
		}
	}

	private Color _disabledColor;
	private bool updateMyDisabledColor = true;
	private Color disabledColor {
		get {
			if (updateMyDisabledColor) {
				updateMyDisabledColor = false;
				_disabledColor = GameColorManager.Instance.DisabledColor();
			}
			return _disabledColor;
		}
	}
	
	/// <summary>
	/// Chooses scallingCurveOnBeat over scallingCurve in AnimScale.
	/// </summary>
	public bool onBeat = false;

	public bool visited = false;

    /// <summary>
    /// True means the ball stops here until input; set on the brick before a barrier or jump, taken
    /// from the input file for teleport bricks, and false for stopAndWait.
    /// </summary>
    [SerializeField]
	private bool _waitForInput = false;
	public bool waitForInput {
		get {
			return _waitForInput;
		}
		set {
			_waitForInput = value;
		}
	}

	/// <summary>
	/// Reach of the neighbor and lookup raycasts, equal to two half-sizes.
	/// </summary>
	private float rayLength = 5.0f;

	/// <summary>
	/// Assigned in InitBrickBeforeSetArray; before that call it is zero, which hits no layer, so
	/// GetBrick returns null.
	/// </summary>
	private int bricksLayerMask;

	public int neighborsCount = 0;

	/// <summary>
	/// Makes SetHighlight run at most once; nothing in this class clears it.
	/// </summary>
	private bool isHighlighted;

	/// <summary>
	/// AnimScale samples these over factor 0 to 1 and uses the value as the x and z scale.
	/// </summary>
	public AnimationCurve scallingCurve;
	public AnimationCurve scallingYCurve;
	public AnimationCurve scallingCurveOnBeat;

    /// <summary>
    /// startRot0 is the resting pose, startRot1 the tilted pose the show animation starts from, and
    /// startRot1b the pose the hide rotation turns toward.
    /// </summary>
    private Quaternion startRot0 = Quaternion.identity;
    private Quaternion startRot1 = Quaternion.Euler(30f, 30f, 30f);
    private Quaternion startRot1b = Quaternion.Euler(90f, 90f, 90f);
    private Vector3 v3One = Vector3.one;
    private Vector3 v3Zero = Vector3.zero;

    /// <summary>
    /// Set when hiding starts and never cleared here, so ShowSpawnAnimRecursive will not show a
    /// brick again once it has begun hiding.
    /// </summary>
    private bool disabledBrick = false;
    /// <summary>
    /// True from the moment the reveal starts until hiding starts; ForceDisable and
    /// ShowSpawnAnimRecursive use it to avoid repeating either.
    /// </summary>
    public bool brickIsShown = false;

    /// <summary>
    /// Lifts waypoints 1.7 units off the brick face along its plane axis (negative on the z plane).
    /// </summary>
    private Vector3 playerOffsetTmp = Vector3.zero;

	/// <summary>
	/// Path links set during setup: prevBrick is the brick the ball came from, turnBrick the side
	/// exit, _nextBrick the straight exit; teleportPrevBrick points back from a teleport target to
	/// its source.
	/// </summary>
	public Brick prevBrick;
	public Brick turnBrick;
	public Brick _nextBrick;
	public Brick teleportNextBrick;
	public Brick teleportPrevBrick;

	/// <summary>
	/// On teleport bricks reads return teleportNextBrick and writes are ignored, so setup code that
	/// assigns nextBrick cannot replace the teleport target.
	/// </summary>
	public Brick nextBrick { 
		get {
			if (myBehaviourType == BehaviourType.teleport) {
				return teleportNextBrick;
			}
			return _nextBrick;
		}
		set {
			if (myBehaviourType != BehaviourType.teleport) {
				_nextBrick = value;
			}
		}
	}

	/// <summary>
	/// Half the brick's edge; waypoints sit this far from the center and game-over points twice as
	/// far.
	/// </summary>
	private const float brickHalfSize = 2.5f;

	/// <summary>
	/// Ball waypoints: pos0 entry edge, pos1 straight exit edge, pos1turn exit edge toward the
	/// turn, posCenter the raised center, posGameOver and posTurnGameOver one full brick past the
	/// center in each exit direction. All include the plane offset.
	/// </summary>
	public Vector3 pos0;
	public Vector3 pos1;
	public Vector3 pos1turn;
	public Vector3 posCenter;
	public Vector3 posGameOver;
	public Vector3 posTurnGameOver;
	/// <summary>
	/// -1 means not yet reached by SetArrayDepth; InitBrickBeforeSetArray resets it.
	/// </summary>
	public int arrayDepth = -1;
	private bool inputDown = false;

    void Awake() {
    	InitOnAwake();
		if(debigHideRenderer) {
			typeObject[0].GetComponent<MeshRenderer>().enabled = false;
		}
    }

    /// <summary>
    /// Example: with three type objects and newBrickType 1 only the second is active; a value
    /// outside the array leaves all of them inactive.
    /// </summary>
    public void SetBrickType(int newBrickType) {
    	brickType = newBrickType;
    	for (int i = 0; i < typeObject.Length; i++) {
    		typeObject[i].SetActive(i == brickType);
    	}
    }

    /// <summary>
    /// A number outside the enum matches no case, so only the placeholder hiding and, in play mode,
    /// the destroy calls for placeholder and coin take effect.
    /// </summary>
    public void SetBrickBehaviourType(int newBrickBehaviourType) {
    	SetBrickBehaviourType((BehaviourType)newBrickBehaviourType);
    }

    /// <summary>
    /// In play mode with a show animation the mesh parent starts hidden until
    /// ShowSpawnAnimRecursive reveals it; in the editor it stays visible. Leaving teleport or
    /// stopAndWait clears the target's teleportPrevBrick, because InitBrickArrayAfterSetDepth would
    /// otherwise keep treating this brick as the target's source.
    /// </summary>
    public void SetBrickBehaviourType(BehaviourType newBrickBehaviourType) {
		BehaviourType prev = myBehaviourType;
    	myBehaviourType = newBrickBehaviourType;
    	jumpPlaceholder.SetActive(false);
    	switch (myBehaviourType) {
			case BehaviourType.normal:
				if (Application.isPlaying && animShowType != BrickAnimType.nothing) {
					typeObjectParent.gameObject.SetActive(false);
				} else {
					typeObjectParent.gameObject.SetActive(true);
				}
				
				barrier.SetInactive();
				toJumpOver.SetInactive();

				if ((prev == BehaviourType.teleport || prev == BehaviourType.stopAndWait) && teleportNextBrick != null) {
					teleportNextBrick.teleportPrevBrick = null;
				}
				break;
			case BehaviourType.barrier:
				if (Application.isPlaying && animShowType != BrickAnimType.nothing) {
					typeObjectParent.gameObject.SetActive(false);
				} else {
					typeObjectParent.gameObject.SetActive(true);
				}
				
				barrier.SetActive(pos1, trans.position);
				barrier.Init();
				toJumpOver.SetInactive();

				if ((prev == BehaviourType.teleport || prev == BehaviourType.stopAndWait) && teleportNextBrick != null) {
					teleportNextBrick.teleportPrevBrick = null;
				}
				break;
			case BehaviourType.jump:
				typeObjectParent.gameObject.SetActive(false);
				barrier.SetInactive();
				toJumpOver.Init();

				if (prev == BehaviourType.teleport && teleportNextBrick != null) {
					teleportNextBrick.teleportPrevBrick = null;
				}
				// Jump bricks keep the mesh parent hidden, so in edit mode a placeholder with the
				// jump material marks them.
				if (Application.isEditor && !Application.isPlaying) {
					jumpPlaceholder.GetComponent<MeshRenderer>().material = Resources.Load("Materials/BrickJump") as Material;
					jumpPlaceholder.SetActive(true);
				}
				break;
			case BehaviourType.teleport:
				if (Application.isPlaying && animShowType != BrickAnimType.nothing) {
					typeObjectParent.gameObject.SetActive(false);
				} else {
					typeObjectParent.gameObject.SetActive(true);
				}

				barrier.SetInactive();
				toJumpOver.SetInactive();
				break;
			case BehaviourType.stopAndWait:
				if (Application.isPlaying && animShowType != BrickAnimType.nothing) {
					typeObjectParent.gameObject.SetActive(false);
				} else {
					typeObjectParent.gameObject.SetActive(true);
				}

				barrier.SetInactive();
				toJumpOver.SetInactive();

				if ((prev == BehaviourType.teleport || prev == BehaviourType.stopAndWait) && teleportNextBrick != null) {
					teleportNextBrick.teleportPrevBrick = null;
				}
				break;
		}
    	// Destroy takes effect at the end of the frame; after it the coin and placeholder are gone
    	// in play mode for every type, and only the helper matching the behaviour survives.
    	if (Application.isPlaying) {
			Destroy(jumpPlaceholder);
    		switch (myBehaviourType) {
				case BehaviourType.normal:
					Destroy(barrier.gameObject);
					Destroy(toJumpOver.gameObject);
					break;
				case BehaviourType.barrier:
					Destroy(toJumpOver.gameObject);
					break;
				case BehaviourType.jump:
					Destroy(barrier.gameObject);
					break;
				case BehaviourType.teleport:
					Destroy(barrier.gameObject);
					Destroy(toJumpOver.gameObject);
					break;
				case BehaviourType.stopAndWait:
					Destroy(barrier.gameObject);
					Destroy(toJumpOver.gameObject);
					break;
			}
			Destroy(myCoin);
    	}
    }

    public void SetCoinEnabled(bool state) {
    	myCoin.SetActive(state);
    }

    /// <summary>
    /// Subscribed in InitOnAwake; resets the brick and bottom mesh to the current default color
    /// with sorting order -1, the stage before the highlight fade.
    /// </summary>
    void HandleColorsChanged() {
        if (brickRenderer == null) {
            UnityEngine.Debug.Log("NULL");
            return;
        }
        brickRenderer.sortingOrder = -1;
        // Reading the block first keeps any other properties already on the renderer while only
        // _Color changes.
        brickRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_Color", GameColorManager.Instance.DefaultColor());

        if (bottomObject != null) {
            bottomObject.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
        }
		
        brickRenderer.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// Unsubscribing stops the color manager from calling into a destroyed brick.
    /// </summary>
    private void OnDestroy() {
        if (GameColorManager.Instance != null) {
            GameColorManager.Instance.OnColorChanged -= HandleColorsChanged;
        }
    }

    /// <summary>
    /// Editor-only snapping: each coordinate moves to the nearer of the two grid values around it.
    /// Example with snapStep 2.5: x = 3.0 first falls below value 5.0 at i = 2, and since |3.0 -
    /// 2.5| = 0.5 is less than |3.0 - 5.0| = 2.0, x becomes 2.5. A coordinate already on the grid
    /// stays, ties go to the upper value, and one at or above 2497.5 is left as is because no loop
    /// value exceeds it.
    /// </summary>
    protected void OnDrawGizmosSelected() {
    	Vector3 gizmosPosTmp = this.transform.position;
    	bool snapX = true;
    	bool snapY = true;
    	bool snapZ = true;
    	for (int i = -1000; i < 1000; i++) {
    		float value = i * Brick.snapStep;
    		if (snapX && value > gizmosPosTmp.x) {
    			if (Mathf.Abs(gizmosPosTmp.x - (i - 1) * Brick.snapStep) < 
    					Mathf.Abs(gizmosPosTmp.x - value)) {
    				gizmosPosTmp.x = (i - 1) * Brick.snapStep;
    			} else {
    				gizmosPosTmp.x = value;
    			}
    			snapX = false;
    		}
    		if (snapY && value > gizmosPosTmp.y) {
    			if (Mathf.Abs(gizmosPosTmp.y - (i - 1) * Brick.snapStep) < 
    					Mathf.Abs(gizmosPosTmp.y - value)) {
    				gizmosPosTmp.y = (i - 1) * Brick.snapStep;
    			} else {
    				gizmosPosTmp.y = value;
    			}
    			snapY = false;
    		}
    		if (snapZ && value > gizmosPosTmp.z) {
    			if (Mathf.Abs(gizmosPosTmp.z - (i - 1) * Brick.snapStep) < 
    					Mathf.Abs(gizmosPosTmp.z - value)) {
    				gizmosPosTmp.z = (i - 1) * Brick.snapStep;
    			} else {
    				gizmosPosTmp.z = value;
    			}
    			snapZ = false;
    		}
    	}
    	if (this.transform.position != gizmosPosTmp) {
    		this.transform.position = gizmosPosTmp;
    	}

    	// Snapping can move a brick between whole and fractional height, which UpdateRotation
    	// turns into a floor or wall orientation.
    	UpdateRotation();

    	// A teleport or stopAndWait brick without a target gets the error material on every type
    	// object, while a linked one draws a yellow line to its target.
    	if (myBehaviourType == BehaviourType.teleport || myBehaviourType == BehaviourType.stopAndWait) {
    		if (teleportNextBrick != null) {
    			Debug.DrawLine(this.transform.position, teleportNextBrick.transform.position, Color.yellow);
    		} else {
    			Material m = Resources.Load("Materials/BrickTeleportError") as Material;
				for (int i = 0; i < typeObject.Length; i++) {
					typeObject[i].GetComponent<MeshRenderer>().material = m;
				}
    		}
    	}
    }

    /// <summary>
    /// Turns around x for wall bricks and around y for floor bricks, as decided by
    /// IsOnVerticalPlane.
    /// </summary>
    public void Rotate(float rotY) {
		if (IsOnVerticalPlane()) {
			this.transform.rotation = Quaternion.Euler(this.transform.rotation.eulerAngles + new Vector3(rotY, 0, 0));
		} else {
			this.transform.rotation = Quaternion.Euler(this.transform.rotation.eulerAngles + new Vector3(0, rotY, 0));
		}
    }

    public void Move(Vector3 moveVector) {
		this.transform.position += moveVector;
		UpdateRotation();
    }
    
	/// <summary>
	/// Orientation follows position: a whole-number y means a floor brick with no z roll; a
	/// fractional y means a wall brick rolled 90 degrees on z, facing y 270 when x is whole and 180
	/// otherwise. Example: y = 7.5, x = 10 gives (x, 270, 90); y = 5 keeps x and y and sets z to 0.
	/// </summary>
	private void UpdateRotation() {
    	Vector3 eulerTmp = this.transform.rotation.eulerAngles;
    	
    	float y = this.transform.position.y;
    	if (y == Mathf.Round(y)) {
    		eulerTmp.z = 0;
    	} else {
    		eulerTmp.z = 90;

    		float x = this.transform.position.x;
    		if (x == Mathf.Round(x)) {
    			eulerTmp.y = 270;
    		} else {
    			eulerTmp.y = 180;
    		}
    	}

    	this.transform.rotation = Quaternion.Euler(eulerTmp);
	}


    /// <summary>
    /// Same fractional-height test that UpdateRotation uses for wall bricks.
    /// </summary>
    private bool IsOnVerticalPlane() {
    	float y = this.transform.position.y;
    	return !(y == Mathf.Round(y));
    }
    
	/// <summary>
	/// Does nothing outside play mode. SetBrickBehaviourType runs first, destroying unneeded
	/// helpers; renderer and color setup happen only when a SceneLookManager exists, and then
	/// GameColorManager.Instance is expected to exist too.
	/// </summary>
	void InitOnAwake() {
		if (!Application.isPlaying) {
			return;
		}

		SetBrickBehaviourType(myBehaviourType);
        if (SceneLookManager.Instance) {
            brickRenderer = typeObject[0].GetComponent<MeshRenderer>();
            // All bricks share one material; per-brick colors go through the property block
            // instead of separate material copies.
            brickRenderer.sharedMaterial = SceneLookManager.Instance.defaultBrickMaterialInstance;
            propertyBlock = new MaterialPropertyBlock();

            GameColorManager.Instance.OnColorChanged += HandleColorsChanged;
        }
    }

	/// <summary>
	/// Must run on every brick before SetArrayDepth: it resets depth and links, finds neighbors
	/// with physics rays on the level-init layer, decides the plane and computes posCenter, which
	/// SetArrayDepth compares.
	/// </summary>
	public void InitBrickBeforeSetArray() {
		this.waitForInput = false;
		this.brickIsShown = false;
		this.visited = false;
		this.arrayDepth = -1;
		this.nextBrick = null;
		this.prevBrick = null;
		this.turnBrick = null;
		this.neighbors = new List<Brick>(); 

		bricksLayerMask = 1 << LayerMask.NameToLayer("BricksForLevelInit");

		Material defaultMat = Resources.Load("Materials/Brick") as Material;
		typeObject[0].GetComponent<MeshRenderer>().material = defaultMat;
		this.obstacleRenderer.material = defaultMat;
		Material disabledMat = null;
		
		disabledMat = new Material(defaultMat);

		// |dot| > 0.99 accepts an up vector within about 8 degrees of an axis in either direction;
		// if no axis matches, the plane flags keep their earlier values.
		if (Mathf.Abs(Vector3.Dot(trans.up, Vector3.up)) > 0.99f) {
			planeX = false;
			planeY = true;
			planeZ = false;
		} else if (Mathf.Abs(Vector3.Dot(trans.up, Vector3.right)) > 0.99f) {
			planeX = true;
			planeY = false;
			planeZ = false;
		} else if (Mathf.Abs(Vector3.Dot(trans.up, Vector3.forward)) > 0.99f) {
			planeX = false;
			planeY = false;
			planeZ = true;
		} 

		if (planeX) {
			playerOffsetTmp = new Vector3(1.7f, 0, 0);
		} else if (planeY) {
			playerOffsetTmp = new Vector3(0, 1.7f, 0);
		} else if (planeZ) {
			playerOffsetTmp = new Vector3(0, 0, -1.7f);
		}

			Ray ray;
			RaycastHit[] rayResult;

			// The direction expression reduces to trans.forward, so the four rays go along local
			// forward, back, right and left.
			ray = new Ray(trans.position, trans.position + (trans.forward - trans.position));
			rayResult = Physics.RaycastAll(ray, rayLength, bricksLayerMask);
			// RaycastAll returns hits unsorted, and the loop keeps only the first Brick in the
			// array, so each direction adds at most one neighbor.
			foreach (RaycastHit hit in rayResult) {
				Brick b = hit.collider.GetComponent<Brick>();
				if (b != null) {
					neighbors.Add(b);
					break;
				}
			}
	
			ray = new Ray(trans.position, trans.position + (-trans.forward - trans.position));
			rayResult = Physics.RaycastAll(ray, rayLength, bricksLayerMask);
			foreach (RaycastHit hit in rayResult) {
				Brick b = hit.collider.GetComponent<Brick>();
				if (b != null) {
					neighbors.Add(b);
					break;
				}
			}

			ray = new Ray(trans.position, trans.position + (trans.right - trans.position));
			rayResult = Physics.RaycastAll(ray, rayLength, bricksLayerMask);
			foreach (RaycastHit hit in rayResult) {
				Brick b = hit.collider.GetComponent<Brick>();
				if (b != null) {
					neighbors.Add(b);
					break;
				}
			}

			ray = new Ray(trans.position, trans.position + (-trans.right - trans.position));
			rayResult = Physics.RaycastAll(ray, rayLength, bricksLayerMask);
			foreach (RaycastHit hit in rayResult) {
				Brick b = hit.collider.GetComponent<Brick>();
				if (b != null) {
					neighbors.Add(b);
					break;
				}
			}

			// The teleport target is joined as an extra neighbor so the depth walk and
			// previous-brick search can cross the gap.
			if (myBehaviourType == BehaviourType.teleport || myBehaviourType == BehaviourType.stopAndWait) {
				if (!neighbors.Contains(teleportNextBrick)) {
					neighbors.Add(teleportNextBrick);
				}
			}

			neighborsCount = neighbors.Count;

			// The point the ball passes over the brick's middle.
			posCenter = trans.position + playerOffsetTmp;
	}

	/// <summary>
	/// Counts steps along playerForward until a brick has a neighbor in rayDirection. Returns 0
	/// when this brick already has one, n when the brick n steps ahead has one (for example 2 when
	/// the side brick sits beside the second brick ahead), int.MaxValue when the forward chain ends
	/// first, and 10 when no side brick appears within ten steps. The bool only picks the debug
	/// line color.
	/// </summary>
	public int DistanceToNearestTurn(Vector3 rayDirection, Vector3 playerForward, bool rightDebug) {
		Color colorDebug = Color.green;
		if (rightDebug) {
			colorDebug = Color.red;
		}
		int result = 0;
		Brick sideBrick = null;
		Brick aheadBrick = null;

			sideBrick = GetBrick(rayDirection, colorDebug);

			if (sideBrick != null) {
				sideBrick.name = sideBrick.name + string.Empty + UnityEngine.Random.Range(10, 100);
                UnityEngine.Debug.Log("START return count: " + result + ", rayDirection = " + rayDirection + ", bTurn.name = " + sideBrick.name);
				return result;
			}

			aheadBrick = GetBrick(playerForward, Color.yellow);
			if (aheadBrick == null) {
				return int.MaxValue;
			}

			for (int i = 0; i < 10; i++) {
				result++;
				sideBrick = aheadBrick.GetBrick(rayDirection, colorDebug);
				if (sideBrick != null) {
					UnityEngine.Debug.Log("return count: " + result + ", i = " + i + ", rayDirection = " + rayDirection);
					return result;
				}
				aheadBrick = aheadBrick.GetBrick(playerForward, Color.yellow);
				if (aheadBrick == null) {
					return int.MaxValue;
				}
			}
			UnityEngine.Debug.Log("END return count: " + result + ", rayDirection = " + rayDirection);
			return result;
	}

	/// <summary>
	/// Keeps the Brick component of the last hit in the array, which is null if that collider has
	/// no Brick even when an earlier one did. The debug line reduces to raycastDir times rayLength
	/// and stays for two seconds.
	/// </summary>
	private Brick GetBrick(Vector3 raycastDir, Color colorDebug) {
		Brick result = null;
        Debug.DrawLine(trans.position, trans.position + (trans.position + raycastDir - trans.position) * rayLength, colorDebug, 2);
        RaycastHit[] rayResult = Physics.RaycastAll(trans.position, raycastDir, rayLength, bricksLayerMask);
        foreach (RaycastHit hit in rayResult) {
            result = hit.collider.GetComponent<Brick>();
        }
		return result;
	}
	
	/// <summary>
	/// Runs once per brick. It tells the timing manager the next target, restarts the color fade
	/// and any highlight motion, reveals bricks ahead and reports progress.
	/// </summary>
	public void SetHighlight() {
		if (isHighlighted) {
			return;
		}
		isHighlighted = true;

		if (gameOverBrick || stopCameraBrick) {
			ScreenshotController.Instance.TakeScreenshot(0);
			PlayerMovingTowards.Instance.blockPlayerInput = true;
		}

		if (hideBall) {
			PlayerMovingTowards.Instance.SetRenderer(false);
		}

		if (GetTargetNextBrick() != null) {
			PerfectTimeManager.Instance.SetBrick(GetTargetNextBrick());
		}

		if (stopCameraBrick) {
			CameraMove.Instance.ShowEndLevelAnimation(posCenter, true);
		}

		// The string overloads pair up: StopCoroutine by name only stops coroutines that were
		// started by name.
		StopCoroutine("AnimHighlight");
		StartCoroutine("AnimHighlight");
		switch (animHighlightType) {
			case BrickHighlightAnimType.none:
				break;
			case BrickHighlightAnimType.scale:
				StopCoroutine("AnimScale");
				StartCoroutine("AnimScale");
				break;
			case BrickHighlightAnimType.moveDown:
				StopCoroutine("AnimMoveDown");
				StartCoroutine("AnimMoveDown");
				break;
		}

		// showBricksAheadCounter is a graph distance: a value of 4 reveals bricks up to three
		// neighbor steps away.
		AnimBricksAhead(LevelManager.Instance.currentLevelInfo.showBricksAheadCounter);

		if (GameplayProgressController.Instance != null) {
			GameplayProgressController.Instance.CheckBrickProgressAtPlayerOn(this);
			GameplayProgressController.Instance.UpdateCurrentPlayerProgress();
		}
	}
	
	/// <summary>
	/// Clears the cached colors so the next fade reads the palette after a change.
	/// </summary>
	private void RefreshColors() {
		updateMyDisabledColor = true;
		updateMyEnabledColor = true;
		updateMyDefaultColor = true;
	}

	public void InvokeEvent() {
		if(OnBall != null) {
			OnBall.Invoke();
		}
	}

	/// <summary>
	/// Refreshing this and the previous brick before ChangeGameColors makes their fades, which read
	/// colors on later frames, use the new palette.
	/// </summary>
	public void BallOnCenterOfThisBrick(bool afterInput = false) {
		InvokeEvent();
		if (changeColorsOnThisBrick) {
			RefreshColors();
			if (prevBrick != null) {
				prevBrick.RefreshColors();
			}
			GameColorManager.Instance.ChangeGameColors(levelColorsDescription);
		}

		CameraMove.Instance.SetCameraTargetRotation(this);

		GameTimer.Instance.CorrectTime(this, afterInput);
	}

	/// <summary>
	/// Two fades: default to enabled at speed 3 (about a third of a second) and enabled to disabled
	/// at speed 2 (about half a second); Color.Lerp clamps, so the last frame's overshoot past 1
	/// holds the end color. The sorting order steps -2, -3, -4 with each stage.
	/// </summary>
	private IEnumerator AnimHighlight() {
		float factor = 0.0f;
		float speed = 3.0f;

		do {
			factor += Time.deltaTime * speed;
			if (animColorOnHighlight) {
				brickRenderer.sortingOrder = -2;
				brickRenderer.GetPropertyBlock(propertyBlock);
				propertyBlock.SetColor("_Color", Color.Lerp(defaultColor, enabledColor, factor));

				brickRenderer.SetPropertyBlock(propertyBlock);

				if (bottomObject != null) {
					bottomObject.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
				}
			}
			yield return 0;
		} while (factor < 1.0f);

		speed = 2.0f;
		factor = 0.0f;
		
		do {
			factor += Time.deltaTime * speed;
			if (animColorOnHighlight) {
				brickRenderer.sortingOrder = -3;
				brickRenderer.GetPropertyBlock(propertyBlock);
				propertyBlock.SetColor("_Color", Color.Lerp(enabledColor, disabledColor, factor));

				brickRenderer.SetPropertyBlock(propertyBlock);

				if (bottomObject != null) {
					bottomObject.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
				}
			}
			yield return 0;
		} while(factor < 1.0f);

		if (animColorOnHighlight) {
			brickRenderer.sortingOrder = -4;

			brickRenderer.GetPropertyBlock(propertyBlock);
			// The final color comes straight from the manager rather than the cached value, so it
			// matches the palette current at the end.
			propertyBlock.SetColor("_Color", GameColorManager.Instance.DisabledColor());
			brickRenderer.SetPropertyBlock(propertyBlock);

			if (bottomObject != null) {
				bottomObject.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
			}
		}
		
        typeObjectParent.localRotation = startRot0;

		// After a lost game bricks stay as they are; otherwise the trail behind is hidden and this
		// brick hides too unless it is the game-over brick.
		if (GameManager.Instance.gameOver && !GameManager.Instance.levelWin) {
		} else {
    		if (prevBrick != null && prevBrick.brickIsShown && prevBrick.gameObject.activeSelf) {
    			prevBrick.ForceDisable();
    		}
    		if (!gameOverBrick) {
    			StartCoroutine(AnimDisableObject(0f));
    		}
		}
	}

	/// <summary>
	/// Recurses back along prevBrick while those bricks are shown and active, so the oldest brick
	/// in the run starts hiding first; the chain stops at the first brick already hidden.
	/// </summary>
	public void ForceDisable() {
		if (prevBrick != null && prevBrick.brickIsShown && prevBrick.gameObject.activeSelf) {
				prevBrick.ForceDisable();
		}
		if (brickIsShown) {
			StartCoroutine(AnimDisableObject(0f));
		}
	}

	/// <summary>
	/// Speed 0.4 makes one pass last about 2.5 seconds; y stays at 1.02 and the scale returns to
	/// one at the end.
	/// </summary>
	private IEnumerator AnimScale() {
		float speed = 0.4f;
		float factor = 0;
		float val = 0;
		do {
			factor += Time.deltaTime * speed;
			if (onBeat) {
				val = scallingCurveOnBeat.Evaluate(factor);
			} else {
				val = scallingCurve.Evaluate(factor);
			}
			
			trans.localScale = new Vector3(val, 1.02f, val);
			yield return 0;
		} while (factor < 1f);
		trans.localScale = Vector3.one;
	}

	/// <summary>
	/// Sinks 0.55 units over about 1/8 second after a 0.1 second pause, waits 0.1 second, then
	/// rises back over about 1/4 second starting from wherever factor overshot; Vector3.Lerp
	/// clamps, and the last line restores the captured position exactly.
	/// </summary>
	private IEnumerator AnimMoveDown() {
		float factor = 0;
		Vector3 defaultPos = trans.position;
		Vector3 deltaPos = defaultPos;
		deltaPos.y -= 0.55f;
		float speed = 8f;

		yield return new WaitForSeconds(0.1f);

		do {
			factor += Time.deltaTime * speed;

			trans.position = Vector3.Lerp(defaultPos, deltaPos, factor);

			yield return 0;
		} while (factor < 1f);

		yield return new WaitForSeconds(0.1f);
	
		speed = 4f;
		do {
			factor -= Time.deltaTime * speed;
			trans.position = Vector3.Lerp(defaultPos, deltaPos, factor);

			yield return 0;
		} while (factor > 0f);

		trans.position = defaultPos;
	}

    /// <summary>
    /// Flags are set before the delay so a reveal cannot restart while hiding is under way. Most
    /// types accelerate by adding 20 per second to speed each frame; rotation ends at factor 1,
    /// while the scale types run to 2 and use factor * 0.5 so the shrink completes at the loop's
    /// end.
    /// </summary>
    private IEnumerator AnimDisableObject(float delay = 0f) {
    	brickIsShown = false;
    	disabledBrick = true;

    	if (delay > 0f) {
    		yield return new WaitForSeconds(delay);
    	}

    	float speed = 2f;
    	float factor = 0;
		switch (animHideType) {
			case BrickAnimType.defaultRotation:
		        do {
		            factor += Time.deltaTime * speed;
		            speed += Time.deltaTime * 20f;
		                typeObjectParent.localRotation = Quaternion.Lerp(startRot0, startRot1b, factor);
		            yield return 0;
		        } while (factor < 1f);
		        typeObjectParent.localRotation = startRot0;
				break;
			case BrickAnimType.rotateAndScale:
		        do {
		            factor += Time.deltaTime * speed;
		            speed += Time.deltaTime * 20f;
		            if (factor < 1f) {
		                typeObjectParent.localRotation = Quaternion.Lerp(startRot0, startRot1b, factor);
		            }
		            typeObjectParent.localScale = Vector3.Lerp(v3One, v3Zero, factor * 0.5f);
		            yield return 0;
		        } while (factor < 2f);
		        typeObjectParent.localRotation = startRot0;
		        typeObjectParent.localScale = v3Zero;
				break;
			case BrickAnimType.moveUp:
					// moveUp does not accelerate: at speed 0.1 the loop runs about 20 seconds,
					// easing toward 10 units below from the current position during the first half
					// and holding afterwards.
					Vector3 startDeltaPos0 = new Vector3(0f, -10f, 0f);
					speed = 0.1f;
					Vector3 startTargetPos0 = typeObjectParent.localPosition;
					Vector3 startTargetPos1 = startTargetPos0 + startDeltaPos0;
					do {
						factor += Time.deltaTime * speed;
						if (factor < 1f) {
							typeObjectParent.localPosition = Vector3.Lerp(typeObjectParent.localPosition, startTargetPos1, factor);
						}
						yield return 0;
					} while (factor < 2f);
					typeObjectParent.localPosition = startTargetPos1;
				
				break;
			case BrickAnimType.moveDownFromSky:
				// Same timing as moveUp, moving 40 units up instead.
				startDeltaPos0 = new Vector3(0f, 40f, 0f);
				speed = 0.1f;
				startTargetPos0 = typeObjectParent.localPosition;
				startTargetPos1 = startTargetPos0 + startDeltaPos0;
				do {
					factor += Time.deltaTime * speed;
					if (factor < 1f) {
						typeObjectParent.localPosition = Vector3.Lerp(typeObjectParent.localPosition, startTargetPos1, factor);
					}
					yield return 0;
				} while (factor < 2f);
				typeObjectParent.localPosition = startTargetPos1;
				break;
			case BrickAnimType.disableAndFbxAnim:
				// The object is deactivated before the animation manager is told; each branch
				// below makes the same call.
				gameObject.SetActive(false);

				if (HideBrickFbxAnimManager.Instance) {
					if (nextBrick != null) {
						HideBrickFbxAnimManager.Instance.ShowFbxAnim(this);
					} else if (turnBrick != null) {
						HideBrickFbxAnimManager.Instance.ShowFbxAnim(this);
					} else { //finish
						HideBrickFbxAnimManager.Instance.ShowFbxAnim(this);
					}
				}

				break;
			case BrickAnimType.moveUpAndScale:
				startDeltaPos0 = new Vector3(0f, -10f, 0f);
				speed = 0.1f;
				startTargetPos0 = typeObjectParent.localPosition;
				startTargetPos1 = startTargetPos0 + startDeltaPos0;
		        do {
		            factor += Time.deltaTime * speed;
		            speed += Time.deltaTime * 20f;
		            if (factor < 1f) {
						typeObjectParent.localPosition = Vector3.Lerp(typeObjectParent.localPosition, startTargetPos1, factor);
		            }
		            typeObjectParent.localScale = Vector3.Lerp(v3One, v3Zero, factor * 0.5f);
		            yield return 0;
		        } while (factor < 2f);

		        typeObjectParent.localRotation = startRot0;
		        typeObjectParent.localScale = v3Zero;
		        typeObjectParent.localPosition = startTargetPos1;
		        break;
			case BrickAnimType.scale:
		        do {
		            factor += Time.deltaTime * speed;
		            speed += Time.deltaTime * 20f;
		            typeObjectParent.localScale = Vector3.Lerp(v3One, v3Zero, factor * 0.5f);
		            yield return 0;
		        } while (factor < 2f);
		        typeObjectParent.localScale = v3Zero;
		        break;
			case BrickAnimType.nothing:
				break;
		}

		// Hiding ends inactive for every type except nothing, which stays visible.
		if (animHideType != BrickAnimType.nothing) {
			gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// Shared by all bricks: each non-first reveal starts its animation 0.1 further from the end,
    /// so bricks revealed later in a run take longer to settle.
    /// </summary>
    private static float startFactor = 0.9f;

    /// <summary>
    /// depth counts the brick itself, so depth 1 reveals only this brick and depth 4 reaches three
    /// steps out. Bricks reached again skip the reveal but still recurse into their neighbors.
    /// firstBrick is passed to every neighbor, so an initial reveal shows all reached bricks at
    /// once with no animation and resets startFactor to 0.9.
    /// </summary>
    public void ShowSpawnAnimRecursive(int depth, bool firstBrick = false) {
    	int depthTmp = depth - 1;
    	if (!brickIsShown && gameObject.activeSelf && !disabledBrick) {
			if (myBehaviourType == BehaviourType.jump) {
			} else {
				typeObjectParent.gameObject.SetActive(true);
			}
			if (firstBrick) {
				startFactor = 0.9f;
			} else {
	    		// Goes down by 0.1 per reveal until it is no longer positive, then is reset to 0
	    		// on the next call.
	    		if (startFactor > 0) {
	    			startFactor -= 0.1f;
	    		} else {
	    			startFactor = 0;
	    		}
				StartCoroutine(StartSpawnAnimCor(startFactor));
			}
			brickIsShown = true;

			if (GameplayProgressController.Instance != null) {
				GameplayProgressController.Instance.CheckBrickProgressAtSpawn(this);
    		}
    	}
    	if (depthTmp > 0) {
    		for (int i = 0; i < neighbors.Count; i++) {
    			neighbors[i].ShowSpawnAnimRecursive(depthTmp, firstBrick);
    		}
    	}
    }

    /// <summary>
    /// factor starts at startFactor, so a higher value shortens the animation. Example for
    /// defaultRotation with speed 6 and startFactor 0.8: the rotation finishes after about 0.03
    /// seconds and the coroutine ends after 0.2 seconds.
    /// </summary>
    private IEnumerator StartSpawnAnimCor(float startFactor = 0f) {
    	float speed = 6f;
    	float factor = startFactor;
		switch (animShowType) {
			case BrickAnimType.defaultRotation:
		        typeObjectParent.localRotation = startRot1;

		        do {
		            factor += Time.deltaTime * speed;
		            if (factor < 1f) {
		                typeObjectParent.localRotation = Quaternion.Lerp(startRot1, startRot0, factor);
		            }
		            yield return 0;
		        } while (factor < 2f);
		        typeObjectParent.localRotation = startRot0;
				break;
			case BrickAnimType.rotateAndScale:
		        typeObjectParent.localRotation = startRot1;
		        typeObjectParent.localScale = v3Zero;

		        do {
		            factor += Time.deltaTime * speed;
		            if (factor < 1f) {
		                typeObjectParent.localRotation = Quaternion.Lerp(startRot1, startRot0, factor);
		            }
		            typeObjectParent.localScale = Vector3.Lerp(v3Zero, v3One, factor * 0.5f);
		            yield return 0;
		        } while (factor < 2f);
		        typeObjectParent.localRotation = startRot0;
		        typeObjectParent.localScale = v3One;
				break;
			case BrickAnimType.moveUp:
				Vector3 startDeltaPos0 = new Vector3(0f, -10f, 0f);
				speed = 1f;
				Vector3 startTargetPos1 = typeObjectParent.localPosition;
				Vector3 startTargetPos0 = startTargetPos1 + startDeltaPos0;

				do {
					factor += Time.deltaTime * speed;
					typeObjectParent.localPosition = Vector3.Lerp(startTargetPos0, startTargetPos1, factor);
					yield return 0;
				} while (factor < 1.0f);
				typeObjectParent.localPosition = startTargetPos1;

				break;
			case BrickAnimType.moveDownFromSky:
				startDeltaPos0 = new Vector3(0f, 40f, 0f);
				speed = 1f;
				startTargetPos1 = typeObjectParent.localPosition;
				startTargetPos0 = startTargetPos1 + startDeltaPos0;
				Vector3 scale0 = Vector3.zero;
				Vector3 scale1 = typeObjectParent.localScale;
				// The brick grows to full scale during the first 0.2 of factor; when startFactor
				// is already 0.2 or more, the scale is set to full on the first frame.
				bool fixScale = true;
				do {
					factor += Time.deltaTime * speed;
					if (factor < 0.2f) {
						typeObjectParent.localScale = Vector3.Lerp(scale0, scale1, factor * 5f);
					} else {
						if (fixScale) {
							fixScale = false;
							typeObjectParent.localScale = scale1;
						}
					}
					typeObjectParent.localPosition = Vector3.Lerp(startTargetPos0, startTargetPos1, factor);
					yield return 0;
				} while (factor < 1.0f);
				typeObjectParent.localPosition = startTargetPos1;
				break;
			case BrickAnimType.moveUpAndScale:
				startDeltaPos0 = new Vector3(0f, -10f, 0f);
				speed = 1f;
				startTargetPos1 = typeObjectParent.localPosition;
				startTargetPos0 = startTargetPos1 + startDeltaPos0;
		        typeObjectParent.localScale = v3Zero;

		        do {
		            factor += Time.deltaTime * speed;
						typeObjectParent.localPosition = Vector3.Lerp(startTargetPos0, startTargetPos1, factor);
		            // Scale reaches one at factor 1; the loop keeps running to 2 only as a hold,
		            // since Lerp clamps.
		            typeObjectParent.localScale = Vector3.Lerp(v3Zero, v3One, factor);
		            yield return 0;
		        } while (factor < 2f);
				typeObjectParent.localPosition = startTargetPos1;
		        typeObjectParent.localScale = v3One;
				break;
			case BrickAnimType.scale:
		        typeObjectParent.localScale = v3Zero;
		        do {
		            factor += Time.deltaTime * speed;
		            typeObjectParent.localScale = Vector3.Lerp(v3Zero, v3One, factor * 0.5f);
		            yield return 0;
		        } while(factor < 2f);
		        typeObjectParent.localScale = v3One;
				break;
			case BrickAnimType.nothing:
				break;
		}
		if (OnShowBrickAnimCompleted != null) {
			OnShowBrickAnimCompleted.Invoke();
		}
    }

    private void AnimBricksAhead(int count = 4) {
    	ShowSpawnAnimRecursive(count);
    }

	/// <summary>
	/// The start brick needs exactly one neighbor, which becomes nextBrick; its waypoints follow
	/// trans.forward instead of a previous brick's direction. Otherwise it logs an error and leaves
	/// the waypoints unchanged.
	/// </summary>
	public void InitFirstBrickArrayAfterSetDepth() {
		if (this.name == "BrickPrefab1") {
			UnityEngine.Debug.LogWarning("first?");
		}
		inputDown = false;
		if (neighbors.Count == 1) {
			nextBrick = neighbors[0];
		} else {
			UnityEngine.Debug.LogError("First Brick must have neighbors count = 1! Now: neighbors.Count = " + neighbors.Count);
			return;
		}

		pos0 = trans.position - trans.forward * brickHalfSize + playerOffsetTmp;
		pos1 = trans.position + trans.forward * brickHalfSize + playerOffsetTmp;
		posGameOver = trans.position + trans.forward * brickHalfSize * 2f + playerOffsetTmp;
	}
	
    /// <summary>
    /// Previous brick: the teleport source if any, else the first neighbor one depth lower, else
    /// the first at equal depth, which covers bricks that SetArrayDepth put on the same depth
    /// across a plane change. Without one the method logs and returns, which is why the start brick
    /// uses its own method.
    /// </summary>
    public void InitBrickArrayAfterSetDepth() {
		if (this.name.Contains("DEBUG")) {
			UnityEngine.Debug.LogError(arrayDepth + ". InitBrickArrayAfterSetDepth");
		}
		Brick _prevBrick = null;
		if (teleportPrevBrick != null) {
			_prevBrick = teleportPrevBrick;
		} else {		
			for (int i = 0; i < neighbors.Count; i++) {
				if (neighbors[i] != null) {
					if (neighbors[i].arrayDepth == arrayDepth - 1) {
						_prevBrick = neighbors[i];
						break;
					}
				}
			}
			if (_prevBrick == null) {
				for (int i = 0; i < neighbors.Count; i++) {
					if (neighbors[i] != null) {
						if (neighbors[i].arrayDepth == arrayDepth) {
							_prevBrick = neighbors[i];
							break;
						}
					}
				}
			}
		}
		inputDown = false;

		if (_prevBrick == null) {
			UnityEngine.Debug.Log(arrayDepth + " _prevBrick == null; name = " + this.name + ", (teleportPrevBrick == null) = " + 
			                      (teleportPrevBrick == null) + ", (trans == null) = " + (trans == null) + 
			                      ", (_prevBrick == null) = " + (_prevBrick == null));
			return;
		}
		// normal starts as the vector from the previous brick to this one, so its length is the
		// brick spacing.
		Vector3 normal = trans.position - _prevBrick.trans.position;
		Vector3 dir = trans.forward;
		Vector3 dirRight = trans.right;

		if (myBehaviourType == BehaviourType.teleport) {
			Debug.DrawLine(trans.position, _prevBrick.trans.position, Color.cyan, 3f);
		}
		if (myBehaviourType == BehaviourType.stopAndWait) {
			Debug.DrawLine(trans.position, _prevBrick.trans.position, Color.green, 3f);
		}

		// A single neighbor is either the previous brick at a dead end or, on a teleport target,
		// the brick to continue to; in the latter case normal is turned toward that neighbor and
		// it becomes nextBrick.
		if (neighbors.Count == 1) {
			
			if (teleportPrevBrick != null) {
				normal = neighbors[0].trans.position - trans.position;
				nextBrick = neighbors[0];
			}

			if (planeX) {
				playerOffsetTmp.x = 1.7f;
			} else if (planeY) {
				playerOffsetTmp.y = 1.7f;
			} else if (planeZ) {
				playerOffsetTmp.z = -1.7f;
			}
			pos0 = trans.position - normal.normalized * brickHalfSize + playerOffsetTmp;
			pos1 = trans.position + normal.normalized * brickHalfSize + playerOffsetTmp;
			
			Vector3 forw = Vector3.zero;
			// Picks the first local axis (forward, back, right, left) with a positive dot against
			// normal. Example: normal (5, 0, 0) with right (1, 0, 0) and forward (0, 0, 1) gives
			// right.
			if (Vector3.Dot(dir, normal) > 0.0001f) {
				forw = dir;
			} else if (Vector3.Dot(-dir, normal) > 0.0001f) {
				forw = -dir;
			} else if (Vector3.Dot(dirRight, normal) > 0.0001f) {
				forw = dirRight;
			} else if (Vector3.Dot(-dirRight, normal) > 0.0001f) {
				forw = -dirRight;
			}
			pos1turn = trans.position + forw * brickHalfSize + playerOffsetTmp;
			posTurnGameOver = trans.position + forw * brickHalfSize * 2f + playerOffsetTmp;

			posGameOver = trans.position + normal.normalized * brickHalfSize * 2f + playerOffsetTmp;
			
			prevBrick = _prevBrick;
				// Barrier and jump bricks make the previous brick wait so the player must act
				// before reaching them; teleport bricks take the flag from the input file;
				// stopAndWait never waits through this flag.
				switch (myBehaviourType) {
					case BehaviourType.barrier:
						prevBrick.waitForInput = true;
						break;
					case BehaviourType.jump:
						prevBrick.waitForInput = true;
						break;
					case BehaviourType.teleport:
						waitForInput = CheckInputTabForThisBrick();
						break;
					case BehaviourType.stopAndWait:
                        waitForInput = false;
						break;
				}

			return;
		}

		if (planeX) {
			playerOffsetTmp.x = 1.7f;
		} else if (planeY) {
			playerOffsetTmp.y = 1.7f;
		} else if (planeZ) {
			playerOffsetTmp.z = -1.7f;
		}

		Vector3 nextDir = new Vector3();
		
		prevBrick = _prevBrick;
			switch (myBehaviourType) {
				case BehaviourType.barrier:
					prevBrick.waitForInput = true;
					break;
				case BehaviourType.jump:
					prevBrick.waitForInput = true;
					break;
				case BehaviourType.teleport:
					waitForInput = CheckInputTabForThisBrick();
					break;
				case BehaviourType.stopAndWait:
					waitForInput = false;
					break;
			}

		// A neighbor counts as straight ahead when its offset projects more than 12 onto normal.
		// Example with bricks 5 apart: one straight ahead projects 25, a side one 0 and the
		// previous one -25. The farthest candidate wins.
		float longestDir = float.MinValue;
		int longestDirIndex = -1;
		bool haveNeighborBrickOnThisPlane = false;
		for (int i = 0; i < neighbors.Count; i++) {
			Vector3 tmpDir = neighbors[i].trans.position - trans.position;
			float tmpScalar = Vector3.Dot(normal, tmpDir);
			if (tmpScalar > 12f) {
				haveNeighborBrickOnThisPlane = true;
				if (longestDir < tmpScalar) {
					longestDirIndex = i;
					longestDir = tmpScalar;
				}
			}
		}
		if (haveNeighborBrickOnThisPlane) {
			if (neighbors[longestDirIndex] == prevBrick || neighbors[longestDirIndex] == turnBrick) {
				this.name += UnityEngine.Random.Range(0, 100);
				UnityEngine.Debug.LogError("quickfix! name = " + this.name);
			} else {
				// normal is replaced by the unit local axis toward nextBrick, so the waypoint math
				// below lines up with the brick's own axes.
				nextBrick = neighbors[longestDirIndex];
				Vector3 nextBrickDir = nextBrick.trans.position - trans.position;
				if (Vector3.Dot(dir, nextBrickDir) > 0.0001f) {
					normal = dir;
				} else if (Vector3.Dot(-dir, nextBrickDir) > 0.0001f) {
					normal = -dir;
				} else if (Vector3.Dot(dirRight, nextBrickDir) > 0.0001f) {
					normal = dirRight;
				} else if (Vector3.Dot(-dirRight, nextBrickDir) > 0.0001f) {
					normal = -dirRight;
				}
			}
		}

		// Turn search: skips neighbors projecting more than 12 ahead or any amount behind normal,
		// plus nextBrick and prevBrick; each remaining one overwrites turnBrick, so the last match
		// in list order wins, and nextDir is the local axis toward it.
		for (int i = 0; i < neighbors.Count; i++) {

            Vector3 tmpDir = neighbors[i].trans.position - trans.position;
			float tmpScalar = Vector3.Dot(normal, tmpDir);

			if (tmpScalar > 12) {
                continue;
			} 
			if (tmpScalar < -0.0001f) {
                continue;
			}
			if (neighbors[i] == nextBrick || neighbors[i] == prevBrick) {
                continue;
            }

			turnBrick = neighbors[i];

			if (Vector3.Dot(dir, tmpDir) > 0.0001f) {
				nextDir = dir;
			} else if (Vector3.Dot(-dir, tmpDir) > 0.0001f) {
				nextDir = -dir;
			} else if (Vector3.Dot(dirRight, tmpDir) > 0.0001f) {
				nextDir = dirRight;
			} else if (Vector3.Dot(-dirRight, tmpDir) > 0.0001f) {
				nextDir = -dirRight;
			}
		}

		// Built from zero here, unlike playerOffsetTmp, which keeps the value set in
		// InitBrickBeforeSetArray.
		Vector3 playerOffsetTmpLocal = Vector3.zero;
		if (planeX) {
			playerOffsetTmpLocal.x = 1.7f;
		} else if (planeY) {
			playerOffsetTmpLocal.y = 1.7f;
		} else if (planeZ) {
			playerOffsetTmpLocal.z = -1.7f;
		}

		// Example on a floor brick at the origin with normal (0, 0, 1): pos0 = (0, 1.7, -2.5),
		// pos1 = (0, 1.7, 2.5), posGameOver = (0, 1.7, 5).
		pos0 = trans.position - normal.normalized * brickHalfSize + playerOffsetTmpLocal;
		pos1 = trans.position + normal.normalized * brickHalfSize + playerOffsetTmpLocal;
		posGameOver = trans.position + normal.normalized * brickHalfSize * 2f + playerOffsetTmpLocal;
		
		// Without a turn brick nextDir still gets a value, so pos1turn and posTurnGameOver always
		// point somewhere: forward when normal has a right component, otherwise right or left
		// chosen by world down and back.
		if (turnBrick == null) {
			if (Mathf.Abs(Vector3.Dot(normal, dirRight)) > 0.0001f) {
				nextDir = dir;
			} else {
				if (Vector3.Dot(dirRight, Vector3.down) > 0.0001f) {
					nextDir = dirRight;
				} else if (Vector3.Dot(dirRight, Vector3.back) > 0.0001f) {
					nextDir = dirRight;
				} else {
					nextDir = -dirRight;
				}
			}
		}

		pos1turn = trans.position + nextDir * brickHalfSize + playerOffsetTmpLocal;
		posTurnGameOver = trans.position + nextDir * brickHalfSize * 2f + playerOffsetTmpLocal;
	}

	/// <summary>
	/// Reads a text file under the project's Resources folder named by
	/// EditorSceneController.inputFileName and returns true when the character at arrayDepth is
	/// '1'. Example: contents "0010" and arrayDepth 2 give true. Any failure, such as no
	/// controller, no file or an index past the end, is logged and returns false. The file is read
	/// again on each call.
	/// </summary>
	private bool CheckInputTabForThisBrick() {
		try {
			EditorSceneController editorSceneController = Object.FindObjectOfType<EditorSceneController>();
			string binary = System.IO.File.ReadAllText(Application.dataPath + "/Resources/" + editorSceneController.inputFileName + ".txt");

			return binary[arrayDepth] == '1';
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("[DoGo] exception: " + e);
			return false;
		}
	}

	/// <summary>
	/// Checked in order: game-over bricks and dead ends never need input; a brick with only a turn
	/// always does; teleport and stopAndWait use their own waitForInput; otherwise input is needed
	/// only when the next brick is a jump or barrier.
	/// </summary>
	public bool BrickWithInputNeeded {
		get {
			if (gameOverBrick) {
				return false;
			}
			if (nextBrick == null && turnBrick == null) {
				return false;
			}
			if (nextBrick == null) {
				return true;
			}
			if (myBehaviourType == BehaviourType.teleport) {
				return waitForInput;
			}
			if (myBehaviourType == BehaviourType.stopAndWait) {
				return waitForInput;
			}
			if (nextBrick.myBehaviourType == BehaviourType.jump) {
				return true;
			}
			if (nextBrick.myBehaviourType == BehaviourType.barrier) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Setting true on a waiting brick clears the obstacle on the next brick, or on the turn brick
	/// when there is no next; on a brick that is not waiting it switches the exit waypoints to the
	/// turn ones. Setting false only stores the value, and pos1 is not restored until setup runs
	/// again.
	/// </summary>
	public bool InputDown {
		get {
			return inputDown;
		}
		set {
			inputDown = value;
			if (inputDown) {
				if (waitForInput) {
					if (nextBrick != null) {
						if (nextBrick.myBehaviourType == BehaviourType.barrier && nextBrick.barrier.isActive) {
							nextBrick.barrier.HideBarrierAnim();
						} else if (nextBrick.myBehaviourType == BehaviourType.jump && nextBrick.toJumpOver.isActive) {
							nextBrick.toJumpOver.Hide();
						}
					} else if (turnBrick != null) {
						if (turnBrick.myBehaviourType == BehaviourType.barrier && turnBrick.barrier.isActive) {
							turnBrick.barrier.HideBarrierAnim();
						} else if (turnBrick.myBehaviourType == BehaviourType.jump && turnBrick.toJumpOver.isActive) {
							turnBrick.toJumpOver.Hide();
						}
					}
				} else {
					pos1 = pos1turn;
					posGameOver = posTurnGameOver;
				}
			}
		}
	}

	/// <summary>
	/// Depth-first walk in which the first depth written wins, since a set brick returns at once. A
	/// teleport target gets the same depth, as does a neighbor on another plane whose center lies
	/// within 2.5 units, so bricks on both faces of a plane edge share one depth; every other unset
	/// neighbor gets one more. On a single chain this equals position along the path.
	/// </summary>
	public void SetArrayDepth(int _depth = 0) {
		if (arrayDepth != -1) {
			return;
		}
		arrayDepth = _depth;

		if (myBehaviourType == BehaviourType.teleport && teleportNextBrick != null) {
			if (teleportNextBrick.arrayDepth == -1) {
				teleportNextBrick.SetArrayDepth(_depth);
			}
		}

		for (int i = 0; i < neighbors.Count; i++) {		
			if (neighbors[i] != null) {
				if (neighbors[i].arrayDepth == -1) {
					if ((planeX && !neighbors[i].planeX) || (planeY && !neighbors[i].planeY) || (planeZ && !neighbors[i].planeZ)) 
					{
						if (Vector3.Distance(posCenter, neighbors[i].posCenter) < brickHalfSize) {
							neighbors[i].SetArrayDepth(_depth);
							continue;
						}
					}
					neighbors[i].SetArrayDepth(_depth + 1);
				}
			}
		}
	}

	/// <summary>
	/// Straight exit first, then the turn; null at a dead end.
	/// </summary>
	public Brick GetTargetNextBrick() {
		if (nextBrick != null) {
			return nextBrick;
		}
		if (turnBrick != null) {
			return turnBrick;
		}
		return null;
	}

	/// <summary>
	/// stopAndWait always continues to teleportNextBrick. With input, a waiting brick goes to
	/// nextBrick (jump gives null) and a non-waiting one turns; without input a waiting brick
	/// returns null so the ball stays, and a non-waiting one goes straight.
	/// </summary>
	public Brick GetInputNextBrick() {
		if (myBehaviourType == BehaviourType.stopAndWait) {
			return teleportNextBrick;
		}
		if (InputDown) {
			if (waitForInput) {
				switch (myBehaviourType) {
					case BehaviourType.normal:
						return nextBrick;
					case BehaviourType.barrier:
						return nextBrick;
					case BehaviourType.jump:
						break;
					case BehaviourType.teleport:
						return nextBrick;
					case BehaviourType.stopAndWait:
						return nextBrick;
				}
			} else {
				return turnBrick;
			}
		} else {
			if (waitForInput) {
				switch (myBehaviourType) {
					case BehaviourType.normal:
						break;
					case BehaviourType.barrier:
						break;
					case BehaviourType.jump:
						break;
					case BehaviourType.teleport:
						break;
					case BehaviourType.stopAndWait:
						break;
				}
			} else {
				return nextBrick;
			}
		}
		return null;
	}

}
