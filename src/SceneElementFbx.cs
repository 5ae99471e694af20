/*
 * Drives a model with legacy Animation clips: Anim, plus optional Idle, Hide and Loop. It
 * registers with the events controller and reacts to game steps by enabling, disabling or playing
 * its activation clip. Between animations it swaps from the skinned renderer to the static mesh
 * renderer, and it can grow its scale from zero in Update.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class SceneElementFbx : SceneElementBase
{
	Animation anim = null;

	public float animSpeed = 1f;

	public int disableGameobjectOnStep = -1; // after this step arrives game object is disabled
	
	public bool disableObjectAtAnimEnds = false;
	
	public int enableGameobjectOnStep = 0;
	public int activateOnStepNo = 0;
	public int delta = 0;

	public bool animScale = false;
	float animScaleFactor = 0;
	public float animScaleSpeed = 1;
	
	Transform trans;
	Vector3 s0;
	Vector3 s1;

	bool dontDisableGameObject = false;

    bool hasIdle = false;

	bool alowToDisableAtInvisible = false;

	private IEnumerator Start()
	{
		trans = transform;
		s0 = Vector3.zero;
		s1 = trans.localScale;
		animScaleFactor = 0;
		enabled = false;
		
		anim = GetComponent<Animation>();
		if( GameTimer.Instance == null ) {
			Invoke("Handle", 1.0f);
		} else {
			Handle();
		}

		// A clip named Anim must exist, because its speed is set without a null check.
		anim["Anim"].speed = animSpeed;

		// ustawiamy idle
		hasIdle = anim["Idle"] != null;
		if( hasIdle )
		{
			// odpalamy idle
			anim.Play("Idle");
		} 
		else if( anim["Hide"] != null )
		{
			// odpalamy hide
			anim.Play("Hide");
		}
		
		// Waits one frame, so the scale reset and deactivation below happen after the Idle or Hide
		// clip has started.
		yield return 0;

		if( animScale )
			trans.localScale = s0;

		// A nonzero enable step keeps the object inactive until that step; otherwise, without
		// Idle, it shows the static mesh.
		if( enableGameobjectOnStep != 0 )
		{
			gameObject.SetActive(false);
		}
		else if( !hasIdle )
		{
			SwapToStaticMesh();
		}
	}

	public override void DisableOnInvisible()
	{
		if (alowToDisableAtInvisible)
			gameObject.SetActive(false);
	}

	public override void Handle()
	{
		unhandled = false;
		if( SceneElementsEventsController.Instance )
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

		// In hard mode no step changes this element.
		if (GameManager.Instance.UseHardMode)
			return;
		
		// The enable, disable and activation checks are independent, so several can fire on the
		// same step, in this order.
		if( enableGameobjectOnStep == stepNo )
		{
			gameObject.SetActive(true);
			if( hasIdle )
			{
				anim.Play("Idle");
			}
			enabled = false;
		}
		
		if( disableGameobjectOnStep == stepNo )
		{
			Unhandle();
			gameObject.SetActive(false);
			enabled = false;
		}
		
		// The activation step is activateOnStepNo plus delta; e.g. 3 and 2 fire on step 5.
		if( activateOnStepNo + delta == stepNo)
		{
			gameObject.SetActive(true);

			if (enableGameobjectOnStep == 0 && !hasIdle )
			{
				SwapToSkinnedMesh();
			}
			
			// Update only drives the scale-in, so it runs only when animScale is set.
			enabled = animScale;	// update aktywny tylko jezeli jest animacja skali
			
			if( hasIdle )
			{
				anim.CrossFade("Anim", 0.25f);
				anim.CrossFadeQueued("Idle", 0.25f);
			}
			else
			{
				anim.Play("Anim");
				StartCoroutine(WaitForAnimation(anim));
			}

			if( anim["Loop"] != null )
                anim.PlayQueued("Loop", QueueMode.CompleteOthers);

			// Only an element that has been activated may be disabled by DisableOnInvisible.
			alowToDisableAtInvisible = true;
		}
		
		// With no disable step set (below 0), the element stops handling steps right after
		// activating.
		if (activateOnStepNo + delta == stepNo && disableGameobjectOnStep < 0)
		{
			// gdy nie ma ustawionego disable step
			Unhandle();
		}
	}
	
	/// <summary>
	/// Polls once per frame until the Animation plays no clip, then deactivates the object or
	/// returns to the static mesh.
	/// </summary>
	IEnumerator WaitForAnimation( Animation animation )
	{
		while (animation.isPlaying)
		{
			yield return null;
		}

		if( disableObjectAtAnimEnds )
			gameObject.SetActive(false);
		else
			SwapToStaticMesh();
	}
	
	void Update()
	{
		if( animScale )
		{
			animScaleFactor = Mathf.Lerp (animScaleFactor, 1, Time.deltaTime * animScaleSpeed);
			trans.localScale = Vector3.Lerp(s0, s1, animScaleFactor);

			if( animScaleFactor >= 1 )
				enabled = false;
		}
	}



	void SwapToSkinnedMesh()
	{
		SkinnedMeshRenderer skinned = GetComponentInChildren<SkinnedMeshRenderer>();
		MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();

		// Both renderers are looked up on this object and its children; if either is missing,
		// nothing changes.
		if( skinned == null || mesh == null )
			return;
		
		skinned.enabled = true;
		mesh.enabled = false;
	}
	
	void SwapToStaticMesh()
	{
		SkinnedMeshRenderer skinned = GetComponentInChildren<SkinnedMeshRenderer>();
		MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();
		
		if( skinned == null || mesh == null )
			return;
		
		skinned.enabled = false;
		mesh.enabled = true;
	}
}
