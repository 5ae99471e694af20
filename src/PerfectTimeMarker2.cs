/*
 * Drives one pooled tap marker for a single brick. SetBrick places the PlacerAnim on the brick and
 * records the player's starting distance. Update then closes the placer pieces in as the player
 * nears the brick centre. ShowStrokeAnim grades the tap as bad, good or perfect, colors and sizes
 * the light mesh and bumps the matching counters. After that, Update fades the light to
 * transparent and turns itself off. Start must run first: it caches the transforms, moves the
 * placer under the manager, reads the mesh alpha mask and deactivates the marker until SetBrick.
 */
using UnityEngine;

public class PerfectTimeMarker2 : MonoBehaviour
{
	public PlacerAnim placerAnim;

    public Color badColor, goodColor, perfectColor;

    Material mat;

    Transform trans;

    Vector3 currentBrickCenterPos;

    Transform playerTrans;

    public enum Type
    {
        bad,
        good,
        perfect
    }

    Transform placerAnimTrans;

    public MeshRenderer lightMesh;

	Transform lightMeshTrans;

    public float offsetY;

	/// <summary>
	/// The light height for each grade: good is 0.66 and bad is 0.33 of the perfect scale read in
	/// Start.
	/// </summary>
	Vector3 scalePerfect, scaleGood, scaleBad;

    /// <summary>
    /// Marks vertices whose authored alpha is above 0.1; SetMeshColor keeps the other vertices
    /// fully transparent, so the mesh keeps its soft edge in any color.
    /// </summary>
    bool[] isVertexOpaque;
    Color[] colors;

    Color lastSetColor;
    Color fadeFromColor;

    Mesh mesh;

    public float speed = 3f;
    public bool isPerfect;

	public Brick myBrick; 

    float currentMaxDistance, currentDistance;
    float showFactor;

    Color disableColor;
    float factor;

    // Use this for initialization
    void Start()
    {
        trans = transform; 
        playerTrans = PlayerMovingTowards.Instance.trans;
        placerAnimTrans = placerAnim.transform;
		// Reparented so the placer keeps its world placement even when this marker is deactivated.
		placerAnimTrans.parent = PerfectTimeManager.Instance.transform;
        lightMeshTrans = lightMesh.transform;

		scalePerfect = lightMeshTrans.localScale;
		scaleGood = scalePerfect;
		scaleGood.y *= 0.66f;

		scaleBad = scalePerfect;
		scaleBad.y *= 0.33f;

        InitMeshInfo();
        // Stays inactive until SetBrick activates it for a brick.
        gameObject.SetActive(false);
    }

    public void SetBrick(Brick brick)
    {
        // With the effects setting off, no brick is linked, so ShowStroke's scan finds no marker
        // for it.
        if (!Settings.Instance.debugEnabledEffects) return;

        lightMesh.enabled = false;
        isPerfect = false;
        myBrick = brick;
        currentBrickCenterPos = brick.posCenter;
        // Places the placer off the brick's origin, moved toward the brick centre by the scene's
        // marker offset.
        placerAnimTrans.position = brick.trans.position + (brick.posCenter - brick.trans.position).normalized*SceneLookManager.Instance.PerfectMarkerYOffset;
        placerAnimTrans.rotation = brick.trans.rotation;
        trans.rotation = placerAnimTrans.rotation;
        // Starting distance; SetPerfectFactor measures the later distances against it.
        currentMaxDistance = Vector3.Distance(playerTrans.position, currentBrickCenterPos);

        gameObject.SetActive(true);
		placerAnim.Show(badColor, perfectColor);
        updatePerfectFactor = true;
        enabled = true;
    }

    public void ShowStrokeAnim(float perfectFactor)
    {
        if (!Settings.Instance.debugEnabledEffects) return;
        updatePerfectFactor = false;
        Type type = Type.bad;

        // With a trigger of 0.09, a factor of 0.05 is perfect, 0.12 is good (under 0.135) and 0.2
        // is bad.
        if (perfectFactor < PerfectTimeManager.Instance.isPerfectTrigger)
        {
            type = Type.perfect;
        }
        else if (perfectFactor < PerfectTimeManager.Instance.isPerfectTrigger*1.5f)
        {
            type = Type.good;
        }

        trans.position = playerTrans.position;

		placerAnim.showNote = false;

        switch (type)
        {
            case Type.bad:
                SetMeshColor(badColor);
                disableColor = badColor;
				lightMeshTrans.localScale = scaleBad;

				MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.tabBad);

                // For normal bricks the counter depends on whether the brick turns, or else on
                // whether the next brick is a jump or a barrier; teleport bricks split on
                // waitForInput. Other behaviour types are not counted.
                switch (myBrick.myBehaviourType)
                {
                    case Brick.BehaviourType.normal:
                        if (myBrick.turnBrick != null)
                        {
							ExponeaManager.Instance.AddBadTapTurn();
                        }
                        else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.jump)
                        {
							ExponeaManager.Instance.AddBadTapJump();
                        }
                        else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.barrier)
                        {
							ExponeaManager.Instance.AddBadTapBarrier();
                        }
                        break;

