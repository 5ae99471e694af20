/*
 * Scene object that registers with SceneElementsEventsController and deactivates its whole
 * GameObject when the game step equals disableWholeGameObjectOnStepNo. Registration is delayed one
 * second when no GameTimer exists yet, and the component disables itself after Start because it
 * needs no per-frame update.
 */
using UnityEngine;

public class SceneObject : SceneElementBase
{
    public int disableWholeGameObjectOnStepNo = -1;

    bool dontDisableGameObject = false;

    Transform trans;

    void Start()
    {
        trans = transform;

        if (GameTimer.Instance == null)
        {
            Invoke("Handle", 1f);
        }
        else
        {
            Handle();
        }

        this.enabled = false;
    }

    public override void DisableOnInvisible()
    {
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
        // Once unhandled, the object ignores step events.
        if (unhandled)
        {
            return;
        }
        if (disableWholeGameObjectOnStepNo == stepNo)
        {
            gameObject.SetActive(false);
        }
    }
}
