/*
 * Fades a UI Image between its original color and that same color at zero alpha, and switches an
 * optional Button's interactability and the Image itself on or off to match. Show and Hide record
 * a start time and enable the component, so Update lerps the color each frame until alpha is
 * within 0.03 of the target, then snaps to it and disables itself. ShowWithoutAnim and
 * HideImmediately set the end state directly. Awake captures the starting color once, and the
 * public methods call it themselves when the awaked flag is still false, so they work before Unity
 * has run it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiImageAnim : MonoBehaviour
{
	public float speed = 0.5f;
	public float zakladka = 0.01f;

	public bool hideImmediatelyAtAwake = false;
	public bool disableObjectOnHide = false;

	public bool show = false;
	float animStartTime = 0f;
	float deltaTime = 0f;
    Image image = null;
	Button button = null;

    Color showColor = Color.white;
    Color hideColor = Color.white;

	bool awaked = false;

	public bool debug = false;

	void Awake()
	{
		if (awaked)
			return;

		image = GetComponent<Image>();
		button = GetComponent<Button>();

		awaked = true;

		showColor = image.color;
		// hideColor keeps the RGB of showColor, so a fade only ever changes alpha.
		hideColor = showColor;
		hideColor.a = 0f;

		if(hideImmediatelyAtAwake)
		{
            image.color = hideColor;

			if(button)
				button.interactable = false;

			enabled = false;

			if(disableObjectOnHide)
				gameObject.SetActive(false);

			image.enabled = false;
		}

		// Always left disabled here, whichever branch ran; Update only runs after Show or Hide
		// enables the component.
		enabled = false;
	}

	/// <summary>
	/// Replaces both targets and applies the one matching the current state at once; a fade in
	/// progress then continues toward the new target.
	/// </summary>
	public void SetColor(Color newShowColor)
	{
		showColor = newShowColor;
		hideColor = showColor;
		hideColor.a = 0f;

		if(show)
			image.color = showColor;
		else
			image.color = hideColor;
	}
	
	public void Show()
	{
		if (debug)
			Debug.LogError ("Show() > > > " + name + " ; awaked = " + awaked + ", show = " + show);
		
		if (!awaked)
			Awake ();
		
		if(button)
			button.interactable = true;
		
		animStartTime = Time.realtimeSinceStartup;
		show = true;
		enabled = true;
		image.enabled = true;
		
		if(disableObjectOnHide)
			gameObject.SetActive(true);
	}

    public void ShowWithoutAnim()
    {
        if (!awaked)
            Awake();

        if (button)
            button.interactable = true;

        show = true;
        image.color = showColor;
        image.enabled = true;

        if (disableObjectOnHide)
            gameObject.SetActive(true);
    }

	public void Hide()
	{
		if(!awaked)
			Awake();

		if(button)
			button.interactable = false;
		
		animStartTime = Time.realtimeSinceStartup;
		show = false;
		enabled = true;
	}

	public void HideImmediately()
	{
		if(!awaked)
			Awake();
		
		if(button)
			button.interactable = false;

		show = false;

        image.color = hideColor;
		image.enabled = false;
		enabled = false;

		if(disableObjectOnHide)
			gameObject.SetActive(false);
	}

	void Update () 
	{
		deltaTime = Time.realtimeSinceStartup - animStartTime;
		
		if(debug)
            Debug.LogError("show = " + show + ", image.color.a = " + image.color.a);

		if(show)
		{
            // The lerp factor is elapsed real time times speed, so it grows every frame: with
            // speed 0.5 it reaches 1 after two seconds, where Color.Lerp returns the target.
            // realtimeSinceStartup is not scaled by timeScale, so fades still advance when the
            // game is paused that way.
            if (Mathf.Abs(showColor.a - image.color.a) > 0.03f)
			{
                image.color = Color.Lerp(image.color, showColor, deltaTime * speed);
			}
			else
			{
                image.color = showColor;

				if(button)
					button.interactable = true;

				enabled = false;
			}
		}
		else
		{
            if (Mathf.Abs(hideColor.a - image.color.a) > 0.03f)
			{
                image.color = Color.Lerp(image.color, hideColor, deltaTime * speed);
			}
			else
			{
                image.color = hideColor;
				// A finished hide also disables the Image, matching the end state of
				// HideImmediately.
				image.enabled = false;

				if(button)
					button.interactable = false;

				enabled = false;

				if(disableObjectOnHide)
					gameObject.SetActive(false);
			}
		}
	}//Update
}
