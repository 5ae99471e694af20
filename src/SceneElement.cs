using UnityEngine;

/// <summary>
/// Moves and scales into place on its activation step, and can animate out a set number of steps
/// later.
/// </summary>
public class SceneElement : SceneElementBase
{
	#region local classes

	public int sctivateOnStepNo = 0; 	// przy którym kroku planszy ma się uaktywnić
	/// <summary>
	/// The hide step is sctivateOnStepNo + deactivateAfterSteps, e.g. 3 + 5 = step 8.
	/// </summary>
	public int deactivateAfterSteps = 0; 	// ile kroków po aktywacji ma się wyłączyć
	public int disableWholeGameObjectOnStepNo = -1;
	
	public enum AnimMoveType
	{
		lerp,
		linear,
	}
	public AnimMoveType animMoveType;


	// pokaż
	public bool animShow = true;
	public float speedShow = 4;
	// schowaj
	public bool animHide = true;
	public float speedHide = 1;
	// skaluj
	public bool animScale = true;
	bool dontDisableGameObject = false;

	public Vector3 deltaShowPos;		// o jaką wieksza/nizsza ma być pozycja początkowa animacji
	public Vector3 deltaHidePos;

	Vector3 pos0;	// start
	Vector3 pos1;	// destination

	Vector3 pos0hide;	// start
	Vector3 pos1hide;	// destination


	Vector3 scale0;
	Vector3 scale1;


	Transform trans = null;
	float startAnimTime;
	float factor;

	#endregion

	#region mono

	void Start()
	{
		trans = transform;
		// Without a GameTimer yet, registration is delayed by one second.
		if( GameTimer.Instance == null ) {
			Invoke("Handle", 1.0f);
		} else {
			Handle();
		}

		
		factor = 0;
		
		// pokaż 
		pos1 = trans.position;
		if( animShow ) 
		{
			// przesuń natychmiast
			pos0 = pos1 + deltaShowPos;
			// factor is 0 here, so the element snaps to the offset start position.
			UpdatePosition();

		} else {
			pos0 = pos1;
			dontDisableGameObject = true;
		}

		if( animHide ) 
		{
			pos0hide = pos1 + deltaHidePos;
			UpdatePosition();
		}

		// skaluj
		if( animScale ) 
		{
			scale0 = Vector3.zero;
			scale1 = trans.localScale;
			// Starts at zero scale and grows to its authored scale.
			trans.localScale = scale0;
			UpdateScale();			
		}

		
		enabled = false;
		// Stays active at rest only when there is no show animation.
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
		if( unhandled )
			return;
		
		
		if( sctivateOnStepNo == stepNo)
		{
			if( animShow )
			{
				StartAnim();
			}
			if( !animHide )
			{
				// nie ma animacji znikania - kończymy pracę elementu
				Unhandle();
			}
		}
		
		
		// With deactivateAfterSteps 0 this also matches the activation step, and the hide
		// overrides the show. Hiding reuses speedShow; when speedHide is 0 it drops to a third,
		// e.g. 4 becomes 1.32.
		if( sctivateOnStepNo + deactivateAfterSteps == stepNo)
		{
			// wylacz element po danej ilości kroków
			if (speedHide == 0)
				speedShow *= 0.33f;
			else
				speedShow = speedHide;
			animShow = false;
			dontDisableGameObject = false;
			// aktualna pozycja elementu traktowana jako pozycja startowa animacji ukrywania
			pos1hide = trans.position;			
			StartAnim();

			// kończymy pracę elementu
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
					// Easing toward 1.05 rather than 1 lets factor actually pass 1 and end the
					// animation.
					factor = Mathf.Lerp(factor, 1.05f, speedShow * Time.deltaTime);	
					break;
				case AnimMoveType.linear:
					// At speedShow 4 this takes 0.25 seconds.
					factor += speedShow * Time.deltaTime;
					break;
			}

			if( animShow )
			{
				UpdatePosition();
				if( animScale )
					UpdateScale();
			}
			else if( animHide )
			{
				UpdatePositionDeactivate();
				if( animScale )
					UpdateScale();
			}

		}
		else 
		{
			// faktor wykroczył poza 1 - wyłączamy element jeżeli nie trzeba go pokazać
			if( !animShow && animHide)
			{
				// Reached only after a hide, which cleared dontDisableGameObject, so the object is
				// deactivated.
				if (!dontDisableGameObject)
					gameObject.SetActive(false);
			}
			else
				enabled = false;
		}
	}


	void UpdatePosition()
	{
		// animacja po drodze
		trans.position = Vector3.Lerp(pos0, pos1, factor);
	}

	void UpdatePositionDeactivate()
	{
		// animacja znikania 
		trans.position = Vector3.Lerp(pos1hide, pos0hide, factor);
	}

	void UpdateScale()
	{
		//animacja skalowania
		if( animShow )
		{
			trans.localScale = Vector3.Lerp(scale0, scale1, factor);
		}
		else if( animHide )
		{
			// Shrinks from the authored scale to zero as factor goes from 0 to 1.
			trans.localScale = Vector3.Lerp(scale0, scale1, 1 - factor);
		}
	}

	void OnBecameInvisible()
	{
		// Only after Unhandle has set the flag.
		if( disableAfterBecameInvisible)
			gameObject.SetActive(false);
	}
	
	#endregion
}
