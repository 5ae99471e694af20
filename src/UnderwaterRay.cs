/*
 * Makes an object drift sideways and pulse in size. Every fourth game step picks a random speed,
 * an x target within 1.5 of the start and a uniform scale of 1 to 1.5, and Update moves toward
 * them.
 */
using System;
using UnityEngine;

public class UnderwaterRay : MonoBehaviour 
{
	private Transform trans;
	private Vector3 startPos;
	private Vector3 targetPos;
	private Vector3 targetScale;
	private float speed = 1;

	void Start () 
	{
		trans = transform;
		startPos = trans.position;
		targetPos = startPos;
		targetScale = trans.localScale;

		if (GameTimer.Instance)
		{
			Handle();
		}
		else
		{
			// Subscribes once after a 1 s delay if GameTimer is not yet present.
			Invoke("Handle", 1);
		}
	}

	private void Handle()
	{
		GameTimer.Instance.OnStep += HandleStep;
	}

	void OnDestroy()
	{
		if (GameTimer.Instance)
		{
			GameTimer.Instance.OnStep -= HandleStep;
		}
	}

	private void HandleStep(int stepNo)
	{
		if (stepNo % 4 == 0)
		{
			NextMove();
		}
	}

	private void NextMove()
	{
		speed = UnityEngine.Random.Range(0.5f, 1.5f);
		targetPos.x = UnityEngine.Random.Range(startPos.x - 1.5f, startPos.x + 1.5f);
		targetScale = UnityEngine.Random.Range(1, 1.5f) * Vector3.one;
	}

	void Update () 
	{
		trans.position = Vector3.MoveTowards(trans.position, targetPos, Time.deltaTime * speed);
		trans.localScale = Vector3.Lerp(trans.localScale, targetScale, Time.deltaTime * speed);
	}
}
