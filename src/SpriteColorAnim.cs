/*
 * Awake records the sprite's color and a transparent copy, optionally starts hidden, and disables
 * the component. Show and Hide only re-enable it when the state actually changes. Update eases on
 * unscaled time, so it keeps fading when Time.timeScale is 0. It snaps to the target within 0.05
 * alpha and disables itself, and hiding also turns the renderer off.
 */
using UnityEngine;

/// <summary>
/// Component for animating a sprite colour. Will fade in or out on start.
/// </summary>
public class SpriteColorAnim : MonoBehaviour 
{
	public float speed = 4;
	public bool hideAtAwake;

	SpriteRenderer sr;
	Color c0, c1;
	Color currentColor;

	public bool show;

	void Awake()
	{
		sr = GetComponent<SpriteRenderer>();
		c1 = sr.color;
		c0 = c1;
		c0.a = 0;


		if(hideAtAwake)
		{
			show = false;
			sr.color = c0;
			sr.enabled = false;
		}
		else
			show = true;

		currentColor = sr.color;
		enabled = false;
	}

	public void Show()
	{
		if(show)
			return;

		show = true;
		sr.enabled = true;
		enabled = true;
	}

	public void Hide()
	{
		if(!show)
			return;
		show = false;
		enabled = true;
	}

	void Update () 
	{
		if(show)
			currentColor = Color.Lerp(currentColor, c1, Time.unscaledDeltaTime * speed);
		else
			currentColor = Color.Lerp(currentColor, c0, Time.unscaledDeltaTime * speed);
		sr.color = currentColor;
		if(show)
		{
			if(currentColor.a > 0.95f)
			{
				sr.color = c1;
				enabled = false;
			}
		}
		else
		{
			if(currentColor.a < 0.05f)
			{
				sr.color = c0;
				sr.enabled = false;
				enabled = false;
			}
		}
	}
}
