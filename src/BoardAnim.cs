/*
 * Shows and hides one menu board by running its panel, button and dimmer animations together. It
 * fires onShow or onHide only when the visible state changes. With disableObjectOnHide, Hide
 * starts a coroutine that waits for every animation to stop and then deactivates the object,
 * unless Show was called in the meantime.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class BoardAnim : MonoBehaviour
{
	public GuiRectAnim[] panels = new GuiRectAnim[0];		// the board's texts and panels
	public GuiRectAnim[] controls = new GuiRectAnim[0];	// the board's buttons
	public GuiImageAnim[] dimmers = new GuiImageAnim[0];	// background dimmers behind the board

	public bool disableObjectOnHide = false;

	public UnityEvent onShow = new UnityEvent();
	public UnityEvent onHide = new UnityEvent();

	[HideInInspector]
	public bool show = false;

	public void Show()
	{
		gameObject.SetActive(true);

		for (int i = 0; i < panels.Length; i++)
		{
			panels[i].Show();
		}
		for (int i = 0; i < controls.Length; i++)
		{
			controls[i].Show();
		}
		for (int i = 0; i < dimmers.Length; i++)
		{
			dimmers[i].Show();
		}

		// Calling Show on a board that is already shown replays its animations but does not fire
		// onShow again.
		if (!show)
		{
			show = true;
			onShow.Invoke();
		}
	}

	public void Hide()
	{
		HideWithoutDimmers();

		for (int i = 0; i < dimmers.Length; i++)
		{
			dimmers[i].Hide();
		}

		if (show)
		{
			show = false;
			onHide.Invoke();
		}

		if (disableObjectOnHide && gameObject.activeInHierarchy)
		{
			StopCoroutine("DisableAfterHideAnims");
			StartCoroutine("DisableAfterHideAnims");
		}
	}

	public void HideControls()
	{
		for (int i = 0; i < controls.Length; i++)
		{
			controls[i].Hide();
		}
	}

	public void HideWithoutDimmers()
	{
		for (int i = 0; i < panels.Length; i++)
		{
			panels[i].Hide();
		}
		HideControls();
	}

	IEnumerator DisableAfterHideAnims()
	{
		while (IsRunning(panels) || IsRunning(controls) || IsRunning(dimmers))
		{
			yield return null;
		}

		if (!show)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// An animation counts as running while its component is enabled and its object is active in
	/// the hierarchy.
	/// </summary>
	bool IsRunning(MonoBehaviour[] anims)
	{
		for (int i = 0; i < anims.Length; i++)
		{
			if (anims[i].enabled && anims[i].gameObject.activeInHierarchy)
			{
				return true;
			}
		}
		return false;
	}
}
