/*
 * Plays the kraken animation and, unless disableKrakenScene is set, a sequence where a separate
 * ball follows the animated target ball while the player's renderer is hidden. HidePlayerBall
 * swaps the player for that ball and enables Update, which eases the ball toward its target with a
 * rising lerp speed. At step switchPlayerOnBrickID the target shifts to the player's position,
 * after which the player shows again and the kraken is hidden. With disableKrakenScene set, Play
 * only runs the short clip and hides the kraken after 4 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KrakenCutScene : MonoBehaviour
{
	public Transform targetBallFromAnim;
	public Transform playerInterpolatedBall;
	private float currentInterpolationLerpSpeed;

	public float offsetPlayTime;
	public float offsetSwitchBallToPlayer;
	public bool disableKrakenScene = true;

	private Transform currentTargetTrans;

	public float targetInterpolationLerpSpeed = 12;
	public float startInterpolationLerpSpeed = 4;

	/// <summary>
	/// The lerp speed grows by half a unit per second, so going from 4 to 12 takes 16 seconds.
	/// </summary>
	private float interpolationLerpSpeedIncrementSpeedFactor = 1/2f;

	public float yTrigger = 42f;
	public float animSpeed = 1;
	public float switchTargetFactorSpeed = 3;

	private Animation anim;

	public GameObject krakenObj;

	public int switchPlayerOnBrickID = 120;
	private float startTime;
	private Vector3 targetPos;
	private float targetPosFactor;


	void Start()
	{

		anim = GetComponent<Animation>();
		anim["Anim"].speed = animSpeed;
		if(disableKrakenScene)
		{
			targetBallFromAnim.gameObject.SetActive(false);
			playerInterpolatedBall.gameObject.SetActive(false);
		}
		else
		{
			currentTargetTrans = targetBallFromAnim;
			targetBallFromAnim.gameObject.SetActive(false);
			playerInterpolatedBall.gameObject.SetActive(false);
			// The bool cast uses Unity's object test, so a destroyed timer counts as missing.
			if((bool)GameTimer.Instance)
				GameTimer.Instance.OnStep += HandleOnStep;
		}
		// Update stays off until HidePlayerBall enables it, because it needs the interpolated ball
		// to be active.
		this.enabled = false;
	}

	private  void OnDestroy()
	{
		if((bool)GameTimer.Instance)
			GameTimer.Instance.OnStep -= HandleOnStep;
	}

	void HandleOnStep(int step)
	{
		if(step == switchPlayerOnBrickID)
			SwitchPlayerNow();
	}

	public void Play()
	{
		// The short clip runs only in disabled-scene mode and outside hard mode.
		if(disableKrakenScene && !GameManager.Instance.UseHardMode)
		{
			anim.Play("Anim");
			StartCoroutine (DisableKrakenObject(4f));
		}
	}

	IEnumerator DisableKrakenObject(float afterSec)
	{
		yield return new WaitForSeconds(afterSec);
		krakenObj.SetActive(false);
	}

	public void PlayKrakenScene()
	{
		if(disableKrakenScene)
			return;
		// Resets the ball's easing speed before the delayed animation starts.
		currentInterpolationLerpSpeed = startInterpolationLerpSpeed;
		StartCoroutine("PlayCor");
	}

	public void SwitchPlayerNow()
	{
		if(disableKrakenScene || GameManager.Instance.UseHardMode)
			return;
		Debug.LogError("SwitchPlayerNow");
		StartCoroutine("ShowPlayerBallCor");
	}

	IEnumerator PlayCor()
	{
		yield return new WaitForSeconds(offsetPlayTime);
		gameObject.GetComponent<Animation>().Play();
		startTime = Time.time;
	}

	public void HidePlayerBall()
	{
		if(disableKrakenScene)
			return;
		PlayerMovingTowards.Instance.SetRenderer(false);
		playerInterpolatedBall.position = PlayerMovingTowards.Instance.fixedObjectTrans.position;
		playerInterpolatedBall.gameObject.SetActive(true);
		this.enabled = true;
	}

	IEnumerator ShowPlayerBallCor()
	{
		do
		{
			// The factor rises by switchTargetFactorSpeed per second; with 3, the move takes about
			// a third of a second before it is clamped to exactly 1.
			targetPosFactor += Time.deltaTime*switchTargetFactorSpeed;
            yield return 0;
		}
        while (targetPosFactor < 1);
        targetPosFactor = 1;
		playerInterpolatedBall.gameObject.SetActive(false);
		PlayerMovingTowards.Instance.SetRenderer(true);
		this.enabled = false;
		krakenObj.SetActive(false);
	}

	void Update()
	{
        // The exact checks for 0 and 1 skip the blend at the ends: 0 follows the animated ball, 1
        // follows the player's fixed object, and values between mix the two.
        if (targetPosFactor == 0)
            targetPos = currentTargetTrans.position;
        else if (targetPosFactor == 1)
            targetPos = PlayerMovingTowards.Instance.fixedObjectTrans.position;
        else
         	targetPos = Vector3.Lerp(currentTargetTrans.position,
                                         PlayerMovingTowards.Instance.fixedObjectTrans.position, targetPosFactor);
            
        if (currentInterpolationLerpSpeed < targetInterpolationLerpSpeed)
            currentInterpolationLerpSpeed = Mathf.MoveTowards(currentInterpolationLerpSpeed, targetInterpolationLerpSpeed,
                                                              Time.deltaTime * interpolationLerpSpeedIncrementSpeedFactor);
	
        // The lerp is scaled by frame time: at speed 12 and 60 fps, the ball closes 20% of the
        // remaining gap each frame.
        playerInterpolatedBall.position = Vector3.Lerp(playerInterpolatedBall.position, targetPos,
        currentInterpolationLerpSpeed * Time.deltaTime);
	}

	public void PlayFinishAnim()
	{
		// Runs regardless of disableKrakenScene or hard mode.
		krakenObj.SetActive(true);
		anim.Play("Anim2");
	}
}
