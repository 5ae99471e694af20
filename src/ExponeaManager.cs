/*
 * Collects gameplay statistics and turns them into key/value dictionaries for analytics events,
 * with keys taken from enum member names through ToString. Start subscribes to GameManager's
 * start, game-over and win events. Those handlers drive StartLevelParameters and
 * EndLevelParameters. StartLevelParameters keeps per-level attempt, win, loss and time counters in
 * prefs through GameDataManager. EndLevelParameters keeps in-memory tap counters that are reset
 * each run. Each Track method refreshes the shared currentGameStateParameters snapshot, copies it
 * into a new dictionary and adds its event-specific keys. Each Track method and both snapshot
 * updaters return at once when disableExponea is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ExponeaManager : MonoBehaviour {

	/// <summary>
	/// Cached scene instance, filled lazily by the Instance getter.
	/// </summary>
	private static ExponeaManager instance = null;

	/// <summary>
	/// The first access searches the scene with FindObjectOfType and caches the result. While no
	/// ExponeaManager exists it returns null, and the search repeats on every access until one is
	/// found.
	/// </summary>
	public static ExponeaManager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(ExponeaManager)) as ExponeaManager;
				if (instance == null) {
					return null;
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Member names are used verbatim as snapshot keys, including their mixed casing, so renaming a
	/// member changes the key it produces.
	/// </summary>
	public enum GameStateParameters{
		gems_balance, 	// Gems balance
		life_balance,	// Life balance
		user_level, 	// User level
		xp_balance,		// Amount of XP he has in the current level
		xp_overall,		// Overall amount of XP
		xp_next_level,	// Amount of XP needed for the next level up
		Unlocked_balls,	// How many balls unlocked
		Unlocked_hats,	// How many hats unlocked
		Last_unlocked_ball,	// Name of the ball last purchased by the user
		Last_unlocked_hat,	// Name of the hat last purchased by the user
		Total_spend_for_balls,	// Number of gems total spend for balls and hats
		Total_spend_for_hats,	// Number of gems total spend for balls and hats
		current_ball,	// Name of the current ball
		current_hat,	// Name of the current hat
		first_game_version	// Version of the first launched game
	}

	/// <summary>
	/// When true, Start returns before subscribing to GameManager events. Every Track method and
	/// both snapshot updaters also exit immediately.
	/// </summary>
	public bool disableExponea;
	/// <summary>
	/// Per-run tap counters. They are reset in HandleOnGameStart and read by TrackEvent for
	/// level_end.
	/// </summary>
	public EndLevelParameters endLevelParameters = new EndLevelParameters();

	/// <summary>
	/// Shared game-state snapshot, created lazily by UpdateGameStateParameters or UpdateGameState.
	/// UpdateGameStateParameters rewrites all fifteen GameStateParameters keys on every Track call.
	/// So a value set through UpdateGameState lasts only until the next refresh.
	/// </summary>
	private Dictionary<string, object> currentGameStateParameters;

	/// <summary>
	/// Per-level counters. Most of them live in prefs rather than in memory, so they survive
	/// restarts.
	/// </summary>
	public StartLevelParameters startLevelParameters = new StartLevelParameters();

	/// <summary>
	/// Counters here are stored under a prefix plus GameManager.Instance.currentLevelID. For
	/// example, level 7 uses "levelFailCount7", "levelWinCount7", "attemptTotal7" and
	/// "time_spent_before7". The consecutive-attempt keys are global and are reset when the level
	/// or session changes.
	/// </summary>
	public class StartLevelParameters
	{
		/// <summary>
		/// Members become payload keys for level_start and level_end.
		/// </summary>
		public enum Type
		{
			losses_before,
			wins_before,
			start_cause,
			level_name,
			level_number,
			level_type,
			consecutive_attempts,
			consecutive_attempts_session,
			highscore_percent,
			highscore_crowns,
			highscore_combo,
			attempts_total,
			total_wins,
			total_fails,
			level_taps,
			level_turns,
			level_jumps,
			level_teleports,
			level_barriers,
			time_spent_before,
			level_unlocked_method,
			previous_highscore_percent,
			previous_highscore_crowns,
			previous_highscore_combo
		}

		public enum StartCause
		{
			menu,
			retry
		}

		/// <summary>
		/// Reads and writes go straight to prefs, defaulting to 0. The ++ in HandleOnGameOver is
		/// therefore a read followed by a write of the incremented value.
		/// </summary>
		public int losses_before
		{
			get { return GameDataManager.PlayerPrefsGetInt("levelFailCount" + GameManager.Instance.currentLevelID, 0, true, true); }
			set { GameDataManager.PlayerPrefsSetInt("levelFailCount" + GameManager.Instance.currentLevelID, value, true); }
		}

		/// <summary>
		/// Same storage pattern as losses_before, under the "levelWinCount" prefix. It is
		/// incremented by HandleOnGameLevelWin after level_end is built.
		/// </summary>
		public int wins_before
		{
			get { return GameDataManager.PlayerPrefsGetInt("levelWinCount" + GameManager.Instance.currentLevelID, 0, true, true); }
			set { GameDataManager.PlayerPrefsSetInt("levelWinCount" + GameManager.Instance.currentLevelID, value, true); }
		}

		/// <summary>
		/// Keeps its default of menu, the first member, until assigned. It is reported as the
		/// member name.
		/// </summary>
		public StartCause startCause;

		/// <summary>
		/// Set from Time.time in OnStartGame. OnEndGame uses it to add whole seconds to
		/// time_spent_before, and TrackEvent uses it for run_duration.
		/// </summary>
		public float startTime;
		
		// highscoreProgress, highscoreCrowns, highscoreMaxCombo:
		public int previous_highscore_percent;
		public int previous_highscore_crowns;
		public int previous_highscore_combo;

		/// <summary>
		/// Must run before the level_start event so the consecutive counters are already reset. For
		/// example, if the last attempt was level 3 and the current level is 5, both counters drop
		/// to 0. If it is level 5 again but sessionNr moved from 2 to 3, only the session counter
		/// drops to 0.
		/// </summary>
		public void OnStartGame()
		{
			startTime = Time.time;

			// A default of -1 means no attempt has been recorded yet, so the first start always
			// takes both reset branches.
			int lastAttemptLevelID = GameDataManager.PlayerPrefsGetInt("lastAttemptLevelID", -1, true, true);
			int lastAttemptSessionNr = GameDataManager.PlayerPrefsGetInt("lastAttemptSessionNr", -1, true, true);
			// Read directly from PlayerPrefs with a default of 1, not through GameDataManager.
			int currentSessionNr = PlayerPrefs.GetInt("sessionNr", 1);
			// The first branch writes the new level ID. The second condition still tests the local
			// value read earlier, so a level change resets both counters.
			if (lastAttemptLevelID != GameManager.Instance.currentLevelID)
			{
				GameDataManager.PlayerPrefsSetInt("lastAttemptLevelID", GameManager.Instance.currentLevelID, true);
				GameDataManager.PlayerPrefsSetInt("consecutive_attempts", 0, true);
			}

			if (lastAttemptLevelID != GameManager.Instance.currentLevelID ||
			    lastAttemptSessionNr != currentSessionNr)
			{
				GameDataManager.PlayerPrefsSetInt("lastAttemptSessionNr", currentSessionNr, true); 
				GameDataManager.PlayerPrefsSetInt("consecutive_attempts_session", 0, true);
			}
			// Read before the run can update the stored best progress, crowns and combo for this
			// level and mode.
			previous_highscore_percent = GameDataManager.Instance.GetLevelProgress(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			previous_highscore_crowns = GameDataManager.Instance.GetLevelCrowns(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			previous_highscore_combo = GameDataManager.Instance.GetLevelMaxCombo(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
		}

		/// <summary>
		/// Called before level_end is tracked, so that event includes this attempt. For example,
		/// with startTime 10.0 and Time.time 72.6, the 62.6 seconds round to 63 and are added to
		/// time_spent_before. attempts_total then goes up by one.
		/// </summary>
		public void OnEndGame()
		{
			GameDataManager.PlayerPrefsSetInt("time_spent_before" + GameManager.Instance.currentLevelID, time_spent_before + Mathf.RoundToInt(Time.time - startTime), true);

			int lastAttemptLevelID = GameDataManager.PlayerPrefsGetInt("lastAttemptLevelID", -1, true, true);
			int lastAttemptSessionNr = GameDataManager.PlayerPrefsGetInt("lastAttemptSessionNr", -1, true, true);
			// Defaults of 0 here differ from the default of 1 in the property getters. After
			// OnStartGame has written 0, both read the same stored value.
			int consecutive_attempts = GameDataManager.PlayerPrefsGetInt("consecutive_attempts", 0, true, true);
			int consecutive_attempts_session = GameDataManager.PlayerPrefsGetInt("consecutive_attempts_session", 0, true, true);
			int attempts_total = GameDataManager.PlayerPrefsGetInt("attemptTotal" + GameManager.Instance.currentLevelID, 0, true, true);
			attempts_total++;
			GameDataManager.PlayerPrefsSetInt("attemptTotal" + GameManager.Instance.currentLevelID, attempts_total, true);
			int currentSessionNr = PlayerPrefs.GetInt("sessionNr", 1);
			// OnStartGame already stored the current level as lastAttemptLevelID. So a start
			// followed by an end on the same level always passes this check and increments. For
			// example, the first run reports 0 at level_start and 1 at level_end.
			if (lastAttemptLevelID == GameManager.Instance.currentLevelID)
			{
				consecutive_attempts++;
				GameDataManager.PlayerPrefsSetInt("consecutive_attempts", consecutive_attempts, true);
			}
			
			// Also requires the same session number that OnStartGame stored. Otherwise the
			// per-session counter stays unchanged.
			if (lastAttemptLevelID == GameManager.Instance.currentLevelID && lastAttemptSessionNr == currentSessionNr)
			{
				consecutive_attempts_session++;
				GameDataManager.PlayerPrefsSetInt("consecutive_attempts_session", consecutive_attempts_session, true);
			}

		}

		/// <summary>
		/// Falls back to 1 only when the key has never been written. Once OnStartGame has run, the
		/// stored value is returned.
		/// </summary>
		public int consecutive_attempts { get { return GameDataManager.PlayerPrefsGetInt("consecutive_attempts", 1, true, true); }}
		public int consecutive_attempts_session { get { return GameDataManager.PlayerPrefsGetInt("consecutive_attempts_session", 1, true, true); }}

		/// <summary>
		/// Same per-level key that OnEndGame increments.
		/// </summary>
		public int attempts_total { get { return GameDataManager.PlayerPrefsGetInt("attemptTotal" + GameManager.Instance.currentLevelID, 0, true, true); }}

		/// <summary>
		/// Whole seconds accumulated across all previous runs of the current level.
		/// </summary>
		public int time_spent_before { get { return GameDataManager.PlayerPrefsGetInt("time_spent_before" + GameManager.Instance.currentLevelID, 0, true, true); }}
	}

	/// <summary>
	/// Per-run counters held in memory only. They are zeroed by OnStartGame, incremented through
	/// AddTapCounter and read by TrackEvent when building level_end.
	/// </summary>
	public class EndLevelParameters
	{
		public enum Type
		{
			run_duration,
			level_result,
			level_result_crowns,
			level_result_percent,
			level_result_best_combo,
			bad_taps, bad_turns, bad_jumps, bad_teleports, bad_barriers,
			good_taps, good_turns, good_jumps, good_teleports, good_barriers,
			perfect_taps, perfect_turns, perfect_jumps, perfect_teleports, perfect_barriers,
			taps_total, turns_total, jumps_total, teleports_total, barriers_total,
			death_cause
		}

		/// <summary>
		/// Selects which of the bad, good or perfect counter groups AddTapCounter increments.
		/// </summary>
		public enum TapQuality
		{
			bad,
			good,
			perfect
		}

		/// <summary>
		/// Selects the per-obstacle counter and the matching obstacle total.
		/// </summary>
		public enum TapObstacle
		{
			turn,
			jump,
			teleport,
			barrier
		}

		public enum LevelResult
		{
			win,
			loss,
			quit
		}

		/// <summary>
		/// Reported by name in level_end. OnStartGame does not reset it, so it keeps whatever value
		/// was last assigned.
		/// </summary>
		public LevelResult levelResult;

		public int badTaps;
		public int goodTaps;
		public int perfectTaps;
		public int badTapsTurn;
		public int goodTapsTurn;
		public int perfectTapsTurn;
		public int badTapsJump;
		public int goodTapsJump;
		public int perfectTapsJump;
		public int badTapsTeleport;
		public int goodTapsTeleport;
		public int perfectTapsTeleport;
		public int badTapsBarrier;
		public int goodTapsBarrier;
		public int perfectTapsBarrier;
		/// <summary>
		/// tapsTotalCount equals badTaps + goodTaps + perfectTaps for valid enum inputs. Each
		/// obstacle total equals the sum of its three quality counters.
		/// </summary>
		public int tapsTotalCount;
		public int turnsTotalCount;
		public int jumpsTotalCount;
		public int teleportsTotalCount;
		public int barriersTotalCount;

		public enum DeathCause
		{
			none,
			missed_turn,
			missed_jump,
			missed_teleport,
			missed_barrier,
			unnecessary_tap,
			level_completed,
			tower_hole,
			quit
		}

		/// <summary>
		/// level_completed makes TrackEvent count the run as a win and send an empty death_cause.
		/// Any other value, including none and quit, counts it as a fail.
		/// </summary>
		public DeathCause deathCause;

		/// <summary>
		/// Each call raises three counters plus tapsTotalCount. For example, (good, jump)
		/// increments goodTaps, goodTapsJump, jumpsTotalCount and tapsTotalCount. A quality value
		/// outside the enum matches no case, yet tapsTotalCount still increments.
		/// </summary>
		public void AddTapCounter(TapQuality tapQuality, TapObstacle tapObstacle)
		{
			switch (tapQuality)
			{
				case TapQuality.bad:
					badTaps++;
					switch (tapObstacle)
					{
						case TapObstacle.turn:
							badTapsTurn++;
							turnsTotalCount++;
							break;
						case TapObstacle.jump:
							badTapsJump++;
							jumpsTotalCount++;
							break;
						case TapObstacle.teleport:
							badTapsTeleport++;
							teleportsTotalCount++;
							break;
						case TapObstacle.barrier:
							badTapsBarrier++;
							barriersTotalCount++;
							break;
					}
					break;

				case TapQuality.good:
					goodTaps++;
					switch (tapObstacle)
					{
						case TapObstacle.turn:
							goodTapsTurn++;
							turnsTotalCount++;
							break;
						case TapObstacle.jump:
							goodTapsJump++;
							jumpsTotalCount++;
							break;
						case TapObstacle.teleport:
							goodTapsTeleport++;
							teleportsTotalCount++;
							break;
						case TapObstacle.barrier:
							goodTapsBarrier++;
							barriersTotalCount++;
							break;
					}
					break;

				case TapQuality.perfect:
					perfectTaps++;
					switch (tapObstacle)
					{
						case TapObstacle.turn:
							perfectTapsTurn++;
							turnsTotalCount++;
							break;
						case TapObstacle.jump:
							perfectTapsJump++;
							jumpsTotalCount++;
							break;
						case TapObstacle.teleport:
							perfectTapsTeleport++;
							teleportsTotalCount++;
							break;
						case TapObstacle.barrier:
							perfectTapsBarrier++;
							barriersTotalCount++;
							break;
					}
					break;

			}
			tapsTotalCount++;
		}

		/// <summary>
		/// Clears every tap counter and sets deathCause to none. levelResult is left unchanged.
		/// </summary>
		public void OnStartGame()
		{
			badTaps = 0;
			goodTaps = 0;
			perfectTaps = 0;
			badTapsTurn = 0;
			goodTapsTurn = 0;
			perfectTapsTurn = 0;
			badTapsJump = 0;
			goodTapsJump = 0;
			perfectTapsJump = 0;
			badTapsTeleport = 0;
			goodTapsTeleport = 0;
			perfectTapsTeleport = 0;
			badTapsBarrier = 0;
			goodTapsBarrier = 0;
			perfectTapsBarrier = 0;
			tapsTotalCount = 0;
			turnsTotalCount = 0;
			jumpsTotalCount = 0;
			teleportsTotalCount = 0;
			barriersTotalCount = 0;
			deathCause = DeathCause.none;
		}
	}

	/// <summary>
	/// Reported as the "source" value by TrackVideoAdEvents.
	/// </summary>
	public enum VideoAdSource
	{
		skip_mission,	// skip mission
		get_lives,	// get lives
		unlock_level, // unlock level
		add_diamonds // add diamonds
	}

	/// <summary>
	/// TrackEvent adds extra keys only for level_start and level_end. Other members, including
	/// run_out_of_lives, get the game-state snapshot alone.
	/// </summary>
	public enum Event{
		level_start,	// level start
		level_end,		// level end
		mission_interaction,	// mission interaction
		virtual_payment,	// virtual payment
		reward,				// reward
		run_out_of_lives,	// run out of lives
		ad_watched,				// ad watched
		ad_skipped,				// ad skipped
		ad_failed,				// ad failed
		interstitial_shown,		// interstitials shown
		offer_interaction,		// offer interaction
		experiments				// experiments
	}
	
	/// <summary>
	/// Reported by name under "action_type" in TrackMissionEvent.
	/// </summary>
	public enum MissionActionType
	{
		skip, // If he skip the mission	// "mission_action_type" : "skip"
		receive, // If he receive the mission	// "mission_action_type" : "receive"
		complete, // If it’s completed	// "mission_action_type" : "complete"
		collect, // When it's collected	// "mission_action_type" : "collect"
		fail // When the mission is failed	// "mission_action_type" : "fail"
	}

	/// <summary>
	/// The name is written under both "name" and "type" by TrackRewardEvent.
	/// </summary>
	public enum RewardName{
		diamonds,
		life
	}

	public enum RewardCauseType{
		level_progression,	// Coming for a level complete 	// String representing the Mission name
		level_crown,	// Coming for a crowns	// String representing the crown name
		level_perfect_combo,	// Coming for a perfect combo	// Like mission_1, mission_2 or mission_3
		mission_collect,	// Coming from a mission	// String mission name
		chest_open		// Coming for a chets  	// String chest name mission name
	}

	public enum TypeOfResourcesSpend
	{
		diamonds
	}

	/// <summary>
	/// Reported by name under "cause" in TrackVirtualPaymentEvent.
	/// </summary>
	public enum CauseOfResourcesSpend
	{
		energy_board, //	Spending life on board unlock
		diamond_store, //	Spending diamonds on time ward
		ball_store, //	Spending diamonds on unlock ball
		hat_store, //	Spending diamonds on unlock hat
		wellcome_offer // Possible Causes: Spending on bundle, 10 balls collection for 200 gems (now 100 gems)
	}

	/// <summary>
	/// Empty until SetFirstGameVersion runs in Start. It is copied into the snapshot as
	/// first_game_version.
	/// </summary>
	private string firstGameVersion = string.Empty;

	// Use this for initialization
	private void Start () {

		// When disabled, no GameManager handlers are attached, so level start and end data is
		// never collected.
		if (disableExponea) {
			return;
		}

		// Must come before UpdateGameStateParameters so that the first snapshot already holds the
		// first game version.
		SetFirstGameVersion();

		// These handlers are the only callers of the StartLevelParameters and EndLevelParameters
		// lifecycle methods shown here.
		GameManager.Instance.OnGameStart += HandleOnGameStart;
		GameManager.Instance.OnGameOver += HandleOnGameOver;
		GameManager.Instance.OnGameLevelWin += HandleOnGameLevelWin;

		// Builds an initial snapshot. The snapshot is rebuilt again at every Track call.
		UpdateGameStateParameters();
	}

	/// <summary>
	/// Pulls live values from MissionsManager, EnergyManager and Shop. Each of those instances must
	/// exist whenever this runs, including at every Track call.
	/// </summary>
	private void UpdateGameStateParameters() {
		if (disableExponea) {
			return;
		}

		// Created lazily because UpdateGameState may run before Start.
		if (currentGameStateParameters == null) {
			currentGameStateParameters = new Dictionary<string, object>();
		}
		
		currentGameStateParameters[ExponeaManager.GameStateParameters.gems_balance.ToString()] = MissionsManager.Instance.missionBoardController.Diamonds;
		currentGameStateParameters[ExponeaManager.GameStateParameters.life_balance.ToString()] = EnergyManager.Instance.CurrentEnergy;
		currentGameStateParameters[ExponeaManager.GameStateParameters.user_level.ToString()] = MissionsManager.Instance.PlayerLevel;
		currentGameStateParameters[ExponeaManager.GameStateParameters.xp_balance.ToString()] = MissionsManager.Instance.ExpSinceLastLevelUp;
		currentGameStateParameters[ExponeaManager.GameStateParameters.xp_next_level.ToString()] = MissionsManager.Instance.ExpToNextLevelUp;
		currentGameStateParameters[ExponeaManager.GameStateParameters.xp_overall.ToString()] = MissionsManager.Instance.ExperiencePoints;
		currentGameStateParameters[ExponeaManager.GameStateParameters.Unlocked_balls.ToString()] = Shop.Instance.GetUnlockedBallsCount();
		currentGameStateParameters[ExponeaManager.GameStateParameters.Unlocked_hats.ToString()] = Shop.Instance.GetUnlockedHatsCount();
		currentGameStateParameters[ExponeaManager.GameStateParameters.Last_unlocked_ball.ToString()] = Shop.Instance.LastUnlockedBallName();
		currentGameStateParameters[ExponeaManager.GameStateParameters.Last_unlocked_hat.ToString()] = Shop.Instance.LastUnlockedHatName();
		currentGameStateParameters[ExponeaManager.GameStateParameters.Total_spend_for_balls.ToString()] = Shop.Instance.TotalSpendForBalls();
		currentGameStateParameters[ExponeaManager.GameStateParameters.Total_spend_for_hats.ToString()] = Shop.Instance.TotalSpendForHats();
		currentGameStateParameters[ExponeaManager.GameStateParameters.current_ball.ToString()] = Shop.Instance.CurrentBallName();
		currentGameStateParameters[ExponeaManager.GameStateParameters.current_hat.ToString()] = Shop.Instance.CurrentHatName();
		currentGameStateParameters[ExponeaManager.GameStateParameters.first_game_version.ToString()] = firstGameVersion;
		
		
		// Logs only the entry count, and only when the plugin debug flag is on.
		if (PluginsBinding.Instance.galmelorDebug) {
			Debug.Log("[GalmeLor] HandleUpdateExpineaParametersEvent: currentGameStateParameters.Count = " + currentGameStateParameters.Count + ", Time = " + Time.time);
		}
	}

	/// <summary>
	/// StartLevelParameters.OnStartGame must run before level_start so the consecutive counters and
	/// previous highscores are current. The tap counters are reset after tracking because
	/// level_start does not read them.
	/// </summary>
	private void HandleOnGameStart()
	{
		startLevelParameters.OnStartGame();
		TrackEvent(Event.level_start);
		endLevelParameters.OnStartGame();
	}

	/// <summary>
	/// OnEndGame runs first so level_end includes this attempt's time and counts. losses_before is
	/// incremented after tracking, so the payload reports the old value. TrackEvent adds 1 itself
	/// for total_fails. For example, with 2 earlier losses it sends losses_before 2 and total_fails
	/// 3, and then stores 3.
	/// </summary>
	private void HandleOnGameOver()
	{
		startLevelParameters.OnEndGame();

		TrackEvent(Event.level_end);
		startLevelParameters.losses_before++;
	}

	/// <summary>
	/// Same order as HandleOnGameOver, for wins. total_wins is sent as wins_before + 1 only when
	/// deathCause is level_completed.
	/// </summary>
	private void HandleOnGameLevelWin()
	{
		startLevelParameters.OnEndGame();

		TrackEvent(Event.level_end);
		startLevelParameters.wins_before++;
	}

	/// <summary>
	/// Sets a single snapshot key. All fifteen keys are rewritten at the next Track call.
	/// </summary>
	public void UpdateGameState(ExponeaManager.GameStateParameters parameter, int val) {
		if (disableExponea) {
			return;
		}

		if (currentGameStateParameters == null) {
			currentGameStateParameters = new Dictionary<string, object>();
		}

		currentGameStateParameters[parameter.ToString()] = val;
	}

	/// <summary>
	/// These wrappers do not check disableExponea, so tap counters still grow when tracking is
	/// disabled.
	/// </summary>
	public void AddBadTapTurn()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.bad, EndLevelParameters.TapObstacle.turn);
	}

	public void AddGoodTapTurn()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.good, EndLevelParameters.TapObstacle.turn);
	}

	public void AddPerfectTapTurn()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.perfect, EndLevelParameters.TapObstacle.turn);
	}

	public void AddBadTapJump()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.bad, EndLevelParameters.TapObstacle.jump);
	}

	public void AddGoodTapJump()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.good, EndLevelParameters.TapObstacle.jump);
	}

	public void AddPerfectTapJump()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.perfect, EndLevelParameters.TapObstacle.jump);
	}

	public void AddBadTapTeleport()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.bad, EndLevelParameters.TapObstacle.teleport);
	}

	public void AddGoodTapTeleport()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.good, EndLevelParameters.TapObstacle.teleport);
	}

	public void AddPerfectTapTeleport()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.perfect, EndLevelParameters.TapObstacle.teleport);
	}

	public void AddBadTapBarrier()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.bad, EndLevelParameters.TapObstacle.barrier);
	}
	
	public void AddGoodTapBarrier()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.good, EndLevelParameters.TapObstacle.barrier);
	}
	
	public void AddPerfectTapBarrier()
	{
		endLevelParameters.AddTapCounter(EndLevelParameters.TapQuality.perfect, EndLevelParameters.TapObstacle.barrier);
	}

	/// <summary>
	/// Copies the snapshot into a new dictionary so that event-specific keys never enter the shared
	/// state. Keys are unique in the source, so the Add calls cannot collide.
	/// </summary>
	public void TrackEvent(Event eventType) {
		if (disableExponea) {
			return;
		}

		UpdateGameStateParameters();

		var dict = new Dictionary<string, object>();
		currentGameStateParameters.ToList().ForEach(x => dict.Add(x.Key, x.Value));

		switch (eventType)
		{
		case Event.level_start:
			
			// At level_start these are the stored counts before this run.
			dict[StartLevelParameters.Type.losses_before.ToString()] = startLevelParameters.losses_before;
			dict[StartLevelParameters.Type.wins_before.ToString()] = startLevelParameters.wins_before;
			dict[StartLevelParameters.Type.start_cause.ToString()] = startLevelParameters.startCause.ToString();
			dict[StartLevelParameters.Type.level_name.ToString()] = LevelManager.Instance.currentLevelInfo.levelName;
			// Converts the zero-based index into a one-based number. For example, index 0 is
			// reported as level 1.
			dict[StartLevelParameters.Type.level_number.ToString()] = LevelManager.Instance.GetIndexOfLevelInfo(LevelManager.Instance.currentLevelInfo) + 1;
			// The same hard-mode flag also selects which progress, crowns and combo values the
			// highscore getters return.
			dict[StartLevelParameters.Type.level_type.ToString()] = GameManager.Instance.UseHardMode ? "extreme" : "normal";
			dict[StartLevelParameters.Type.consecutive_attempts.ToString()] = startLevelParameters.consecutive_attempts;
			dict[StartLevelParameters.Type.consecutive_attempts_session.ToString()] = startLevelParameters.consecutive_attempts_session;
			dict[StartLevelParameters.Type.highscore_percent.ToString()] = GameDataManager.Instance.GetLevelProgress(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.highscore_crowns.ToString()] = GameDataManager.Instance.GetLevelCrowns(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.highscore_combo.ToString()] = GameDataManager.Instance.GetLevelMaxCombo(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.attempts_total.ToString()] = startLevelParameters.attempts_total;
			// At level_start the totals simply repeat the stored win and loss counts.
			dict[StartLevelParameters.Type.total_wins.ToString()] = startLevelParameters.wins_before;
			dict[StartLevelParameters.Type.total_fails.ToString()] = startLevelParameters.losses_before;
			// level_taps reports the level's maxCombo value.
			dict[StartLevelParameters.Type.level_taps.ToString()] = LevelManager.Instance.currentLevelInfo.maxCombo;
			dict[StartLevelParameters.Type.level_turns.ToString()] = SceneLookManager.Instance.GetTurnsCount();
			dict[StartLevelParameters.Type.level_jumps.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.jump);
			dict[StartLevelParameters.Type.level_teleports.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.teleport);
			dict[StartLevelParameters.Type.level_barriers.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.barrier);
			dict[StartLevelParameters.Type.time_spent_before.ToString()] = startLevelParameters.time_spent_before;
			// Reported as "temporary" when GameDataManager marks the current level as temporarily
			// unlocked, otherwise as "constant".
			dict[StartLevelParameters.Type.level_unlocked_method.ToString()] = GameDataManager.Instance.IsLevelUnlockedTemporary(GameManager.Instance.currentLevelID) ? "temporary" : "constant";

			break;
			
		case Event.level_end:

			// By level_end OnEndGame has already run, but the win and loss counters have not yet
			// been incremented.
			dict[StartLevelParameters.Type.losses_before.ToString()] = startLevelParameters.losses_before;
			dict[StartLevelParameters.Type.wins_before.ToString()] = startLevelParameters.wins_before;
			dict[StartLevelParameters.Type.start_cause.ToString()] = startLevelParameters.startCause.ToString();
			dict[StartLevelParameters.Type.level_name.ToString()] = LevelManager.Instance.currentLevelInfo.levelName;
			dict[StartLevelParameters.Type.level_number.ToString()] = LevelManager.Instance.GetIndexOfLevelInfo(LevelManager.Instance.currentLevelInfo) + 1;
			dict[StartLevelParameters.Type.level_type.ToString()] = GameManager.Instance.UseHardMode ? "extreme" : "normal";
			dict[StartLevelParameters.Type.consecutive_attempts.ToString()] = startLevelParameters.consecutive_attempts;
			dict[StartLevelParameters.Type.consecutive_attempts_session.ToString()] = startLevelParameters.consecutive_attempts_session;
			// These are the best values read after the run, while the previous_ keys below hold
			// the values captured at start.
			dict[StartLevelParameters.Type.highscore_percent.ToString()] = GameDataManager.Instance.GetLevelProgress(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.highscore_crowns.ToString()] = GameDataManager.Instance.GetLevelCrowns(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.highscore_combo.ToString()] = GameDataManager.Instance.GetLevelMaxCombo(GameManager.Instance.currentLevelID, GameManager.Instance.UseHardMode);
			dict[StartLevelParameters.Type.attempts_total.ToString()] = startLevelParameters.attempts_total;
			dict[StartLevelParameters.Type.level_taps.ToString()] = LevelManager.Instance.currentLevelInfo.maxCombo;
			dict[StartLevelParameters.Type.level_turns.ToString()] = SceneLookManager.Instance.GetTurnsCount();
			dict[StartLevelParameters.Type.level_jumps.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.jump);
			dict[StartLevelParameters.Type.level_teleports.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.teleport);
			dict[StartLevelParameters.Type.level_barriers.ToString()] = SceneLookManager.Instance.GetBricksOfTypeCount(Brick.BehaviourType.barrier);
			dict[StartLevelParameters.Type.time_spent_before.ToString()] = startLevelParameters.time_spent_before;
			dict[StartLevelParameters.Type.level_unlocked_method.ToString()] = GameDataManager.Instance.IsLevelUnlockedTemporary(GameManager.Instance.currentLevelID) ? "temporary" : "constant";
			dict[StartLevelParameters.Type.previous_highscore_percent.ToString()] = startLevelParameters.previous_highscore_percent;
			dict[StartLevelParameters.Type.previous_highscore_crowns.ToString()] = startLevelParameters.previous_highscore_crowns;
			dict[StartLevelParameters.Type.previous_highscore_combo.ToString()] = startLevelParameters.previous_highscore_combo;
			// Rounds to two decimals using Math.Round's default rounding, which sends midpoints to
			// the even digit. For example, 12.3456 seconds becomes 12.35.
			dict[EndLevelParameters.Type.run_duration.ToString()] = Math.Round(Time.time - startLevelParameters.startTime, 2);
			dict[EndLevelParameters.Type.level_result.ToString()] = endLevelParameters.levelResult.ToString();
			// Crowns and best combo for this run come from PerfectTimeManager. Progress comes from
			// GameplayProgressController.
			dict[EndLevelParameters.Type.level_result_crowns.ToString()] = PerfectTimeManager.Instance.CrownsCount;
			dict[EndLevelParameters.Type.level_result_percent.ToString()] = GameplayProgressController.Instance.currentProgress;
			dict[EndLevelParameters.Type.level_result_best_combo.ToString()] = PerfectTimeManager.Instance.currentMaxCombo;
			// The tap breakdown comes straight from the counters that AddTapCounter filled during
			// this run.
			dict[EndLevelParameters.Type.bad_taps.ToString()] = endLevelParameters.badTaps;
			dict[EndLevelParameters.Type.bad_turns.ToString()] = endLevelParameters.badTapsTurn;
			dict[EndLevelParameters.Type.bad_jumps.ToString()] = endLevelParameters.badTapsJump;
			dict[EndLevelParameters.Type.bad_teleports.ToString()] = endLevelParameters.badTapsTeleport;
			dict[EndLevelParameters.Type.bad_barriers.ToString()] = endLevelParameters.badTapsBarrier;
			dict[EndLevelParameters.Type.good_taps.ToString()] = endLevelParameters.goodTaps;
			dict[EndLevelParameters.Type.good_turns.ToString()] = endLevelParameters.goodTapsTurn;
			dict[EndLevelParameters.Type.good_jumps.ToString()] = endLevelParameters.goodTapsJump;
			dict[EndLevelParameters.Type.good_teleports.ToString()] = endLevelParameters.goodTapsTeleport;
			dict[EndLevelParameters.Type.good_barriers.ToString()] = endLevelParameters.goodTapsBarrier;
			dict[EndLevelParameters.Type.perfect_taps.ToString()] = endLevelParameters.perfectTaps;
			dict[EndLevelParameters.Type.perfect_turns.ToString()] = endLevelParameters.perfectTapsTurn;
			dict[EndLevelParameters.Type.perfect_jumps.ToString()] = endLevelParameters.perfectTapsJump;
			dict[EndLevelParameters.Type.perfect_teleports.ToString()] = endLevelParameters.perfectTapsTeleport;
			dict[EndLevelParameters.Type.perfect_barriers.ToString()] = endLevelParameters.perfectTapsBarrier;
			dict[EndLevelParameters.Type.taps_total.ToString()] = endLevelParameters.tapsTotalCount;
			dict[EndLevelParameters.Type.turns_total.ToString()] = endLevelParameters.turnsTotalCount;
			dict[EndLevelParameters.Type.jumps_total.ToString()] = endLevelParameters.jumpsTotalCount;
			dict[EndLevelParameters.Type.teleports_total.ToString()] = endLevelParameters.teleportsTotalCount;
			dict[EndLevelParameters.Type.barriers_total.ToString()] = endLevelParameters.barriersTotalCount;


			// Possible values:
			// none
			// missed_turn
			// missed_jump
			// missed_teleport
			// missed_barrier
			// unnecessary_tap
			// level_completed
			// tower_hole
			// quit
			if (endLevelParameters.deathCause == EndLevelParameters.DeathCause.level_completed)
			{
				// A completed level sends an empty death_cause. total_wins adds 1 because
				// wins_before is incremented only after this event is built.
				dict[EndLevelParameters.Type.death_cause.ToString()] = string.Empty;
				dict[StartLevelParameters.Type.total_wins.ToString()] = startLevelParameters.wins_before + 1;
				dict[StartLevelParameters.Type.total_fails.ToString()] = startLevelParameters.losses_before;
			}
			else
			{
				// Every other death cause counts as a fail, so total_fails adds 1 ahead of the
				// losses_before increment in HandleOnGameOver.
				dict[EndLevelParameters.Type.death_cause.ToString()] = endLevelParameters.deathCause.ToString();
				dict[StartLevelParameters.Type.total_wins.ToString()] = startLevelParameters.wins_before;
				dict[StartLevelParameters.Type.total_fails.ToString()] = startLevelParameters.losses_before + 1;
			}

			break;

		// No extra keys; the payload holds only the game-state snapshot.
		case Event.run_out_of_lives:

			break;
		}
	}

	/// <summary>
	/// Builds one line per pair in the form [ "key" ] = value. Keys and values are pulled into
	/// separate lists and paired by index, which relies on Dictionary enumerating Keys and Values
	/// in the same order.
	/// </summary>
	private void EditorDebugLogEvent(string eventName, Dictionary<string, object> dict)
	{
		var keys = new List<string>(dict.Keys);
		var values = new List<object>(dict.Values);
		var strDict = string.Empty;

		for (int i = 0; i < keys.Count; i++)
		{
			// The string is built even when the debug flag is off; only the log call depends on
			// the flag.
			strDict += "\n[ \"" + keys[i] + "\" ] \t=\t " + values[i] + ",";
		}

		if (PluginsBinding.Instance.galmelorDebug)
		{
			Debug.Log("[GalmeLor] __<< " + eventName + " >>__ Exponea.TrackEvent: dict.Count = " + dict.Count + ", dict = " + strDict + ", Time = " + Time.time);
		}
	}

	/// <summary>
	/// Adds the mission fields on top of a copy of the snapshot. A null mission_name throws at the
	/// Replace call.
	/// </summary>
	public void TrackMissionEvent(string mission_id,	// The identify for the mission action	// "mission_id": String
	                              string mission_name,	// The name of the mission action	// "mission_name": String
	                              int mission_value,    // The value that has triggered the action	// "mission_value": Integer
	                              string mission_level,	// The actual level (display name of the level) of the user	// "mission_level": String
	                              int mission_reward,	// The reward number for the completed mission	// "mission_reward": Integer
	                              bool extreme,	// The actual level type of the user ("normal" or "extreme")	// "mission_level_type": String
	                              MissionActionType action_type)	// The mission action type	// "action_type": String
	{
		if (disableExponea) {
			return;
		}

		UpdateGameStateParameters();

		var dict = new Dictionary<string, object>();
		currentGameStateParameters.ToList().ForEach(x => dict.Add(x.Key, x.Value));
		dict["mission_id"] = mission_id;
		// Double quotes are stripped from the name before it is stored.
		dict["mission_name"] = mission_name.Replace("\"", string.Empty);
		dict["mission_value"] = mission_value;
		dict["mission_level"] = mission_level;
		// The bool becomes the same "extreme" or "normal" string used in the level events.
		dict["mission_level_type"] = extreme ? "extreme" : "normal";
		dict["mission_reward"] = mission_reward;
		dict["action_type"] = action_type.ToString();
	}
	
	/// <summary>
	/// Copies the snapshot, then adds the reward fields. Both "name" and "type" receive the reward
	/// name.
	/// </summary>
	public void TrackRewardEvent(RewardName name, RewardCauseType cause, int amount)
	{
		if (disableExponea) {
			return;
		}

		UpdateGameStateParameters();

		var dict = new Dictionary<string, object>();
		currentGameStateParameters.ToList().ForEach(x => dict.Add(x.Key, x.Value));
		dict["name"] = name.ToString();
		dict["cause"] = cause.ToString();
		dict["amount"] = amount;
		dict["type"] = name.ToString();
	}

	// purchasedItem: mission name if purchased to skip the mission and amount is 50. 
	// Life and 50 or amount of life purchased for life packages.
	// Ball name OR hat name and then amount of gems.
	public void TrackVirtualPaymentEvent(string purchasedItem, 
	                                     CauseOfResourcesSpend cause,
	                                     int amount, 
	                                     TypeOfResourcesSpend type)
	{
		if (disableExponea) {
			return;
		}

		UpdateGameStateParameters();

		var dict = new Dictionary<string, object>();
		currentGameStateParameters.ToList().ForEach(x => dict.Add(x.Key, x.Value));
		dict["purchased_item"] = purchasedItem;
		dict["cause"] = cause.ToString();
		// The amount is stored as a string here, while the other Track methods store integers.
		dict["amount"] = amount.ToString();
		dict["type"] = type.ToString();
	}

	/// <summary>
	/// The level type comes from GameManager's current hard-mode flag, and ad_type is fixed to
	/// "reward video".
	/// </summary>
	public void TrackVideoAdEvents(Event eventType, VideoAdSource source, string mission_name, string level_name)
	{
		if (disableExponea) {
			return;
		}

		UpdateGameStateParameters();
		
		var dict = new Dictionary<string, object>();
		currentGameStateParameters.ToList().ForEach(x => dict.Add(x.Key, x.Value));
		dict["source"] = source.ToString();
		dict["mission_name"] = mission_name;
		dict["level_name"] = level_name;
		dict["level_type"] = GameManager.Instance.UseHardMode ? "extreme" : "normal";
		dict["ad_type"] = "reward video";
	}

	/// <summary>
	/// Computes the value only once. Once a non-empty string is saved in prefs, later launches read
	/// it back unchanged.
	/// </summary>
	private void SetFirstGameVersion()
	{
		firstGameVersion = GameDataManager.PlayerPrefsGetString("firstGameVersion", string.Empty, true);
		if (string.IsNullOrEmpty(firstGameVersion))
		{
			// The default of 17491 sends a missing FirstLaunchDay to the else branch. A stored
			// value of 17490 or less yields "0.1.0".
			if (GameDataManager.GetInt(GameDataManager.PrefsType.FirstLaunchDay, 17491) <= 17490)
			{
				firstGameVersion = "0.1.0";
			}
			else
			{
				// Otherwise the version string comes from GetAppVersion.
				firstGameVersion = PM.Utils.PMNativeUtils.GetAppVersion();
			}
			// Saved so that later launches take the early path above.
			GameDataManager.PlayerPrefsSetString("firstGameVersion", firstGameVersion, true);
		}
	}
}