                    case Brick.BehaviourType.teleport:
                        if(myBrick.waitForInput) {
							ExponeaManager.Instance.AddBadTapTeleport();
						} else {
							ExponeaManager.Instance.AddBadTapTurn();
						}
                        break;
                }

                break;
            
            case Type.good:
                SetMeshColor(goodColor);
                disableColor = goodColor;
				lightMeshTrans.localScale = scaleGood;

				MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.tapGood);

                switch (myBrick.myBehaviourType)
                {
                    case Brick.BehaviourType.normal:
						if (myBrick.turnBrick != null)
						{
							ExponeaManager.Instance.AddGoodTapTurn();
						}
						else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.jump)
						{
							ExponeaManager.Instance.AddGoodTapJump();
						}
						else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.barrier)
						{
							ExponeaManager.Instance.AddGoodTapBarrier();
						}
						break;

					case Brick.BehaviourType.teleport:
						if(myBrick.waitForInput) {
							ExponeaManager.Instance.AddGoodTapTeleport();
						} else {
							ExponeaManager.Instance.AddGoodTapTurn();
						}
						break;
                }

                break;

            case Type.perfect:
                SetMeshColor(perfectColor);
                disableColor = perfectColor;

				// Frame 1 moves every placer piece to the centre, and showNote lets the placer's
				// stop sequence spawn a note.
				placerAnim.SetFrame(1);

				lightMeshTrans.localScale = scalePerfect;

				MissionsManager.Instance.AddMissionCounter(MissionsManager.CounterType.tapPerfect);

                switch (myBrick.myBehaviourType)
                {
                    case Brick.BehaviourType.normal:
						if (myBrick.turnBrick != null)
						{
							ExponeaManager.Instance.AddPerfectTapTurn();
						}
						else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.jump)
						{
							ExponeaManager.Instance.AddPerfectTapJump();
						}
						else if (myBrick.nextBrick.myBehaviourType == Brick.BehaviourType.barrier)
						{
							ExponeaManager.Instance.AddPerfectTapBarrier();
						}
						break;

					case Brick.BehaviourType.teleport:
						if(myBrick.waitForInput) {
							ExponeaManager.Instance.AddPerfectTapTeleport();
						} else {
							ExponeaManager.Instance.AddPerfectTapTurn();
						}
						break;
				}

				placerAnim.showNote = true;
                break;
        }
        factor = 0;
        // The fade in Update starts from the grade color just applied by SetMeshColor.
        fadeFromColor = lastSetColor;
        lightMesh.enabled = true;

        // The placer gets the opaque grade color; the alpha is zeroed only afterwards, so only the
        // light fades to invisible.
        placerAnim.Stop(disableColor);

		disableColor.a = 0;
        PerfectTimeManager.Instance.ShowTapTxt(type);
    }

    public void DisableOnGameOver()
    {
        enabled = false;
        lightMesh.enabled = false;
		// Hide prepares a transparent target and HideImmediately then applies it at once, so the
		// placer ends up hidden without the timed fade.
		placerAnim.Hide();
		trans.gameObject.SetActive(false);
        placerAnim.HideImmediately();
    }

	bool updatePerfectFactor;

	public float currentPerfectFactor;

    void Update()
    {
        if (updatePerfectFactor)
        {
            SetPerfectFactor();
			placerAnim.SetFrame(1-currentPerfectFactor);
        } else if (factor < 1)
        {
            // The fade rate scales with the level's strokeLightSpeed; at 1 the fade takes about
            // 7.5 seconds. Once the alpha falls below 0.01, SetMeshColor hides the mesh.
            factor += Time.deltaTime * 0.133f * LevelManager.Instance.currentLevelInfo.strokeLightSpeed ;
            SetMeshColor(Color.Lerp(fadeFromColor, disableColor, factor));
        } else
        {
            enabled = false;
        }
    }


    /// <summary>
    /// Gives 1 at the starting distance and 0 at the brick centre; farther than the start clamps to
    /// 1. For example, a start of 10 and a distance of 4 give 0.4, so the placer frame is 0.6.
    /// </summary>
    void SetPerfectFactor()
    {
        currentDistance = Vector3.Distance(playerTrans.position, currentBrickCenterPos);
        if (currentDistance > currentMaxDistance)
        {
            currentPerfectFactor = 1;
        }
        else
        {
            currentPerfectFactor = currentDistance / currentMaxDistance;
        }
    }

    void InitMeshInfo()
    {
        // MeshFilter.mesh returns a mesh owned by this renderer, so recoloring does not change
        // other markers. The loop needs the mesh to have one vertex color per vertex.
        mesh = lightMesh.GetComponent<MeshFilter>().mesh;
        colors = new Color[mesh.vertexCount];
        isVertexOpaque = new bool[mesh.vertexCount];

        Color[] meshColors = mesh.colors;

        for (int i = 0; i < mesh.vertexCount; i++)
        {
            isVertexOpaque[i] = meshColors[i].a > 0.1f;
        }
    }

    void SetMeshColor(Color color)
    {
        // A nearly transparent color hides the mesh without rewriting the vertex colors, so
        // lastSetColor keeps the last visible color.
        if (color.a < 0.01f)
        {
            lightMesh.enabled = false;
            return;
        }

        if (!lightMesh.enabled)
        {
            lightMesh.enabled = true;
        }

		lastSetColor = color;

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
            if (!isVertexOpaque[i])
            {
                colors[i].a = 0;
            }
        }
        mesh.colors = colors;
    }
}
