/*
 * Drives the player ball along a chain of Brick objects. Each frame, Update checks for a tap,
 * moves currentPlayerBrick forward through GetInputNextBrick, and moves the transform toward
 * targetPoint at GameTimer's playerSpeed. Start subscribes to GameManager and LevelManager events,
 * and those handlers control the level lifecycle: they place the ball on the start brick, spawn
 * the ball and hat from Shop, enable the component on game start and disable it on unload. The
 * shared flags waiting, beforeGameover, gameOver and blockPlayerInput gate input and movement.
 * While beforeGameover is set, targetPoint sinks with growing speed until it drops below a trigger
 * height, which ends the game. HandleGameOver then records a death cause based on the current
 * brick and shows the crash effects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PlayerMovingTowards : MonoBehaviour {

    /// <summary>
    /// When set, a step that has no next brick ends the game at once with an explosion, instead of
    /// first letting the ball fall toward the brick's game-over point.
    /// </summary>
    public bool instantExplosion;

    /// <summary>
    /// Degrees per second of spin around world X. Awake copies this value into rotVector, so
    /// changing it after Awake does not change the spin.
    /// </summary>
    public float ballRotationSpeed = 500.0f;

    [HideInInspector]
    public Transform trans;

    /// <summary>
    /// Target rotations for the projector; UpdateProjectorRotation eases toward one of them
    /// depending on which plane flag the current brick has set.
    /// </summary>
    Quaternion projectorRotationPlaneX = Quaternion.Euler(0, 270, 270);
    Quaternion projectorRotationPlaneY = Quaternion.Euler(90, 0, 0);
    Quaternion projectorRotationPlaneZ = Quaternion.Euler(0, 0, 270);

    /// <summary>
    /// The point the ball moves toward in Update. It is reassigned when a brick is reached, on a
    /// teleport, and when the game-over fall begins.
    /// </summary>
    Vector3 targetPoint;

    /// <summary>
    /// Pose captured in Awake; ResetTrans and the level-unload handler restore it.
    /// </summary>
    Vector3 startPos;
    Quaternion startRot;

    public Brick currentPlayerBrick;

    /// <summary>
    /// SetRenderer toggles these renderers, and InitBall rebuilds them for each level.
    /// </summary>
    MeshRenderer currentMeshRendererFixed;
    MeshRenderer[] hatRenderers;

    public Transform fixedObjectTrans;
    public Transform parentToLookAt;
    public Transform parentBall0;
    public Transform hatParent;

    Transform ball;
    Transform hat;

    

    public Stroke stroke;
    public TeleportEffect teleportEffect;

    public Transform projectorTrans;
    public Transform ballsParent;

    #region singleton

    /// <summary>
    /// Cached singleton, found lazily with FindObjectOfType; the getter returns null while no
    /// instance exists in the loaded scenes.
    /// </summary>
    private static PlayerMovingTowards instance = null;
    public static PlayerMovingTowards Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType(typeof(PlayerMovingTowards)) as PlayerMovingTowards;
                if (instance == null)
                    return null;
            }
            return instance;
        }
    }

    #endregion

    /// <summary>
    /// The null checks let this run safely before InitBall has created the ball or when there is no
    /// hat.
    /// </summary>
    public void SetRenderer(bool visible)
    {
        //ball
        if(currentMeshRendererFixed)
            currentMeshRendererFixed.enabled = visible;

        //hat
        if(hatRenderers != null)
        {
            for(int i = 0; i < hatRenderers.Length; i++)
            {
                hatRenderers[i].enabled = visible;
            }
        }
    }

    Vector3 rotVector;

    public AnimationCurve jumpCurve;
    public AnimationCurve jumpZjebanyCurve;

    /// <summary>
    /// Scales the curve value into world units along the jump brick's up axis.
    /// </summary>
    float jumpHeight = 3.0f;
    float jumpSpeed = 0.7f;

    float jumpTime;
    bool jump;
    Brick jumpBrick;
    Vector3 jumpStartPos;

    float autoplayAllowNextInputTime;
    float autoplayDelay = 0.2f;

    /// <summary>
    /// Starts a jump arc from the current position. Update then lifts ballsParent along jumpBrick's
    /// up axis according to how far the ball has travelled since jumpStartPos, and the jump ends
    /// once jumpTime passes 0.25.
    /// </summary>
    public void Jump()
    {
        jumpStartPos = trans.position;
        jumpTime = 0f;
        jump = true;
        jumpBrick = currentPlayerBrick;


        JumpFx.Instance.Show(trans, currentPlayerBrick.trans);
    }

    /// <summary>
    /// Turns travelled distance into curve time. At 60 fps one frame adds about 0.0167 × 0.7 ≈
    /// 0.0117, so after 5 units jumpTime ≈ 0.162 and the jump continues; after 8 units it is ≈
    /// 0.252 and the jump ends.
    /// </summary>
    float distanceToTimeFactor = 0.03f;


    /// <summary>
    /// Puts the ball on the brick at GameTimer's start depth, faces it toward that brick's next
    /// target, and counts this first brick toward missions.
    /// </summary>
    void FindFirstBrick()
    {
        currentPlayerBrick = SceneLookManager.Instance.GetBrickWithDepth(GameTimer.Instance.startStep);
        
        trans.position = currentPlayerBrick.posCenter;
        tmpLookRotationVector = currentPlayerBrick.GetTargetNextBrick().pos0 - trans.position;
        // The zero-vector check skips LookRotation when the target coincides with the ball, since
        // that has no defined direction.
        if(tmpLookRotationVector != tmpVectorZero)
        {
            parentToLookAt.rotation = Quaternion.LookRotation(tmpLookRotationVector, currentPlayerBrick.trans.up);
        }

        MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.brick, 1);
    }

    /// <summary>
    /// Caches the transform and starting pose, and hides the projector until the game starts.
    /// </summary>
    void Awake()
    {
        trans = this.transform;

        startPos = trans.position;
        startRot = trans.rotation;

        targetPoint = startPos;
        
        projectorTrans.gameObject.SetActive(false);

        rotVector = new Vector3(ballRotationSpeed, 0, 0);
    }

    /// <summary>
    /// After subscribing, the component disables itself, so Update does nothing until
    /// HandleGameStart enables it again.
    /// </summary>
    void Start()
    {
        GameManager.Instance.OnGameStart += HandleGameStart;
        GameManager.Instance.OnGameOver += HandleGameOver;
        GameManager.Instance.OnGameLevelWin += HandleGameLevelWin;

        LevelManager.Instance.OnLevelLoadIsDone += HandleLevelLoadIsDone;
        LevelManager.Instance.OnLevelUnload += HandleOnLevelUnload;

        enabled = false;
    }

    /// <summary>
    /// Detaches the ball, restores its start pose, cancels any jump and clears the jump offset,
    /// then moves the object into the main scene by name.
    /// </summary>
    public void ResetTrans()
    {

        trans.parent = null;
        trans.position = startPos;
        trans.rotation = startRot;
        jump = false;
        ballsParent.localPosition = Vector3.zero;
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(this.gameObject, UnityEngine.SceneManagement.SceneManager.GetSceneByName(LevelManager.mainSceneName));
    }

    /// <summary>
    /// Also stops WaitingCoroutine and clears waiting, so the next level does not start with input
    /// or movement still blocked.
    /// </summary>
    void HandleOnLevelUnload()
    {
        SetRenderer(false);
        trans.position = startPos;
        trans.rotation = startRot;
        projectorTrans.gameObject.SetActive(false);
        gameOver = false;
        currentPlayerBrick = null;
        StopAllCoroutines();
        waiting = false;

        enabled = false;
    }

    /// <summary>
    /// Order matters: FindFirstBrick sets currentPlayerBrick before SpawnFirstBricks uses it, and
    /// InitBall creates the renderers that SetRenderer then shows.
    /// </summary>
    void HandleLevelLoadIsDone(int levelID)
    {
        FindFirstBrick();
        InitBall();
        SpawnFirstBricks();
        SetRenderer(true);
    }

    /// <summary>
    /// Resets the fall speed and state flags, then aims at the next brick's posGameOver, so the
    /// ball keeps rolling past the turn unless a tap or the proximity check moves it on.
    /// </summary>
    void HandleGameStart()
    {
        Debug.Log("[DoGo] PlayerMovingTowards.HandleGameStart: Time.time = "+Time.time);

        blockPlayerInput = false;
        fallingSpeed = gameOverSpeedMultiplierStartValue;
        currentPlayerBrick.SetHighlight();
        projectorTrans.gameObject.SetActive(true);
        gameOver = false;
        beforeGameover = false;
        trans.position = currentPlayerBrick.posCenter;
        targetPoint = currentPlayerBrick.GetTargetNextBrick().posGameOver;
        enabled = true;
    }

    /// <summary>
    /// Destroys the previous ball and hat and instantiates the current shop picks. The ball goes
    /// under parentToLookAt so it turns with the direction of travel; the hat is optional.
    /// </summary>
    void InitBall()
    {
        
        if(ball != null)
        {
            Destroy(ball.gameObject);
        }
        if(hat != null)
        {
            Destroy(hat.gameObject);
        }
            

        ball = Shop.Instance.InstantiateCurrentBall();
        hat = Shop.Instance.InstantiateCurrentHat();

        // fixedObjectTrans is the object that Update spins and the anchor passed to GameOverFx.
        fixedObjectTrans = ball;

        //BALL
        ball.parent = parentToLookAt;
        ball.localPosition = Vector3.zero;
        ball.localRotation = Quaternion.identity;

        //HAT
        if(hat != null)
        {
            hat.parent = hatParent;
            hat.localPosition = Vector3.zero;
            hat.localRotation = Quaternion.identity;
        }
            

        // Takes the MeshRenderer from the ball's root object only, while the hat's renderers are
        // gathered from all of its children.
        currentMeshRendererFixed = fixedObjectTrans.GetComponent<MeshRenderer>();
        if(hat != null)
        {
            hatRenderers = hat.GetComponentsInChildren<MeshRenderer>();
        }
        else
        {
            hatRenderers = null;
        }
    }

    //END
    void HandleGameOver()
    {
        // Notifies the brick, then sets gameOver, which makes Update return immediately from now
        // on.
        currentPlayerBrick.InvokeEvent();

        gameOver = true;
        gameOverTime = Time.time;

        projectorTrans.gameObject.SetActive(false);


        // assign end level death cause
        if(ExponeaManager.Instance.endLevelParameters.deathCause == ExponeaManager.EndLevelParameters.DeathCause.none)
        {
            // missed turn
            if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.normal)
            {
                if(currentPlayerBrick.turnBrick != null)
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.missed_turn;
                }
                else if(currentPlayerBrick.nextBrick.myBehaviourType == Brick.BehaviourType.jump)
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.missed_jump;
                }
                else if(currentPlayerBrick.nextBrick.myBehaviourType == Brick.BehaviourType.barrier)
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.missed_barrier;
                }
                else
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.unnecessary_tap;
                }
            }
            else if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.teleport)
            {
                if(currentPlayerBrick.waitForInput)
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.missed_teleport;
                }
                else
                {
                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.tower_hole;
                }
            }
        }

        
        SetRenderer(false);
        // The explosion effect is skipped while the game is paused; the renderers are hidden
        // either way.
        if(!GameManager.Instance.paused)
        {
            ShowGameOverExplosion();
        }
        
    }

    void HandleGameLevelWin()
    {
        // Overrides whatever cause was recorded before.
        ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.level_completed;
    }

    void SpawnFirstBricks()
    {
        // Shows the spawn animation for showBricksAheadCounter bricks ahead of the start brick.
        currentPlayerBrick.ShowSpawnAnimRecursive(LevelManager.Instance.currentLevelInfo.showBricksAheadCounter, true);
    }

    public void ShowGameOverExplosion()
    {
        // The crash sound plays only when the level was not won, and the effect only if GameOverFx
        // exists.
        if(!GameManager.Instance.levelWin)
        {
            SoundManager.Instance.Play(SoundManager.Sound.crash, false);
        }

        if(GameOverFx.Instance)
            GameOverFx.Instance.Show(fixedObjectTrans);

        
    }

    /// <summary>
    /// Moves to the next brick. If there is none and the brick is not stopAndWait, tutorial
    /// protection clears the brick's input flag (showing the message once), so the player can try
    /// again. Without protection, the game either explodes now or starts the fall, with the trigger
    /// height set 6 units below posGameOver.
    /// </summary>
    void PerformNextPlayerBrickStep()
    {
        if(currentPlayerBrick.myBehaviourType != Brick.BehaviourType.stopAndWait && currentPlayerBrick.GetInputNextBrick() == null)
        {
            if(TutorialManager.Instance.GameOverProtection)
            {
                if(TutorialManager.Instance.gameOverProtectionToFirstInput)
                {
                    TutorialManager.Instance.ShowGameOverProtectionMessageAndHide(0.75f);
                }

                currentPlayerBrick.InputDown = false;
            }
            else
            {
                if(instantExplosion)
                {
                    GameManager.Instance.GameOver(GameManager.GameOverType.explosion);
                }
                else
                {
                    targetPoint = currentPlayerBrick.posGameOver;
                    beforeGameover = true;
                    gameOverTriggerPosY = targetPoint.y - 6f;
                }
            }

            return;
        }

        currentPlayerBrick = currentPlayerBrick.GetInputNextBrick();
        MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.brick, 1);

        currentPlayerBrick.SetHighlight();
        currentPlayerBrick.visited = true;

        

        // Aims 10% of the way from the brick centre toward posGameOver; for example, centre
        // (0,0,0) and posGameOver (0,0,10) give a target of (0,0,1).
        targetPoint = Vector3.Lerp(currentPlayerBrick.posCenter, currentPlayerBrick.posGameOver, 0.1f);

        if( currentPlayerBrick.gameOverBrick )
        {
            // Reaching the gameOverBrick counts as a level win; SetTargetBrick then runs that
            // brick's arrival handling.
            GameManager.Instance.GameLevelWin();
            SetTargetBrick(currentPlayerBrick, false);
        }

    }

    /// <summary>
    /// Returns no tap while input is blocked, while waiting, or during the fall. The debug
    /// auto-input flag is consumed once. Taps in the top 20% of the screen are ignored: with a
    /// screen height of 1920, any tap at y ≥ 1536 is ignored.
    /// </summary>
    bool InputDown()
    {
        if( blockPlayerInput || waiting || beforeGameover)
            return false;


        if (DebugStartFrom.AUTO_INPUT)
        {
            DebugStartFrom.AUTO_INPUT = false;
            return true;
        } 

        if( Input.GetMouseButtonDown(0) && Input.mousePosition.y < Screen.height * 0.8f)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// A fixed tilt applied to the jump offset direction before it is scaled by the curve.
    /// </summary>
    Quaternion fixBallJumpRotationQuaternion = Quaternion.Euler(-15f, 18f, 0);

    /// <summary>
    /// Adds the steps to GameTimer and blocks both input and movement for steps ×
    /// currentStepInterval seconds.
    /// </summary>
    public void WaitFor(int steps)
    {
        GameTimer.Instance.AddSteps(steps);

        waiting = true;
        StartCoroutine(WaitingCoroutine(steps));
    }

    IEnumerator WaitingCoroutine(int steps)
    {
        yield return new WaitForSeconds(steps * GameTimer.Instance.currentStepInterval);

        waiting = false;

        // Marks the brick as already tapped, so Update's tap branch, which requires InputDown to
        // be false, does not fire again on this brick.
        if(currentPlayerBrick.waitForInput)
        {
            currentPlayerBrick.InputDown = true;
        }

        yield return new WaitForSeconds(GameTimer.Instance.currentStepInterval);

        waiting = false;
    }


    public bool blockPlayerInput;

    bool waiting = false;

    Vector3 tmpVectorZero = Vector3.zero;

    /// <summary>
    /// Position sampled at the start of Update's brick branch. Teleport refreshes it so the later
    /// checks in the same frame use the position after the teleport.
    /// </summary>
    Vector3 transPos;

    private bool beforeGameover = false;

    private float gameOverTriggerPosY = 0f;

    /// <summary>
    /// Each frame runs, in order: the fall, tap handling, the end-of-path checks, the proximity
    /// advance, the jump offset, and finally the movement. While gameOver is set, none of this
    /// runs.
    /// </summary>
    void Update()
    {
        if(gameOver)
        {
            return;
        }

        if(beforeGameover)
        {
            // The drop grows by 0.04 per frame from 0.1, so after n frames the total is 0.1n +
            // 0.02n(n−1): 5.7 after 15 frames and 6.4 after 16, which is when the trigger 6 units
            // down is crossed.
            targetPoint.y -= fallingSpeed;

            fallingSpeed += fallingAcceleration;

            if(targetPoint.y < gameOverTriggerPosY)
            {
                GameManager.Instance.GameOver(GameManager.GameOverType.explosion);
            }
        }

        

        if(currentPlayerBrick != null)
        {
            transPos = trans.position;

            if(InputDown())
            {
                // A tap counts only once per brick, because the brick's InputDown flag guards it,
                // and taps on the first brick are ignored.
                if(!currentPlayerBrick.firstBrick)
                {
                    if(!currentPlayerBrick.InputDown)
                    {
                        currentPlayerBrick.InputDown = true;

                        // Turns off the one-time tutorial message once a tap has led to a valid
                        // next brick.
                        if(currentPlayerBrick.GetInputNextBrick() != null && TutorialManager.Instance.gameOverProtectionToFirstInput)
                        {
                            TutorialManager.Instance.gameOverProtectionToFirstInput = false;
                        }


                        if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.normal)
                        {
                            MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.turn, 1);
                        }


                        if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.teleport)
                        {
                            MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.teleport, 1);
                            Teleport(currentPlayerBrick.teleportNextBrick);
                        }
                        else if(currentPlayerBrick.waitForInput && currentPlayerBrick.GetInputNextBrick() != null && currentPlayerBrick.GetInputNextBrick().myBehaviourType == Brick.BehaviourType.jump)
                        {
                            MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.jump, 1);
                            Jump();
                        }

                        
                        
                        // If the ball is more than 4.1000004 units from the brick (except on
                        // teleports), the tap is judged off-brick. A positive dot product with the
                        // previous-to-current brick direction means the ball is already past the
                        // brick. For example, prev (0,0,0), current (0,0,4) and ball (0,0,9) give
                        // a dot product of 20, so the turn was missed. Otherwise the tap came too
                        // early and the fall starts. Under tutorial protection the off-brick tap
                        // causes no game over.
                        if(Vector3.Distance(transPos, currentPlayerBrick.trans.position) > 4.1000004f && currentPlayerBrick.myBehaviourType != Brick.BehaviourType.teleport)
                        {
                            

                            if(TutorialManager.Instance.GameOverProtection)
                            {
                            }
                            else
                            {
                                Vector3 brickDirection = currentPlayerBrick.trans.position - currentPlayerBrick.prevBrick.trans.position;
                                Vector3 ballOffset = trans.position - currentPlayerBrick.trans.position;

                                if(Vector3.Dot(ballOffset, brickDirection) > 0)
                                {
                                    //missed turn
                                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.missed_turn;
                                    GameManager.Instance.GameOver(GameManager.GameOverType.defaultFalling);
                                }
                                else
                                {
                                    // unnecessary tap
                                    ExponeaManager.Instance.endLevelParameters.deathCause = ExponeaManager.EndLevelParameters.DeathCause.unnecessary_tap;

                                    beforeGameover = true;
                                    targetPoint = currentPlayerBrick.posGameOver;
                                    gameOverTriggerPosY = targetPoint.y - 6f;
                                }
                            }
                        }
                        else
                        {
                            // Accepted tap: runs the brick's arrival handling with afterInput set,
                            // then moves to the next brick.
                            SetTargetBrick(currentPlayerBrick, true);
                            

                            PerformNextPlayerBrickStep();
                        }
                        

                        TutorialManager.Instance.HandleInputDown();
                    }
                }
            }

            // While protection is on and there is no next brick, the input flag stays cleared so a
            // later tap can be retried.
            if(currentPlayerBrick.GetInputNextBrick() == null && TutorialManager.Instance.GameOverProtection)
            {
                currentPlayerBrick.InputDown = false;
            }

            // End of path. MoveTowards never overshoots, so the distance becomes exactly 0 on
            // arrival. A tapped brick then counts as a misclick; an untapped one is redirected to
            // posGameOver and ends at once if that point is within gameOverDistance. For example,
            // a point 2 units beyond ends immediately with the default value of 3; a farther point
            // ends only when the ball reaches it.
            if(currentPlayerBrick.myBehaviourType != Brick.BehaviourType.stopAndWait && currentPlayerBrick.GetInputNextBrick() == null)
            {
                if( !currentPlayerBrick.gameOverBrick && Vector3.Distance(transPos, targetPoint) == 0)
                {
                    if(currentPlayerBrick.InputDown)
                    {
                        GameManager.Instance.GameOver(GameManager.GameOverType.missclickFalling);
                    }
                    else
                    {
                        targetPoint = currentPlayerBrick.posGameOver;
                        if(Vector3.Distance(transPos, targetPoint) <= gameOverDistance)
                        {
                            GameManager.Instance.GameOver(GameManager.GameOverType.defaultFalling);
                        }
                    }
                }
                else if( currentPlayerBrick.gameOverBrick && Vector3.Distance(transPos, targetPoint) <= 0.333f)
                {
                    enabled = false;
                }
            }
            else
            {
                // Moves on without a tap when the ball comes within 2.5 units of the next brick's
                // centre or 0.5 units of the target; a teleport brick here teleports without the
                // effect.
                if(Vector3.Distance(transPos, currentPlayerBrick.GetInputNextBrick().posCenter) < 2.5f || Vector3.Distance(transPos, targetPoint) < 0.5f)
                {
                    
                    SetTargetBrick(currentPlayerBrick);
                    


                    if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.teleport)
                    {
                        MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.teleport, 1);

                        Teleport(currentPlayerBrick.teleportNextBrick, false);
                    }

                    PerformNextPlayerBrickStep();
                }
                
            }

            if(jump)
            {
                // The distance travelled since the jump started sets the jump time, so the arc
                // follows the ball's path rather than the clock.
                jumpTime = Vector3.Distance(jumpStartPos, transPos) * distanceToTimeFactor;              
                ballsParent.localPosition = fixBallJumpRotationQuaternion * jumpBrick.trans.up * (jumpZjebanyCurve.Evaluate(jumpTime) * jumpHeight);

                jumpTime += Time.deltaTime * jumpSpeed;
                if(jumpTime > 0.25f)
                {
                    jump = false;
                    ballsParent.localPosition = Vector3.zero;
                }
            }

            if(!waiting)
            {
                // Moves at playerSpeed units per second. The look rotation eases by Time.deltaTime
                // × 12 per frame, and the ball spins around world X.
                trans.position = Vector3.MoveTowards(transPos, targetPoint, (Time.deltaTime * GameTimer.Instance.playerSpeed));

                tmpLookRotationVector = targetPoint - trans.position;
                if(tmpLookRotationVector != tmpVectorZero)
                {
                    parentToLookAt.rotation = Quaternion.Lerp(parentToLookAt.rotation, Quaternion.LookRotation(tmpLookRotationVector, currentPlayerBrick.trans.up), Time.deltaTime * 12f);
                }

                fixedObjectTrans.Rotate(rotVector * Time.deltaTime, Space.World);


                UpdateProjectorRotation();
            }
        }
    }

    /// <summary>
    /// Eases the projector toward the rotation for the brick's plane. The flags are checked in the
    /// order X, Y, Z and the first one set wins; if none is set, the rotation stays as it is.
    /// </summary>
    void UpdateProjectorRotation()
    {
        if(currentPlayerBrick == null)
        {
            return;
        }
        if(currentPlayerBrick.planeX)
        {
            projectorTrans.rotation = Quaternion.Lerp(projectorTrans.rotation, projectorRotationPlaneX, Time.deltaTime * 8f);
        }
        else if(currentPlayerBrick.planeY)
        {
            projectorTrans.rotation = Quaternion.Lerp(projectorTrans.rotation, projectorRotationPlaneY, Time.deltaTime * 8f);
        }
        else if(currentPlayerBrick.planeZ)
        {
            projectorTrans.rotation = Quaternion.Lerp(projectorTrans.rotation, projectorRotationPlaneZ, Time.deltaTime * 8f);
        }
    }

    Vector3 tmpLookRotationVector;

    /// <summary>
    /// Jumps straight to the destination's centre and aims at the centre of that brick's next
    /// target. transPos is refreshed so the rest of this Update sees the new position.
    /// </summary>
    void Teleport(Brick toBrick, bool showVisualAndSoundEffect = true)
    {
        if(showVisualAndSoundEffect)
        {
            teleportEffect.Show();
        }

        trans.position = toBrick.posCenter;
        transPos = trans.position;

        targetPoint = toBrick.GetTargetNextBrick().posCenter;
    }

    float gameOverSpeedMultiplierStartValue = 0.1f;

    /// <summary>
    /// Runs the current brick's arrival handling; on a stopAndWait brick it also pauses for that
    /// brick's waitForSteps.
    /// </summary>
    void SetTargetBrick(Brick brick, bool afterInput = false)
    {
        currentPlayerBrick.BallOnCenterOfThisBrick(afterInput);

        if(currentPlayerBrick.myBehaviourType == Brick.BehaviourType.stopAndWait)
        {
            WaitFor(currentPlayerBrick.waitForSteps);
        }

        
    }

    float lastCSF = 0;

    float fallingSpeed = 0f;
    float fallingAcceleration = 0.04f;

    bool gameOver;
    float gameOverTime;

    float gameOverTranslateSpeed = 21f;

    Vector3 gameOverTranslate;

    public static bool showTargetMarker = false;

    public Text gameOverDistanceTxt;
    /// <summary>
    /// Kept between 3 and 5. The label shows 5 minus this value, so 3 reads "2 (max)", 5 reads "0
    /// (min)", and 4.25 reads 0.75.
    /// </summary>
    float gameOverDistance = 3f;



    /// <summary>
    /// Moves the value in steps of 0.25; UpdateGameOverDistanceTxt clamps it into range before
    /// updating the label.
    /// </summary>
    public void IncreaseGameOverDistance()
    {
        gameOverDistance += 0.25f;
        UpdateGameOverDistanceTxt();
    }

    public void DecreaseGameOverDistance()
    {
        gameOverDistance -= 0.25f;
        UpdateGameOverDistanceTxt();
    }

    void UpdateGameOverDistanceTxt()
    {
        gameOverDistance = Mathf.Clamp(gameOverDistance, 3f, 5f);

        if(gameOverDistance == 3f)
        {
            gameOverDistanceTxt.text = "GameOver dist: " + ((-gameOverDistance + 5f)) + " (max)";
        }
        else if(gameOverDistance == 5f)
        {
            gameOverDistanceTxt.text = "GameOver dist: " + ((-gameOverDistance + 5f)) + " (min)";
        }
        else
        {
            gameOverDistanceTxt.text = "GameOver dist: " + ((-gameOverDistance + 5f));
        }
    }

}
