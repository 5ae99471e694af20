/*
 * Fades a sprite in from transparent to its authored colour on step activateOnStepNo. Start
 * records the colour, zeroes its alpha and deactivates the object. StartAnim reactivates it, and
 * Update advances the factor in one of three ways until it reaches 1.
 */
using UnityEngine;

public class SceneElementSprite : SceneElementBase
{
	public int activateOnStepNo = 0;
	bool dontDisableGameObject = false;
	
	public enum AnimMoveType
	{
		lerp,
		linear,
		useCurveWithLinearSpeed
	}
	public AnimMoveType animMoveType;
	public AnimationCurve alphaCurve;
	
	public float speedShow = 4;
	
	SpriteRenderer sprRend;
	Color c0;
	Color c1;
	float startAnimTime;
	float factor;
	
	#region local methods
	
	void Start()
	{
		sprRend = GetComponent<SpriteRenderer>();
		
		c1 = sprRend.color;
		c0 = c1;
		c0.a = 0;
		sprRend.color = c0;
		
		if( GameTimer.Instance == null ) {
			Invoke("Handle", 1.0f);
		} else {
			Handle();
		}

		factor = 0;

		enabled = false;
		if (!dontDisableGameObject)
				gameObject.SetActive(false);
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
		disableAfterBecameInvisible = true;
	}

	public override void HandleOnStep(int stepNo)
	{
		if (unhandled)
			return;

		if( activateOnStepNo == stepNo)
		{
			StartAnim();
			Unhandle();
		}
	}

	void StartAnim()
	{
		gameObject.SetActive(true);  // aktywuj
		factor = 0;
		startAnimTime = Time.time;
		enabled = true;
	}
	
	void Update()
	{
		if (factor < 1)
		{
			// uaktualniamy czas 
			switch(animMoveType)
			{
				case AnimMoveType.lerp:
					// Aims past 1 so the factor crosses 1 in finite time: at speedShow 4 and 60
					// fps, each frame closes about 6.7% of the gap, so it reaches 1 after roughly
					// 44 frames.
					factor = Mathf.Lerp(factor, 1.05f, speedShow * Time.deltaTime);	
					sprRend.color = Color.Lerp(c0, c1, factor);
					break;
				case AnimMoveType.linear:
					factor += speedShow * Time.deltaTime;
					sprRend.color = Color.Lerp(c0, c1, factor);
					break;
				case AnimMoveType.useCurveWithLinearSpeed:
					factor += speedShow * Time.deltaTime;
					// The curve reshapes the fade, and Color.Lerp clamps its output to the 0–1
					// range.
					sprRend.color = Color.Lerp(c0, c1, alphaCurve.Evaluate(factor));
					break;
			}
		}
	}

	void OnBecameInvisible()
	{
		if (disableAfterBecameInvisible )
			gameObject.SetActive(false);
	}
	
	#endregion
}
