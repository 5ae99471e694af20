/*
 * Tracks a regenerating energy balance, shown as current/GAME_START_ENERGY, in four states: full,
 * filling, unlimited, and a 24-hour unlimited period timed against server time. Init restores the
 * state from GameDataManager prefs. Awake then calls OnApplicationPause(false), which credits
 * energy earned while the app was closed, and the same catch-up runs on every resume. ChangeState
 * switches the UI groups and buttons and enables this component only while filling, so Update's
 * once-per-second countdown runs only in that state. Purchase and video handlers change energy
 * through the CurrentEnergy setter, which clamps at zero and refreshes the counters, and then
 * persist it with SaveDataToPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;


public class EnergyManager : MonoBehaviour
{
	public bool debug;

	/// <summary>
	/// When set, Awake forces the infinite state and skips Init, and most public handlers return at
	/// once.
	/// </summary>
	public bool bypassEnergyManager;

	/// <summary>
	/// Cached by the Instance getter after the first scene lookup.
	/// </summary>
	private static EnergyManager instance;

	/// <summary>
	/// Held as an ObscuredInt and read and written as a plain int through CurrentEnergy.
	/// </summary>
	ObscuredInt currentEnergy;
	public Text[] energyCountTxt;
	public Text[] timeToNextEnergyIncreaseTxt;
	public Text[] timeToInfiniteEnergyEndsTxt;

	public GameObject infiniteEnergyButtonObject;
	public GameObject buyXEnergyButtonObject;

	public GameObject buyXEnergyForDiamondsButtonObject;

	public GameObject buyXEnergyForVideoButtonObject;

	/// <summary>
	/// fullEnergy and filling depend on the count, while infinite24h and infinite make HasEnergy
	/// true regardless of it.
	/// </summary>
	enum State
	{
		fullEnergy,
		filling,
		infinite24h,
		infinite
	}

	State currentState;

	public GameObject[] objectsEnabledOnlyIfFullEnergy;
	public GameObject[] objectsEnabledOnlyIfFilling;
	public GameObject[] objectsEnabledOnlyIfInfinite;

	/// <summary>
	/// Unix time in seconds at which the next point is granted; it is only meaningful in the
	/// filling state.
	/// </summary>
	private int timeOfNextEnergyIncrease;
	/// <summary>
	/// 24 hours in seconds: the length of the infinite24h period.
	/// </summary>
	int infiniteEnergyDurationInSec = 86400;
	bool initialized = false;

	/// <summary>
	/// Unix epoch used by both seconds conversions below.
	/// </summary>
	System.DateTime janFirst1970 = new System.DateTime (1970, 1, 1);

	/// <summary>
	/// Real-time threshold that keeps Update's work to about once per second.
	/// </summary>
	float nextStepTime;

	/// <summary>
	/// Finds the component in the scene the first time it is read, and returns null when none
	/// exists.
	/// </summary>
	public static EnergyManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(EnergyManager)) as EnergyManager;

				if (instance == null) {
					return null;
				}
			}
			return instance;
		}
	}

	public int CurrentEnergy{
		get{
			return currentEnergy;
		}
		// Every write clamps the value at zero and reports the balance to UpdateGameState, sending
		// -1 instead of the count in the infinite state. A write of zero also tracks
		// run_out_of_lives, including repeated writes of zero.
		set{
			currentEnergy = value;
			if (currentEnergy < 0) {
				currentEnergy = 0;
			}
			if (currentState == State.infinite) {
				ExponeaManager.Instance.UpdateGameState (ExponeaManager.GameStateParameters.life_balance, -1);
			} else {
				ExponeaManager.Instance.UpdateGameState (ExponeaManager.GameStateParameters.life_balance, currentEnergy);
			}
			// In bypass mode the balance is still clamped and reported, but the counters are not
			// refreshed.
			if (bypassEnergyManager) {
				return;
			}
			for (int i = 0; i < energyCountTxt.Length; i++) {
				energyCountTxt [i].text = GetCurrentEnerdyCounterString ();
			}

			if (currentEnergy == 0) {

				ExponeaManager.Instance.TrackEvent (ExponeaManager.Event.run_out_of_lives);
			}
		}
	}


	/// <summary>
	/// Formats the counter: for example, 3 left with GAME_START_ENERGY 5 gives "3/5".
	/// </summary>
	public string GetCurrentEnerdyCounterString(){
		return "" + currentEnergy + "/" + ParametersFromConfig.GAME_START_ENERGY;
	}

	/// <summary>
	/// Disabling first keeps Update from running until ChangeState picks the filling state. The
	/// following OnApplicationPause(false) applies regeneration for the time that passed since the
	/// last save.
	/// </summary>
	void Awake(){
		if (bypassEnergyManager) {
			currentState = State.infinite;
			return;
		}
		if (!initialized) {
			enabled = false;
			if (debug) {
				Debug.LogWarning ("this.enabled = " + enabled);
			}
			Init ();
		}
		OnApplicationPause (false);
	}

	/// <summary>
	/// Each case shows only its own object group and sets the buy buttons. Only filling leaves the
	/// component enabled; the other states disable it, which stops Update's timer.
	/// </summary>
	void ChangeState(State toState){
		if (debug) {
			Debug.LogWarning ("ChangeState " + toState);
		}
		currentState = toState;
		switch (currentState) {
		case State.fullEnergy:
			for (int i = 0; i < objectsEnabledOnlyIfFilling.Length; i++) {
				objectsEnabledOnlyIfFilling [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfInfinite.Length; i++) {
				objectsEnabledOnlyIfInfinite [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfFullEnergy.Length; i++) {
				objectsEnabledOnlyIfFullEnergy [i].SetActive (true);
			}
			infiniteEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForVideoButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForDiamondsButtonObject.SetActive (CanShowBuyForDiamondsButton());
			
			for (int i = 0; i < timeToInfiniteEnergyEndsTxt.Length; i++) {
				timeToInfiniteEnergyEndsTxt [i].text = "";	
			}
			// Entering the full state tops a lower count up to the maximum. A count above it, for
			// example after a 50-point purchase, is kept.
			if (CurrentEnergy < ParametersFromConfig.GAME_START_ENERGY) {
				CurrentEnergy = ParametersFromConfig.GAME_START_ENERGY;
			}
			enabled = false;
			break;

		case State.filling:
			for (int i = 0; i < objectsEnabledOnlyIfFullEnergy.Length; i++) {
				objectsEnabledOnlyIfFullEnergy [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfInfinite.Length; i++) {
				objectsEnabledOnlyIfInfinite [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfFilling.Length; i++) {
				objectsEnabledOnlyIfFilling [i].SetActive (true);
			}
			if (debug) {
				Debug.LogWarning ("in ChangeState timeOfNextEnergyIncrease " + timeOfNextEnergyIncrease + ", za tyle: " + (timeOfNextEnergyIncrease - GetNowSeconds ()));
			}
			infiniteEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForVideoButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForDiamondsButtonObject.SetActive (CanShowBuyForDiamondsButton());
			for (int i = 0; i < timeToInfiniteEnergyEndsTxt.Length; i++) {
				timeToInfiniteEnergyEndsTxt [i].text = "";	
			}
			enabled = true;
			break;

		// The countdown for the 24h period is not started here; WaitForDisableInfinite24h requests
		// server time and starts it when the reply arrives.
		case State.infinite24h:
			for (int i = 0; i < objectsEnabledOnlyIfFullEnergy.Length; i++) {
				objectsEnabledOnlyIfFullEnergy [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfFilling.Length; i++) {
				objectsEnabledOnlyIfFilling [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfInfinite.Length; i++) {
				objectsEnabledOnlyIfInfinite [i].SetActive (true);
			}
			infiniteEnergyButtonObject.SetActive (false);
			buyXEnergyButtonObject.SetActive (false);
			buyXEnergyForDiamondsButtonObject.SetActive (false);
			buyXEnergyForVideoButtonObject.SetActive (false);
			enabled = false;
			WaitForDisableInfinite24h ();
			break;
		case State.infinite:
			for (int i = 0; i < objectsEnabledOnlyIfFullEnergy.Length; i++) {
				objectsEnabledOnlyIfFullEnergy [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfFilling.Length; i++) {
				objectsEnabledOnlyIfFilling [i].SetActive (false);
			}
			for (int i = 0; i < objectsEnabledOnlyIfInfinite.Length; i++) {
				objectsEnabledOnlyIfInfinite [i].SetActive (true);
			}
			infiniteEnergyButtonObject.SetActive (false);
			buyXEnergyButtonObject.SetActive (false);
			buyXEnergyForDiamondsButtonObject.SetActive (false);
			buyXEnergyForVideoButtonObject.SetActive (false);
			enabled = false;

			// Reported directly because this state is set without writing CurrentEnergy, whose
			// setter would otherwise report it.
			ExponeaManager.Instance.UpdateGameState (ExponeaManager.GameStateParameters.life_balance, -1);
			for (int i = 0; i < timeToInfiniteEnergyEndsTxt.Length; i++) {
				timeToInfiniteEnergyEndsTxt [i].text = "";	
			}


			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Subscribes before sending the request so that the reply cannot be missed; the handler
	/// unsubscribes itself after one call.
	/// </summary>
	void WaitForDisableInfinite24h(){
		GameTimer.Instance.OnTimeFromServerRecieved += StartDisableInfinite24hCor;
		GameTimer.Instance.StartTimeFromServerRequest ();
	}

	/// <summary>
	/// Remaining seconds = stored start + 86400 − server now. For example, a start of 1,000,000 and
	/// a server time of 1,050,000 leave 36,400 seconds. Starting the coroutine by name lets
	/// StopCoroutine end an earlier countdown, so repeated resumes never run two timers at once.
	/// </summary>
	void StartDisableInfinite24hCor(DateTime time){
		Debug.LogWarning ("____GameDataManager.GetInt( GameDataManager.PrefsType.startEnergyInfinite24hTime ) ) = " + GameDataManager.GetInt( GameDataManager.PrefsType.startEnergyInfinite24hTime, 0 ));
		StopCoroutine("WaitForDisableInfinite24hCor");
		StartCoroutine("WaitForDisableInfinite24hCor", GameDataManager.GetInt( GameDataManager.PrefsType.startEnergyInfinite24hTime, 0 ) + infiniteEnergyDurationInSec -ConvertDateTimeToNowSeconds(time));
		GameTimer.Instance.OnTimeFromServerRecieved -= StartDisableInfinite24hCor;
	}

	/// <summary>
	/// Refreshes the remaining-time labels once per real second and then clears the 24h flag and
	/// returns to the full state. A zero or negative start value skips the loop and ends the period
	/// immediately.
	/// </summary>
	IEnumerator WaitForDisableInfinite24hCor(int seconds){
		Debug.LogWarning ("WaitForDisableInfinite24hCor " + seconds);

		while (seconds > 0) {
			tmpTimeString = GetTimeString (seconds--);
			for (int i = 0; i < timeToInfiniteEnergyEndsTxt.Length; i++) {
				timeToInfiniteEnergyEndsTxt [i].text = tmpTimeString;	
			}

			yield return new WaitForSecondsRealtime (1);
		}
		GameDataManager.SetInt (GameDataManager.PrefsType.energyInfinite24h, 0);
		ChangeState (State.fullEnergy);
	}

	/// <summary>
	/// Refreshes prices, labels and button visibility in the two counting states; the infinite
	/// states keep every buy button hidden.
	/// </summary>
	public void UpdateBoard(){
		PluginsBinding.Instance.UpdatePricesForEmpty ();
		switch (currentState) {
		case State.fullEnergy:
		case State.filling:
			infiniteEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForVideoButtonObject.SetActive (CanShowBuyForVideoButton());
			buyXEnergyForDiamondsButtonObject.SetActive (CanShowBuyForDiamondsButton());
			UpdatePriceForRefillWithDiamonds (ParametersFromConfig.PRIZE_FOR_REFILL_WITH_DIAMONDS);
			UpdateNumberOfBallsRefillByDiamonds (ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_DIAMONDS);
			UpdateNumberOfBallsRefillByVideo (ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_VIDEO);

			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Shows the video refill only when a video is ready and the reward fits under the maximum. For
	/// example, with a maximum of 5 and a reward of 2, a balance of 3 shows it (5−3=2 is not below
	/// 2) and a balance of 4 hides it. A PluginsBinding check can veto it before anything else.
	/// </summary>
	bool CanShowBuyForVideoButton(){
		if (PluginsBinding.Instance.IsInReview ()) {
			return false;
		}
		return ParametersFromConfig.SHOW_REFILL_BY_VIDEO && PluginsBinding.Instance.IsVideoAvailable (PluginsBinding.BonusType.refillEnergy) && !(ParametersFromConfig.GAME_START_ENERGY - CurrentEnergy < ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_VIDEO);
	}

	/// <summary>
	/// Uses the same fit rule as the video button, and also requires that the player can afford
	/// PRIZE_FOR_REFILL_WITH_DIAMONDS.
	/// </summary>
	bool CanShowBuyForDiamondsButton(){
		return ParametersFromConfig.SHOW_REFILL_BY_DIAMONDS && MissionsManager.Instance.HasMoney (ParametersFromConfig.PRIZE_FOR_REFILL_WITH_DIAMONDS) && !(ParametersFromConfig.GAME_START_ENERGY - CurrentEnergy < ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_DIAMONDS);
	}

	/// <summary>
	/// The checks run in priority order: the permanent flag, then the 24h flag, then a missing
	/// saved count (-1 default), which starts at full, then a restore of the saved count.
	/// </summary>
	void Init(){
		Debug.LogWarning ("Convert.ToInt32( time ): \n" + ConvertDateTimeToNowSeconds (DateTime.Now) + "\n" + Int32.MaxValue);
		if (debug) {
			Debug.LogWarning ("Init");
		}
		initialized = true;

		if (GameDataManager.GetInt (GameDataManager.PrefsType.energyInfinite, 0) == 1) {
			ChangeState (State.infinite);
		} else if (GameDataManager.GetInt (GameDataManager.PrefsType.energyInfinite24h, 0) == 1) {
			ChangeState (State.infinite24h);
		} else if (GameDataManager.GetInt (GameDataManager.PrefsType.currentEnergy, -1) == -1) {
			ChangeState (State.fullEnergy);
		} else {
			if (debug) {
				Debug.LogWarning ("//standardowa sytuacja");
			}
			CurrentEnergy = GameDataManager.GetInt (GameDataManager.PrefsType.currentEnergy, 0);
			if (CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY) {
				ChangeState (State.fullEnergy);
			} else {
				// When no saved deadline exists, it defaults to now, so the first resume check or
				// Update tick grants a point at once.
				timeOfNextEnergyIncrease = GameDataManager.GetInt (GameDataManager.PrefsType.nextEnergyIncreaseTime, GetNowSeconds());
				if (debug) {
					Debug.LogWarning ("timeOfNextEnergyIncrease sets to: " + timeOfNextEnergyIncrease + " (value from prefs)");
				}
				ChangeState (State.filling);
			}

			// On the first launch after an update, a partly filled balance is refilled to the
			// maximum.
			if (GameDataManager.GetApplicationLaunchType == GameDataManager.ApplicationLaunchType.firstLaunchAfterUpdate && currentState == State.filling && CurrentEnergy < ParametersFromConfig.GAME_START_ENERGY) {
				if(debug){
					Debug.LogWarning ("Refill at start: GameDataManager.GetApplicationLaunchType = " + GameDataManager.GetApplicationLaunchType);
				}
				Refill ();
			}
		}
	}

	/// <summary>
	/// Converts the current UTC time to Unix seconds. Convert.ToInt32 rounds the fractional seconds
	/// to the nearest integer.
	/// </summary>
	int GetNowSeconds(){
		return  System.Convert.ToInt32 ((DateTime.Now.ToUniversalTime() - janFirst1970).TotalSeconds);
	}

	/// <summary>
	/// Subtracts the epoch from the given time as it is, without the ToUniversalTime step that
	/// GetNowSeconds applies.
	/// </summary>
	int ConvertDateTimeToNowSeconds(DateTime time){
		Debug.LogWarning ("ConvertDateTimeToNowSeconds: " + time);
		return System.Convert.ToInt32( (time - janFirst1970).TotalSeconds );
	}

	/// <summary>
	/// Shared buffer for the formatted countdown, used by both the 24h countdown and UpdateTxt.
	/// </summary>
	string tmpTimeString = String.Empty;

	/// <summary>
	/// Splits seconds into h:mm:ss, or mm:ss under an hour. For example, 3725 gives tmpMin 62,
	/// tmpHour 1, then tmpMin 2 and tmpSec 5, so the result is "01:02:05"; 125 gives "02:05".
	/// </summary>
	string GetTimeString(int sec){
		int tmpSec = sec;
		int tmpMin = sec/60;
		int tmpHour = sec/3600;
		tmpMin -= tmpHour * 60;
		tmpSec = tmpSec - tmpMin*60 - tmpHour*3600;

		if (tmpHour > 0) {
			return tmpHour.ToString ("00") + ":" + tmpMin.ToString ("00") + ":" + tmpSec.ToString ("00");
		} else {
			return tmpMin.ToString ("00") + ":" + tmpSec.ToString ("00");
		}
	}

	void UpdateTxt(int sec){
		if (debug) {
			Debug.Log ("UpdateTxt " + sec);
		}
		tmpTimeString = GetTimeString (sec);
		for (int i = 0; i < timeToNextEnergyIncreaseTxt.Length; i++) {
			timeToNextEnergyIncreaseTxt [i].text = tmpTimeString;	
		}
	}

	/// <summary>
	/// Both infinite states count as having energy whatever the stored count.
	/// </summary>
	public bool HasEnergy(){
		if (currentState == State.infinite || currentState == State.infinite24h) {
			if (debug) {
				Debug.LogWarning ("HasEnergy = true; currentState = " + currentState);
			}
			return true;
		}


		if( debug ){
			Debug.LogWarning ("HasEnergy = " + (CurrentEnergy > 0));
		}
		return CurrentEnergy > 0;
	}

	/// <summary>
	/// Both infinite states spend nothing. From full, a drop below the maximum starts a fresh
	/// interval and switches to filling. While filling, the existing deadline is kept, so a loss
	/// does not delay the next point.
	/// </summary>
	public void DecreaseEnergy(){
		if (bypassEnergyManager) {
			return;
		}
		if (debug) {
			Debug.LogWarning ("DecreaseEnergy: currentEnergy = " + CurrentEnergy);
		}


		switch (currentState) {
		case State.infinite:
			return;
		case State.infinite24h:
			return;
		case State.fullEnergy:
			CurrentEnergy--;
			// With more than the maximum stored, a loss keeps the full state and regeneration
			// stays off.
			if (CurrentEnergy < ParametersFromConfig.GAME_START_ENERGY) {
				timeOfNextEnergyIncrease = GetNowSeconds () + ParametersFromConfig.GAME_ENERGY_INCREASE_INTERVAL_IN_SEC;
				ChangeState (State.filling);
			}
			SaveDataToPrefs ();

			EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Sink, EventManager.ResourceItemType.Gameplay, EventManager.ResourceItemID.Lost_Game, 1);
			break;
		case State.filling:
			CurrentEnergy--;
			EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Sink, EventManager.ResourceItemType.Gameplay, EventManager.ResourceItemID.Lost_Game, 1);
			break;
		default:
			break;
		}

		SaveDataToPrefs ();

		if (CurrentEnergy < 0) {
			Debug.LogWarning ("[DoGo] cos poszlo nie tak");
		}
	}

	/// <summary>
	/// Adds one point and persists it; reaching the maximum switches to full, which disables Update
	/// and stops further regeneration. The open energy board is refreshed so that button
	/// eligibility follows the new count.
	/// </summary>
	private void IncreaseEnergy(){
		if(debug){
			Debug.LogWarning ("IncreaseEnergy: from " + CurrentEnergy + " to " + (CurrentEnergy + 1));
		}
		CurrentEnergy++;
		SaveDataToPrefs ();
		if (CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY) {
			ChangeState (State.fullEnergy);
		}
		if (BoardManager.Instance.currentBoard == BoardManager.Board.energy) {
			UpdateBoard ();
		}

	}

	/// <summary>
	/// Runs only in the filling state. At most once per real second it either grants a due point or
	/// shows the time left.
	/// </summary>
	void Update () {
		if (Time.realtimeSinceStartup > nextStepTime) {
			nextStepTime = Time.realtimeSinceStartup + 1.0f;
			int sec = timeOfNextEnergyIncrease - GetNowSeconds ();
			if (sec <= 0) {
				UpdateTxt (sec);
				IncreaseEnergy ();
				EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.Recorvery, EventManager.ResourceItemID.Wait_Time, 1);
				// The next deadline is counted from now rather than from the missed one; the
				// catch-up for longer gaps happens in OnApplicationPause.
				timeOfNextEnergyIncrease = GetNowSeconds () + ParametersFromConfig.GAME_ENERGY_INCREASE_INTERVAL_IN_SEC;	
				SaveDataToPrefs ();
				if (debug) {
					Debug.LogWarning ("IN UPDATE() timeOfNextEnergyIncrease sets to: " + timeOfNextEnergyIncrease + " (GetNowSeconds()+ParametersFromConfig.GAME_ENERGY_INCREASE_INTERVAL_IN_SEC)");
				}
			} else {
				UpdateTxt (sec);	
			}

			// These checks only re-evaluate buttons that are hidden, so an already visible button
			// stays visible until UpdateBoard or ChangeState runs.
			if (BoardManager.Instance.currentBoard == BoardManager.Board.energy && !infiniteEnergyButtonObject.activeInHierarchy){
				infiniteEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			}
			if (BoardManager.Instance.currentBoard == BoardManager.Board.energy && !buyXEnergyButtonObject.activeInHierarchy){
				buyXEnergyButtonObject.SetActive (CanShowBuyForVideoButton());
			}
			if (BoardManager.Instance.currentBoard == BoardManager.Board.energy && !buyXEnergyForVideoButtonObject.activeInHierarchy){
				buyXEnergyForVideoButtonObject.SetActive (CanShowBuyForVideoButton());
			}
		}
	}

	/// <summary>
	/// Called by Unity on pause and resume, and by Awake with false. A pause saves the state; a
	/// resume credits elapsed regeneration time or restarts the 24h countdown from server time.
	/// </summary>
	void OnApplicationPause(bool pause){
		if (debug) {
			Debug.LogWarning ("OnApplicationPause: pause = " + pause + ", currentState = " + currentState);
		}
		if (!initialized) {
			Init ();
		}

		if (pause) {
			SaveDataToPrefs ();
		}

		switch (currentState) {
		case State.filling:
			if (!pause) {
				int elapsedSecondsOverNextIncrease = GetNowSeconds () - timeOfNextEnergyIncrease;
				if (debug) {
					Debug.LogWarning ("elapsedSecondsOverNextIncrease = " + elapsedSecondsOverNextIncrease + ", GetNowSeconds() = " + GetNowSeconds () + ", timeOfNextEnergyIncrease = " + timeOfNextEnergyIncrease);
				}
				// The point due at the deadline counts as one, plus one per further full interval.
				// With a 600-second interval and 1300 seconds overdue, CeilToInt(2.17) is 3
				// points, and the deadline moves 1800 seconds on, that is 500 seconds from now.
				// When exactly 0 seconds are overdue, nothing is added here and Update grants the
				// point.
				if (elapsedSecondsOverNextIncrease >= 0) {
					int energyToAdd = Mathf.CeilToInt ((float)elapsedSecondsOverNextIncrease / (float)ParametersFromConfig.GAME_ENERGY_INCREASE_INTERVAL_IN_SEC);
					// The deadline moves before the loop, so each save inside IncreaseEnergy
					// stores the new deadline.
					timeOfNextEnergyIncrease += energyToAdd * ParametersFromConfig.GAME_ENERGY_INCREASE_INTERVAL_IN_SEC;
					if (debug) {
						Debug.LogWarning ("energyToAdd = " + energyToAdd + ", timeOfNextEnergyIncrease = " + timeOfNextEnergyIncrease);
					}
					int addedEnergy = 0;
					for (int i = 0; i < energyToAdd; i++) {
						IncreaseEnergy ();
						addedEnergy++;
						if (debug) {
							Debug.LogWarning ("addedEnergy++      " + addedEnergy);
						}
						// Stops crediting once full; the rest of the earned points are dropped.
						if (currentState == State.fullEnergy) {
							break;
						}
					}

					EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.Recorvery, EventManager.ResourceItemID.Wait_Time, addedEnergy);
				}

			}
			break;
		case State.infinite24h:
			if (!pause) {
				WaitForDisableInfinite24h ();
			}
			break;
		default:
			break;
		}
		if (debug) {
			Debug.LogWarning ("this.enabled = " + enabled);
		}
	}

	/// <summary>
	/// Stores the deadline and the count as plain ints. Init reads them back on the next launch.
	/// </summary>
	void SaveDataToPrefs(){
		if (debug) {
			Debug.LogWarning ("SaveDataToPrefs: timeOfNextEnergyIncrease = " + timeOfNextEnergyIncrease);
		}
		GameDataManager.SetInt (GameDataManager.PrefsType.nextEnergyIncreaseTime, timeOfNextEnergyIncrease);
		GameDataManager.SetInt (GameDataManager.PrefsType.currentEnergy, CurrentEnergy);
	}

	/// <summary>
	/// Only starts the reward video; the energy is granted later, outside this method.
	/// </summary>
	public void ShowVideoToRefillEnergy(){
		if (bypassEnergyManager) {
			return;
		}

		CMPInfocCalls.GetLives((int)LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName, MissionsManager.Instance.PlayerLevel, CMPInfocCalls.getLivesSource, CMPInfocCalls.GetLivesAction.watch_video_click);

		EventManager.TrackGAEvent (EventManager.GAEventType.ScrEnergy_Video_Tap);
			
		PluginsBinding.Instance.ShowVideo (PluginsBinding.BonusType.refillEnergy, 0.5f);
	}

	/// <summary>
	/// Refills only a short balance and logs the difference, for example 3 when the maximum is 5
	/// and 2 are left. The board returns to default even when nothing was added.
	/// </summary>
	public void Refill (){
		if (bypassEnergyManager) {
			return;
		}
		if(CurrentEnergy < ParametersFromConfig.GAME_START_ENERGY){
			EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.ADS, EventManager.ResourceItemID.Watch_Video, ParametersFromConfig.GAME_START_ENERGY - CurrentEnergy);
			CurrentEnergy = ParametersFromConfig.GAME_START_ENERGY;
			ChangeState (State.fullEnergy);
			SaveDataToPrefs ();
		}
		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}
	}

	/// <summary>
	/// Tracks the tap and starts the same refillEnergy video as ShowVideoToRefillEnergy.
	/// </summary>
	public void AddEnergyButton(){
		if (bypassEnergyManager) {
			return;
		}
		CMPInfocCalls.GetLives((int)LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName, MissionsManager.Instance.PlayerLevel, CMPInfocCalls.getLivesSource, CMPInfocCalls.GetLivesAction.watch_video_click);
		EventManager.TrackGAEvent (EventManager.GAEventType.ScrEnergy_Video_Tap);
		PluginsBinding.Instance.ShowVideo (PluginsBinding.BonusType.refillEnergy, 0.5f);
	}

	/// <summary>
	/// Tracks the tap and starts the same refillEnergy video request as the two methods above.
	/// </summary>
	public void InfiniteEnergyButton(){
		if (bypassEnergyManager) {
			return;
		}
		CMPInfocCalls.GetLives((int)LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName, MissionsManager.Instance.PlayerLevel, CMPInfocCalls.getLivesSource, CMPInfocCalls.GetLivesAction.watch_video_click);
		EventManager.TrackGAEvent (EventManager.GAEventType.ScrEnergy_Video_Tap);
		PluginsBinding.Instance.ShowVideo (PluginsBinding.BonusType.refillEnergy, 0.5f);
	}

	/// <summary>
	/// Adds 50 with no upper clamp. For example, 3 left with a maximum of 5 becomes 53, and the
	/// counter reads "53/5".
	/// </summary>
	public void AddEnergyIAppBuy(){
		if (bypassEnergyManager) {
			return;
		}
		int addEnergy = 50;
		CurrentEnergy += addEnergy;
		EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.IAP, EventManager.ResourceItemID.Energy_Pack, addEnergy);
		if(CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY){
			ChangeState (State.fullEnergy);
		}
		SaveDataToPrefs ();
		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}

		UpdateBoard ();
	}

	/// <summary>
	/// Refreshes the reward labels before adding the configured video reward, so the board shows
	/// the amount just granted.
	/// </summary>
	public void AddEnergyVideoBuy(){
		if (bypassEnergyManager) {
			return;
		}
		int addEnergy = ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_VIDEO;
		UpdateNumberOfBallsRefillByVideo (addEnergy);
		CurrentEnergy += addEnergy;
		EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.ADS, EventManager.ResourceItemID.Watch_Video, addEnergy);
		if(CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY){
			ChangeState (State.fullEnergy);
		}
		SaveDataToPrefs ();
		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}

		UpdateBoard ();
	}

	/// <summary>
	/// The persisted flag makes Init restore this state first on later launches.
	/// </summary>
	public void InfiniteEnergy(){
		if (bypassEnergyManager) {
			return;
		}
		ChangeState (State.infinite);
		GameDataManager.SetInt (GameDataManager.PrefsType.energyInfinite, 1);
		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}

		UpdateBoard ();
	}

	/// <summary>
	/// HandleGetTimeFromServer is subscribed before ChangeState subscribes
	/// StartDisableInfinite24hCor. When both wait on the same event, the start time is therefore
	/// stored before the countdown reads it.
	/// </summary>
	public void InfiniteEnergy24h(){
		if (bypassEnergyManager) {
			return;
		}

		GameTimer.Instance.OnTimeFromServerRecieved += HandleGetTimeFromServer;
		GameTimer.Instance.StartTimeFromServerRequest ();
		waitingForTimeFromServer = true;
		ChangeState (State.infinite24h);
		GameDataManager.SetInt (GameDataManager.PrefsType.energyInfinite24h, 1);

		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}

		UpdateBoard ();
	}

	/// <summary>
	/// Adds 20 with no upper clamp and, unlike the other grants, logs no resource event and does
	/// not leave the level board.
	/// </summary>
	public void AddEnergyStarterPackBuy(){
		if (bypassEnergyManager) {
			return;
		}
		int addEnergy = 20;
		CurrentEnergy += addEnergy;
		if(CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY){
			ChangeState (State.fullEnergy);
		}
		SaveDataToPrefs ();

		UpdateBoard ();
	}

	/// <summary>
	/// Starts the same 24h period as InfiniteEnergy24h but does not return to the default board.
	/// </summary>
	public void InfiniteEnergy24hProPackBuy(){
		if (bypassEnergyManager) {
			return;
		}
		GameTimer.Instance.OnTimeFromServerRecieved += HandleGetTimeFromServer;
		GameTimer.Instance.StartTimeFromServerRequest ();
		waitingForTimeFromServer = true;
		ChangeState (State.infinite24h);
		GameDataManager.SetInt (GameDataManager.PrefsType.energyInfinite24h, 1);
	
		UpdateBoard ();
	}

	/// <summary>
	/// Stores the server time as the 24h start in Unix seconds, which later countdowns read, and
	/// unsubscribes after one reply.
	/// </summary>
	private void HandleGetTimeFromServer (DateTime time)
	{
		Debug.LogWarning ("SetInt: startEnergyInfinite24hTime: time = " + time);
		GameDataManager.SetInt (GameDataManager.PrefsType.startEnergyInfinite24hTime, ConvertDateTimeToNowSeconds (time));
		Debug.LogWarning ("SetInt: startEnergyInfinite24hTime: " + ConvertDateTimeToNowSeconds (time));
		GameTimer.Instance.OnTimeFromServerRecieved -= HandleGetTimeFromServer;
		waitingForTimeFromServer = false;
	}

	bool waitingForTimeFromServer = false;


	/// <summary>
	/// Checks the balance first and returns without any change when it falls short. Otherwise
	/// energy is added, the state and prefs are updated, and only then are the diamonds spent and
	/// the spend logged.
	/// </summary>
	public void AddEnergyBuy5For100Diamonds(){
		if (bypassEnergyManager) {
			return;
		}
		int priceForRefillWithDiamonds = ParametersFromConfig.PRIZE_FOR_REFILL_WITH_DIAMONDS;
		UpdatePriceForRefillWithDiamonds (priceForRefillWithDiamonds);
		EventManager.TrackGAEvent (EventManager.GAEventType.ScrEnergy_Infinite_Tap);

		if (!MissionsManager.Instance.HasMoney (priceForRefillWithDiamonds)) {
			return;
		}
		int addEnergy = ParametersFromConfig.NUMBER_OF_BALLS_REFILL_BY_DIAMONDS;
		UpdateNumberOfBallsRefillByDiamonds (addEnergy);
		CurrentEnergy += addEnergy;
		EventManager.LogResourcessEvent (EventManager.GACurrencyDef.energy, GAResourceFlowType.Source, EventManager.ResourceItemType.Diamonds, EventManager.ResourceItemID.Energy_Buy, addEnergy);
		if(CurrentEnergy >= ParametersFromConfig.GAME_START_ENERGY){
			ChangeState (State.fullEnergy);
		}
		SaveDataToPrefs ();
		if (LevelManager.Instance.isLevelLoaded) {
			LevelSelectBoardController.Instance.BackToDefaultBoard ();
		}

		EventManager.TrackGAEvent (EventManager.GAEventType.ScrEnergy_Diamonds_Purchased);
		EventManager.LogResourcessEvent (EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Sink, EventManager.ResourceItemType.Energy_Buy, EventManager.ResourceItemID.Energy_Buy, priceForRefillWithDiamonds);
		MissionsManager.Instance.SpendMoney (priceForRefillWithDiamonds);

		ExponeaManager.Instance.TrackVirtualPaymentEvent ("Buy Energy For Diamonds", ExponeaManager.CauseOfResourcesSpend.energy_board, priceForRefillWithDiamonds, ExponeaManager.TypeOfResourcesSpend.diamonds);


		UpdateBoard ();
	}
	public Text priceForRefillWithDiamondsTxt;
	/// <summary>
	/// -1 marks an unset cache, so the first update always writes the label.
	/// </summary>
	int currentPriceForRefillWithDiamonds = -1;

	/// <summary>
	/// Writes the label only when the value changes, so repeated UpdateBoard calls don't reassign
	/// the same text.
	/// </summary>
	void UpdatePriceForRefillWithDiamonds(int newVal){
		if (currentPriceForRefillWithDiamonds == newVal) {
			return;
		}
		currentPriceForRefillWithDiamonds = newVal;
		priceForRefillWithDiamondsTxt.text = "" + newVal;
	}

	public Text numberOfBallsRefillByDiamondsDescription;
	public Text numberOfBallsRefillByDiamondsIconTxt;
	int currentNumberOfBallsRefillByDiamonds = -1;

	/// <summary>
	/// The description uses the "N0" format (group separators, no decimals), and the icon text
	/// shows a "+" prefix, for example "+5".
	/// </summary>
	void UpdateNumberOfBallsRefillByDiamonds(int newVal){
		if (currentNumberOfBallsRefillByDiamonds == newVal) {
			return;
		}
		currentNumberOfBallsRefillByDiamonds = newVal;
		numberOfBallsRefillByDiamondsDescription.text = newVal.ToString ("N0");
		numberOfBallsRefillByDiamondsIconTxt.text = "+" + newVal;
	}

	public Text numberOfBallsRefillByVideoDescription;
	public Text numberOfBallsRefillByVideoIconTxt;
	int currentNumberOfBallsRefillByVideo = -1;

	/// <summary>
	/// Works the same way as the diamonds version, for the video reward labels.
	/// </summary>
	void UpdateNumberOfBallsRefillByVideo(int newVal){
		if (currentNumberOfBallsRefillByVideo == newVal) {
			return;
		}
		currentNumberOfBallsRefillByVideo = newVal;
		numberOfBallsRefillByVideoDescription.text = newVal.ToString ("N0");
		numberOfBallsRefillByVideoIconTxt.text = "+" + newVal;
	}
}
