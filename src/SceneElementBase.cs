/*
 * Shared contract through which the events controller drives scene elements on each numbered game
 * step.
 */
using UnityEngine;

public abstract class SceneElementBase : MonoBehaviour
{
	public bool disableAfterBecameInvisible = false;

	protected bool unhandled;
	
	public abstract void Handle();
	public abstract void Unhandle();
	public abstract void HandleOnStep(int stepNo);
	public abstract void DisableOnInvisible();
}
