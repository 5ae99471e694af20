/*
 * Starts a constant spin once a step at or past sctivateOnStepNo arrives, rotating by rotVelocity
 * degrees per second around local axes every frame after that. If GameTimer is missing,
 * registration with the events controller is retried after one second.
 */
using UnityEngine;

public class SceneElementRotate : SceneElementBase
{
	public int sctivateOnStepNo = 0; 	// od którego kroku planszy ma się uaktywnić
	
	public Vector3 rotVelocity;
	
	Transform trans = null;
	bool move = false;

	private void Start()
	{
		trans = transform;
		move = false;
		if (GameTimer.Instance == null)
		{
			Invoke("Handle", 1.0f);
		}
		else
		{
			Handle();
		}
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
		if (unhandled)
			return;

		// Uses less-than-or-equal, so a late registration still starts; Unhandle means it triggers
		// once.
		if (sctivateOnStepNo <= stepNo)
		{
			StartAnim();
			Unhandle();
		}
	}
	
	void StartAnim()
	{
		move = true;
	}

	void Update()
	{
		if (move)
		{
			trans.Rotate(rotVelocity * Time.deltaTime);
		}
	}
}
