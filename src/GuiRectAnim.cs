/*
 * Slides a RectTransform between its authored local position and a hidden position that is either
 * off the canvas edge or a custom offset. Awake records the shown position, derives the hidden
 * one, and can start the element hidden or sliding in. Show and Hide set the target and enable the
 * component; Update lerps localPosition until it is within 0.03 units, then snaps, restores the
 * Button on show, optionally deactivates the object on hide, and runs the stored callback. Show,
 * ShowImmediately, Hide and HideImmediately also pass the change to relatedImageAnims and
 * relatedGameObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Elements that animate in and out; onComplete, when given, is meant to run once the animation
/// ends.
/// </summary>
public interface IShowable {
	void Show(System.Action onComplete=null);

	void Hide(System.Action onComplete=null);
}

public class GuiRectAnim : MonoBehaviour, IShowable
{
	
	public enum AnimDirection
	{
		up,	
		down,
		right,
		left,
		custom
	};

	public GuiRectAnim.AnimDirection myDirection;
	public float speed = 0.5f;
	public float zakladka = 0.01f;

	/// <summary>
	/// True until the first Show, which recomputes the hidden position and jumps there, so the
	/// first show always slides in from hidden wherever the object currently sits.
	/// </summary>
	bool fixFirstShow = true;

	/// <summary>
	/// For the custom direction this is the authored offset from shown to hidden; for the other
	/// directions UpdateHidePos overwrites it.
	/// </summary>
	public Vector2 hideOrDeltaPos = new Vector2(0f,0f);

	public bool hideImmediatelyAtAwake = false;
	public bool showShowAnimAtAwake = false;
	public bool disableObjectOnHide = false;

	Vector3 showPosLocal;
	Vector3 hidePosLocal;

    Vector3 showPos;
    Vector3 hidePos;

	public bool show = false;
	RectTransform trans;
    RectTransform canvasRect;

    float animStartTime = 0f;
    float deltaTime = 0f;

    public bool DEBUG = false;

	/// <summary>
	/// When set, no method here touches the Button's interactable flag.
	/// </summary>
	[HideInInspector]public bool dontChangeButton = false;

	Button myButton = null;
	Action onCompleteAction = null;

    public GuiImageAnim[] relatedImageAnims;
    public GameObject[] relatedGameObjects;
	
    bool awaked = false;

	void Awake()
	{
		if (DEBUG)
			Debug.LogError ("Awake! awaked = " + awaked);
		
		if(awaked)
			return;

		myButton = GetComponent<Button>();

        Canvas canvas = GetComponentInParent<Canvas>();

        // Without a parent Canvas the object deactivates and awaked stays false, so the next Show
        // or Hide runs Awake again.
        if (canvas == null)
        {
            gameObject.SetActive(false);
            Debug.LogError("canvas==null " + name);
            return;
        }

        canvasRect = canvas.GetComponent<RectTransform>();

        awaked = true;

        trans = GetComponent<RectTransform>();
        showPosLocal = trans.localPosition;

        hidePos = showPosLocal + (Vector3)hideOrDeltaPos;
        hidePos.z = showPosLocal.z;

		if(DEBUG)
			Debug.LogError ("!!!!!!!!!!!! this.enabled = false; trans.localPosition = "+trans.localPosition + " >>>> name = "+name);

		// Places the element at the hidden position and starts a slide-in; Show itself also jumps
		// to hidden because this is its first call.
		if(showShowAnimAtAwake)
		{
            UpdateHidePos();
			trans.localPosition = hidePos;
			Show();
		}

		hidePosLocal = hidePos;

		if(hideImmediatelyAtAwake)
		{
            UpdateHidePos();
			show = false;
            trans.localPosition = hidePosLocal;

			if(disableObjectOnHide)
				gameObject.SetActive(false);
		}

        // Update stays enabled only if Show ran above; if both flags are set, the hide branch
        // wins, show is false and nothing animates.
        enabled = show;

        if (DEBUG)
            Debug.LogError("END Start");
	}

	/// <summary>
	/// For up, down, left and right the hidden offset is canvas size times (0.5 + zakladka) plus
	/// this rect's size times (0.5 + zakladka): with canvas height 1920, rect height 200 and
	/// zakladka 0.01, up gives 979.2 + 102 = 1081.2. Sizes are read on each call, so canvas changes
	/// apply at the next Hide or first Show. Custom returns early and keeps the hidden position set
	/// in Awake.
	/// </summary>
	void UpdateHidePos()
	{
        if (myDirection == AnimDirection.custom)
            return;


        hideOrDeltaPos.x = 0f;
        hideOrDeltaPos.y = 0f;

        switch (myDirection)
        {
            case AnimDirection.up:
                hideOrDeltaPos.y = canvasRect.rect.height * (0.5f + zakladka) + trans.rect.height * (0.5f + zakladka);
                break;

            case AnimDirection.down:
                hideOrDeltaPos.y = -canvasRect.rect.height * (0.5f + zakladka) - trans.rect.height * (0.5f + zakladka);
                break;

            case AnimDirection.left:
                hideOrDeltaPos.x = -canvasRect.rect.width * (0.5f + zakladka) - trans.rect.width * (0.5f + zakladka);
                break;

            case AnimDirection.right:
                hideOrDeltaPos.x = canvasRect.rect.width * (0.5f + zakladka) + trans.rect.width * (0.5f + zakladka);
                break;
        }

        //pozycja schowana
        hidePos = showPosLocal + (Vector3)hideOrDeltaPos;
        hidePosLocal = hidePos;
	}

	/// <summary>
	/// Hide starts the slide and clears the stored callback; the lines below snap to hidden and
	/// disable Update, so no callback runs.
	/// </summary>
	public void HideImmediately()
	{
		if(DEBUG)
			Debug.LogError ("GuiAnim: HideImmediately() >>>> name = "+name);

        if (myButton && !dontChangeButton)
            myButton.interactable = false;

        Hide();

        trans.localPosition = hidePosLocal;
        enabled = false;

        if (disableObjectOnHide)
            gameObject.SetActive(false);

		if(relatedImageAnims != null)
			for (int i = 0; i < relatedImageAnims.Length; i++) 
			{
				relatedImageAnims[i].Hide();
			}

		if(relatedGameObjects != null)
			for (int i = 0; i < relatedGameObjects.Length; i++) 
			{
				relatedGameObjects[i].SetActive(false);
			}
	}

    /// <summary>
    /// Shifts both stored targets together with the transform so a running slide stays consistent;
    /// before Awake only the transform moves, and Awake later records the moved position.
    /// </summary>
    public void EditPositions(Vector3 del)
    {
		if(DEBUG)
			Debug.LogError ("GuiAnim: EditPositions() >>>> name = "+name);

		if(awaked)
		{
            showPosLocal += del;
            hidePosLocal += del;
        }

		base.transform.Translate(del);
    }

	/// <summary>
	/// Moves only the hidden target; for non-custom directions the next UpdateHidePos, on Hide or
	/// the first Show, replaces this change.
	/// </summary>
	public void EditHideDeltaPosition(Vector2 del)
	{
        if (DEBUG)
            Debug.LogError("GuiAnim: EditHideDeltaPosition() >>>> name = " + name);
        
        hideOrDeltaPos += del;
        hidePosLocal += (Vector3)del;
    }

	public void Show(Action onComplete = null)
	{
		if (!awaked)
        {
			Awake();
        }

        if (DEBUG)
            Debug.LogError("GuiAnim: Show(); show = " + show + " >>>> name = " + name + ", gameObject.activeSelf = " + gameObject.activeSelf + ", gameObject.activeInHierarchy = " + gameObject.activeInHierarchy);

        if (fixFirstShow)
        {
            fixFirstShow = false;

            UpdateHidePos();

            show = false;
            trans.localPosition = hidePos;
        }

		// If already showing or sliding in, the call returns and its onComplete is dropped.
		if(show)
			return;

		// The Button stays non-interactive while sliding; Update turns it back on when the slide
		// ends.
		if(myButton && !dontChangeButton)
			myButton.interactable = false;
		
		animStartTime = Time.realtimeSinceStartup;
		show = true;
		enabled = true;

		if(disableObjectOnHide)
			gameObject.SetActive(true);

		if(relatedImageAnims != null)
			for (int i = 0; i < relatedImageAnims.Length; i++) 
			{
				relatedImageAnims[i].Show();
			}

		if(relatedGameObjects != null)
			for (int i = 0; i < relatedGameObjects.Length; i++) 
			{
				relatedGameObjects[i].SetActive(true);
			}

		// Stored after the cascade; a later Hide replaces it, so only the latest request's
		// callback runs.
		onCompleteAction = onComplete;
		
        if (DEBUG)
            Debug.LogError("GuiAnim: Show() END; gameObject.activeSelf = " + gameObject.activeSelf + ". this.enabled = " + enabled);
    }

    /// <summary>
    /// Snaps to the shown position without touching enabled. If a slide is still running, the next
    /// Update finds the position already on target, disables itself and runs whatever callback was
    /// stored.
    /// </summary>
    public void ShowImmediately()
    {
        if (DEBUG)
                Debug.LogError("GuiAnim: ShowWithoutAnim() >>>> name = " + name);
        
        if (myButton && !dontChangeButton)
            myButton.interactable = true;

        show = true;
        trans.localPosition = showPosLocal;

		if(disableObjectOnHide)
			gameObject.SetActive(true);

		if(relatedImageAnims != null)
			for (int i = 0; i < relatedImageAnims.Length; i++) 
			{
				relatedImageAnims[i].Show();
			}

		if(relatedGameObjects != null)
			for (int i = 0; i < relatedGameObjects.Length; i++) 
			{
				relatedGameObjects[i].SetActive(true);
			}
    }

    public void Hide(Action onComplete = null)
	{
		if(!awaked)
			Awake();
		
		if(relatedImageAnims != null)
			for (int i = 0; i < relatedImageAnims.Length; i++) 
			{
				relatedImageAnims[i].Hide();
			}
		
		if(relatedGameObjects != null)
			for (int i = 0; i < relatedGameObjects.Length; i++) 
			{
				relatedGameObjects[i].SetActive(false);
			}
		
		if(myButton && !dontChangeButton)
			myButton.interactable = false;

        // Recomputed on each hide, so a resized canvas moves the hidden target.
        UpdateHidePos();
		
		if(DEBUG)
			Debug.LogError ("GuiAnim: Hide() >>>> name = "+name);

        animStartTime = Time.realtimeSinceStartup;
		show = false;
		enabled = true;
		
		onCompleteAction = onComplete;
	}

	void Update () 
	{
		deltaTime = Time.realtimeSinceStartup - animStartTime;
			
		if(show)
		{
            // The factor is elapsed real seconds times speed, and each step starts from the
            // current position, so the motion eases out; with speed 0.5 the factor reaches 1 after
            // two seconds and lands on the target.
            if (Vector3.Distance(trans.localPosition, showPosLocal) > 0.03f)
			{
                trans.localPosition = Vector3.Lerp(trans.localPosition, showPosLocal, deltaTime * speed);
			}
			else
			{
                trans.localPosition = showPosLocal;
				enabled = false;

				if(myButton && !dontChangeButton)
					myButton.interactable = true;

				if(DEBUG)
					Debug.LogError ("1 this.enabled = false; trans.localPosition = "+trans.localPosition + " >>>> name = "+name);

				// Runs after enabled is cleared, so a Show or Hide called from the callback
				// re-enables Update for the new animation.
				if(onCompleteAction != null)
					onCompleteAction();
			}

		}
		else
		{
            if (Vector3.Distance(trans.localPosition, hidePosLocal) > 0.03f)
			{
                trans.localPosition = Vector3.Lerp(trans.localPosition, hidePosLocal, deltaTime * speed);
			}
			else
            {
                trans.localPosition = hidePosLocal;
                enabled = false;

                if(DEBUG)
                	Debug.LogError ("2 this.enabled = false; trans.localPosition = "+trans.localPosition + ", showPosLocal = "+showPosLocal + " >>>> name = "+name);

                if (disableObjectOnHide)
                    gameObject.SetActive(false);

                if (onCompleteAction != null)
                    onCompleteAction();
			}
		
		}
	}
}
