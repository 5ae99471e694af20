/*
 * Plays a one-shot flash. Show snaps the detached copy in transStatic to this object's pose and
 * makes both sprites and the white plane opaque. Update then fades them until all are hidden and
 * the component turns itself off.
 */
using UnityEngine;

public class TeleportEffect : MonoBehaviour 
{
	public Transform transStatic;
	public SpriteRenderer whitePlane;

	private SpriteRenderer rendStatic;
	private Transform trans;
	private SpriteRenderer rend;
	private float speed = 6;
	private Color c0, c1;
	private Color currentColor;
	private float showTime;

	void Start()
	{
		trans = transform;
		rend = GetComponent<SpriteRenderer>();
		rendStatic = transStatic.GetComponent<SpriteRenderer>();
		c0 = new Color(1, 1, 1, 0);
		c1 = new Color(1, 1, 1, 1);

		// Detaching keeps the copy at the world pose Show gives it while this object moves on.
		transStatic.parent = null;

		rend.enabled = false;
		rendStatic.enabled = false;
		whitePlane.enabled = false;
		enabled = false;
	}

	void Update()
	{
		if (showTime + 0.1 > Time.time)
		{
			return;
		}

		// After a 0.1 s hold, alpha loses a fraction Time.deltaTime*6 of itself each frame; at 60
		// fps that multiplies it by 0.9, so it falls under 0.05 after 29 frames.
		currentColor = Color.Lerp(currentColor, c0, Time.deltaTime * speed);
		rend.color = currentColor;
		rendStatic.color = currentColor;
		whitePlane.color = Color.Lerp(currentColor, c0, 0.33f);

		if (currentColor.a < 0.05f)
		{
			rend.enabled = false;			
			rendStatic.enabled = false;
			whitePlane.enabled = false;
			enabled = false;
		}
	}

	public void Show()
	{
		if (!Settings.Instance.debugEnabledEffects)
		{
			return;
		}

		showTime = Time.time;

		transStatic.position = trans.position;
		transStatic.rotation = trans.rotation;

		currentColor = c1;
		rend.color = currentColor;
		rendStatic.color = currentColor;
		whitePlane.color = Color.Lerp(currentColor, c0, 0.33f);

		rend.enabled = true;
		rendStatic.enabled = true;
		whitePlane.enabled = true;
		enabled = true;
	}
}
