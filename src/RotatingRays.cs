/*
 * Spins two groups of ray sprites at separate speeds and shows or hides them. Color reads the
 * first sprite and writes to every sprite in both groups. The sprite list is built lazily, because
 * Color may be set while the object is inactive and Awake has not run. Hide deactivates after a
 * 0.3 second delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotatingRays : MonoBehaviour
{
	[SerializeField] private GameObject rayParentA, rayParentB;
	public int rpmA = 60, rpmB = 40;
	public Color Color
	{
		get
		{
			if (raySprites == null)
				Initialize();
			// Throws if the two parents have no SpriteRenderer children.
			return raySprites[0].color;
		}
		set
		{
			if (raySprites == null)
				Initialize();
			for (var i = 0; i < raySprites.Count; i++)
			{
				raySprites[i].color = value;
			}
		}
	}

	private List<SpriteRenderer> raySprites;
	private bool initialized;
	
	private void Initialize()
	{
		if (initialized)
			return;
		initialized = true;
		raySprites = new List<SpriteRenderer>();
		raySprites.AddRange(rayParentA.GetComponentsInChildren<SpriteRenderer>());
		raySprites.AddRange(rayParentB.GetComponentsInChildren<SpriteRenderer>());
	}
	
	private void Awake()
	{
		Initialize();
	}

	public void Show()
	{
		if (gameObject.activeSelf)
			return;
		gameObject.SetActive(true);
		transform.localScale = Vector3.one;
	}

	public void Hide()
	{
		if (!gameObject.activeSelf)
			return;
		LeanTween.delayedCall(0.3f, () =>
		{
			transform.localScale = Vector3.one;
			gameObject.SetActive(false);
		});
	}
	
	private void Update()
	{
		// Multiplying by 6 turns revolutions per minute into degrees per second: 60 rpm gives 360
		// degrees each second.
		rayParentA.transform.Rotate(0, 0, Time.deltaTime * rpmA * 6);
		rayParentB.transform.Rotate(0, 0, Time.deltaTime * rpmB * 6);
	}
}
