/*
 * Shows a 3D renderer, then swaps to a sprite once the animation factor reaches a trigger value.
 * Scale and alpha follow curves over the factor, and the object can also move in world space. The
 * element finishes and deactivates when a curve ends near zero at factor 1.
 */
using UnityEngine;

[SelectionBase]
public class SceneFbxAndSpriteElement : SceneElementBase
{
	public int showOnStepNo = 0;
	public int sctivateOnStepNo = 0;

	public SpriteRenderer mySprite;
	public Renderer fbxRenderer;
	public float triggerToDisableFbxRendererAndEnableSprite;
	
	public float speed;
	
	public bool useAnimScale = false;
    public AnimationCurve scaleCurve;

	public bool useAnimAlpha = false;
	public AnimationCurve alphaCurve;
	
	public bool move = false;
	public Vector3 moveVector;
	
	Transform trans = null;
	Vector3 scale1;
	
	float startAnimTime;
	float factor;

	Color tmpColor;
	
	#region mono

	private void Start()
	{
		trans = transform;
		scale1 = trans.localScale;
		
		mySprite.enabled = false;
		// A positive show step hides the model until that step arrives.
		if( showOnStepNo > 0 )
			fbxRenderer.enabled = false;
		
		if( GameTimer.Instance == null ) {
			Invoke("Handle", 1.0f);
		} else {
			Handle();
		}

		factor = 0;
		enabled = false;
	}
	
	public override void DisableOnInvisible()
	{
		gameObject.SetActive(false);
	}

	public override void Handle()
	{
		unhandled = false;
		SceneElementsEventsController.Instance.AddElement(this);
	}

	public override void Unhandle()
	{
		unhandled = true;
	}

	public override void HandleOnStep(int stepNo)
	{
		if( unhandled )
			return;
		
		// The show step takes precedence, so if it equals the activation step the animation never
		// starts.
		if( showOnStepNo == stepNo )
		{
			mySprite.enabled = false;
			fbxRenderer.enabled = true;
		}
		else if( sctivateOnStepNo == stepNo)
		{
			StartAnim();
			Unhandle();
		}
	}
	
	void StartAnim()
	{
		// A trigger of 0 or less swaps to the sprite at once.
		if( triggerToDisableFbxRendererAndEnableSprite <= 0 )
		{
			fbxRenderer.enabled = false;
			mySprite.enabled = true;
		}
		factor = 0;
		startAnimTime = Time.time;
		enabled = true;
	}
	
	void Update()
	{
		if (factor < 1)
		{
			// Eases toward 1.01 so the factor passes 1; e.g. speed 5 at a 0.02 s frame moves it
			// from 0 to 0.101.
			factor = Mathf.Lerp(factor, 1.01f, speed * Time.deltaTime);
			UpdateParticle();
		}
		else 
		{
			if (!disableAfterBecameInvisible )
				disableAfterBecameInvisible = true;

			// Keeps Update running after the animation ends when the object must keep moving.
			if( !move )
				enabled = false;
		}
		
		if( move )
			UpdateMove();
	}
	
	#endregion
	
	#region private
	
	void UpdateParticle()
	{		
		if( useAnimScale )
			UpdateScale();

		UpdateCurrentSprite();
		if( useAnimAlpha )
			UpdateCurrentSpriteAlpha();
		
	}
	
	void UpdateMove()
	{
		trans.Translate(moveVector * Time.deltaTime, Space.World);		
	}
	
	void UpdateScale()
	{
		trans.localScale = scale1 * scaleCurve.Evaluate(factor);
		
		// Ends the element once the scale curve leaves the x scale below 0.01 at the end.
		if( factor >= 1 )
			if (trans.localScale.x < 0.01f)
			{
				Unhandle();
				gameObject.SetActive(false);
			}
	}
	
	void UpdateCurrentSpriteAlpha()
	{
		tmpColor = mySprite.color;
		tmpColor.a = alphaCurve.Evaluate( factor );
		mySprite.color = tmpColor;
		if( factor >= 1 )
			if (tmpColor.a < 0.01f)
			{
				Unhandle();
				gameObject.SetActive(false);
			}
	}
	
	void UpdateCurrentSprite()
	{
		// Example: a trigger of 0.5 swaps from the model to the sprite on the first frame the
		// factor reaches 0.5.
		if( fbxRenderer.enabled && factor > 0 &&  factor >= triggerToDisableFbxRendererAndEnableSprite)
		{
			mySprite.enabled = true;
			fbxRenderer.enabled = false;
		}
	}
	#endregion
}
