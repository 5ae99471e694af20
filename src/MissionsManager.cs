/*
 * Manages a fixed number of player missions: it draws them from a table of difficulty steps, saves
 * them as a delimited string in game prefs, advances their counters from gameplay events, and pays
 * out experience and diamonds. Start calls PrepareRandomMissions, which either rebuilds the
 * missions from saved data or draws a new set. Gameplay code calls AddMissionCounter or
 * SetMissionCounter, which pass the value to every unfinished ActiveMission and save when any of
 * them completes. Each mission type keeps a step index in prefs, keyed by type or by type and
 * level; a draw moves it forward, and GenerateNewMissions moves it back for missions that were
 * abandoned. Store and reward handlers at the end change the diamond balance held by
 * missionBoardController.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using CodeStage.AntiCheat.ObscuredTypes;
using ObscuredInt = CodeStage.AntiCheat.ObscuredTypes.ObscuredInt;

//For new missions you can:
/*
	a) change of missions count (just modify constMissionsCount)
	b) create mission scopes differents from perLevel and global (modify MissionScope and MissionParameters and constructors in ActiveMission)
		here you can also define a new logic to set a new local variable in ActiveMission: missionScope
	c) create new mission types or modify it:
		c1)	add mission key to missionDescriptionKeys - in the right place, according with the modified MissionType enum
		c2) add new mission to MissionParameters array
		c3) add a new mission type validation in CanShowMission() method
		c4) check result of GetDescription() and GetTranslatedDescription()

	d) create counter types or modify it:
		d1) add new mission counter in the right place of MissinoParameters
		d2) if the new counter type uses a new mission type, modify MissionType enum in the right place, then
			d2a) add mission key to missionDescriptionKeys - in the right place, according with the modified MissionType enum
			d2b) add new mission to MissionParameters array
			d2c) add a new mission type validation in CanShowMission() method
			d2d) check result of GetDescription() and GetTranslatedDescription()
		d3) use a AddMissionCounter( CounterType counterType ) method from the corresponding place of code
*/
public class MissionsManager : MonoBehaviour
{
	/// <summary>
	/// Cached singleton that the Instance getter fills on first access.
	/// </summary>
	private static MissionsManager instance = null;
	/// <summary>
	/// Mission slots, created by PrepareRandomMissions with constMissionsCount entries. An index
	/// into this array is the same index that CollectMission, the board's frame arrays and
	/// missionToUnlockByVideoAd use.
	/// </summary>
	public ActiveMission[] currentActiveMissions;
	/// <summary>
	/// Listeners registered here are invoked by InvokeLevelUpEvent.
	/// </summary>
	public Action OnPlayerLevelUp;

	/// <summary>
	/// Sets the slot count. The drawing logic gives slot 0 a level-progress mission and slot 1 a
	/// combo mission when possible, and fills every other slot from the random global types.
	/// </summary>
	public static int constMissionsCount = 4;

	public MissionsBoardController missionBoardController;
	public bool editorMissionManagerDebug = false;

	/// <summary>
	/// Returns the cached instance, or searches the scene the first time. It yields null when no
	/// MissionsManager exists, and a later call will search again.
	/// </summary>
	public static MissionsManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType(typeof(MissionsManager)) as MissionsManager;
				if(instance == null)
				{
					return null;
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Loaded lazily from prefs. The setter saves the value, reports it as the user level to the
	/// analytics manager, and logs an extra event only when the level is set to exactly 3.
	/// </summary>
	public int PlayerLevel
	{
		get
		{
			// -1 means not loaded yet. A player with nothing stored starts at level 1.
			if( playerLevel == -1 )
				playerLevel = GameDataManager.GetInt( GameDataManager.PrefsType.playerLevel, 1 );
			return playerLevel;
		}
		set
		{
			playerLevel = value;
			GameDataManager.SetInt( GameDataManager.PrefsType.playerLevel, playerLevel );
			ExponeaManager.Instance.UpdateGameState( ExponeaManager.GameStateParameters.user_level,  playerLevel);
			if( playerLevel == 3 )
				EventManager.LogAppsFlyerPlayerLevelEvent();
		}
	}

	/// <summary>
	/// Each level costs expForLevelUp points, and level N begins at (N-1)*expForLevelUp. For
	/// example, with 1000 exp, level 3 and 400 per level: (1000-800)/400 = 0.5. Clamp01 keeps the
	/// result between 0 and 1 when exp has passed the next threshold before PlayerLevel is raised.
	/// </summary>
	public float PlayerLevelUpProgres
	{
		get
		{
			return Mathf.Clamp01( (float)(ExperiencePoints - ( PlayerLevel - 1 ) * expForLevelUp ) / (float)expForLevelUp );
		}
	}

	/// <summary>
	/// Uses the same offset as PlayerLevelUpProgres but is not clamped. With the example above it
	/// gives 200.
	/// </summary>
	public int ExpSinceLastLevelUp
	{
		get
		{
			return ExperiencePoints - ( PlayerLevel - 1 ) * expForLevelUp;
		}
	}

	/// <summary>
	/// With the example above, 400-200 = 200. The result is negative once exp has gone past the
	/// threshold and the level has not been raised yet.
	/// </summary>
	public int ExpToNextLevelUp
	{
		get
		{
			return expForLevelUp - ExpSinceLastLevelUp;
		}
	}

	/// <summary>
	/// Skipped missions count here because UnlockMissionByVideoAd also sets isDone on them. An
	/// empty array gives true.
	/// </summary>
	public bool AllMissionsAreDone
	{
		get
		{
			for( int i=0; i<currentActiveMissions.Length; i++ )
			{
				if( !currentActiveMissions[ i ].isDone )
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Ignores skipped missions. Every other mission must be both done and collected.
	/// </summary>
	public bool AllMissionsAreCollected
	{
		get
		{
			for( int i=0; i<currentActiveMissions.Length; i++ )
			{
				if( currentActiveMissions[ i ].isSkipped )
					continue;
				if( !currentActiveMissions[ i ].isDone )
					return false;
				if( !currentActiveMissions[ i ].isCollected )
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Counts missions that are done and still waiting for CollectMission, leaving out skipped
	/// ones.
	/// </summary>
	public int UncollectedMissionsCount
	{
		get
		{
			int count = 0;
			for( int i=0; i<currentActiveMissions.Length; i++ )
			{
				if( currentActiveMissions[ i ].isSkipped )
					continue;
				if( currentActiveMissions[ i ].isDone && !currentActiveMissions[ i ].isCollected )
					count++;
			}
			return count;
		}
	}

	/// <summary>
	/// Includes skipped missions, since those are also marked done.
	/// </summary>
	public int DoneMissionsCount
	{
		get
		{
			int count = 0;
			for( int i=0; i<currentActiveMissions.Length; i++ )
			{
				if( currentActiveMissions[ i ].isDone )
					count++;
			}
			return count;
		}
	}

	/// <summary>
	/// One row of difficulty settings per MissionType. missionValues holds the target steps in
	/// order of use, and infinite rows keep growing past the last step by infiniteStep.
	/// </summary>
	class MissionParameters
	{
		public int[] missionValues;
		public bool isInfinite;
		public int infiniteStep;
		public MissionScope missionScope;
		public TriggerType triggerType;

		/// <summary>
		/// Finite row: infiniteStep is 0, so any index past the end returns the last value again.
		/// </summary>
		public MissionParameters( int[] values, MissionScope scope, TriggerType trigger_Type )
		{
			missionValues = values;
			isInfinite = false;
			infiniteStep = 0;
			missionScope = scope;
			triggerType = trigger_Type;
		}

		/// <summary>
		/// Infinite row: targets keep rising by step after the listed values are used up.
		/// </summary>
		public MissionParameters( int[] values, int step, MissionScope scope, TriggerType trigger_Type )
		{
			missionValues = values;
			isInfinite = true;
			infiniteStep = step;
			missionScope = scope;
			triggerType = trigger_Type;
		}

		/// <summary>
		/// Returns the listed value while the index is in range, and extends linearly after that.
		/// Example: the turns row has 8 values ending at 500 with step 100, so index 8 gives
		/// 500+100*(8+1-8) = 600 and index 10 gives 800.
		/// </summary>
		public int GetMissionValueForIndex( int index )
		{
			if( missionValues.Length > index )
			{
				return missionValues[ index ];
			}
			else
			{
				return ( missionValues[ missionValues.Length - 1 ] + infiniteStep * ( index + 1 - missionValues.Length ) );
			}
		}
	}

	/// <summary>
	/// missionParameters is indexed by (int)MissionType, so its rows must stay in enum order.
	/// </summary>
	TriggerType GetMissionTriggerType( int missionID )
	{
		return missionParameters[ missionID ].triggerType;
	}

	/// <summary>
	/// Uses the same enum-order indexing as GetMissionTriggerType.
	/// </summary>
	MissionScope GetMissionScope( int missionID )
	{
		return missionParameters[ missionID ].missionScope;
	}

	//level dependant missions (like gold count in level or finish in X % of level)
	int GetMissionValueForMissionPerLevel( int missionID, int levelID )
	{
		// Reads the step index from a prefs key built from type and level, for example
		// "missionValueIndex0level5". Each level keeps its own progression.
		int missionValueIndex = GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID + "level" + levelID, 0, true, true );

		//exceptions
		MissionType type = ( MissionType )missionID;
		int valueToReturn = 0;
		Debug.Log( "___MissionsManager___GetMissionValue: " + ( MissionType )missionID + ": missionValueIndex = " + missionValueIndex + ", level" + levelID );

		//Finish Level X for at least Y percent/Finish level extreme X for at least Y percent
		if( type == MissionType.Finish_Level_X_for_at_least_Y_percent || type == MissionType.Finish_level_extreme_X_for_at_least_Y_percent )
		{
			// Percent missions start from the stored index and skip steps the player has already
			// passed. With steps 20..100, a best of 45 and stored index 0: 20<45 moves to 1, 40<45
			// moves to 2, and 60 stops the loop, so the target is 60. A best of 100 or more
			// returns 100 directly.
			bool extreme = type == MissionType.Finish_level_extreme_X_for_at_least_Y_percent;
			int levelMaxProgress = GameDataManager.Instance.GetLevelProgress( levelID, extreme );
		
			if( levelMaxProgress >= 100 )
				valueToReturn = 100;
			else
			{
				int exceptionsCount = 0;
				while( missionParameters[ missionID ].missionValues[ missionValueIndex ] < levelMaxProgress )
				{
					// Watchdog that stops the search after about 100 iterations.
					if( exceptionsCount++ > 100 )
					{
						Debug.LogError( "[GalmeLor] wd exp" );
						break;
					}
					missionValueIndex++;
				}
				valueToReturn = missionParameters[ missionID ].missionValues[ missionValueIndex ];
			}
		}
		//Make at least combo X in level Y/Make at least combo X in level extreme Y
		else if( type == MissionType.Make_at_least_combo_Y_in_level_X || type == MissionType.Make_at_least_combo_Y_in_level_extreme_X )
		{
			// When the level already has a perfect combo, the target is the level's full maxCombo.
			// Otherwise the best combo is mapped onto the percent steps.
			bool extreme = type == MissionType.Make_at_least_combo_Y_in_level_extreme_X;

			//QUICK andDIRTY
			if( GameDataManager.Instance.IsLevelPerfectCombo( levelID, extreme ) )
			{
				valueToReturn = LevelManager.Instance.levelsInfoList[ levelID ].LevelInfoDataRef.levelInfo.maxCombo;
				Debug.LogError( "levelID = "+ levelID + " IsLevelPerfectCombo!!! extreme = " + extreme );
			}
			else
			{
				// Best combo as an integer percent of the level's maxCombo. For example, a best of
				// 30 out of 120 gives 25.
				int levelMaxComboPercentage = (int)(  (float)( GameDataManager.Instance.GetLevelMaxCombo( levelID, extreme ) * 100 ) / (float)LevelManager.Instance.levelsInfoList[ levelID ].LevelInfoDataRef.levelInfo.maxCombo );

				Debug.Log( "levelID = "+ levelID + ", levelMaxComboPercentage = " + levelMaxComboPercentage + ", maxCombo = " + LevelManager.Instance.levelsInfoList[ levelID ].LevelInfoDataRef.levelInfo.maxCombo + ", extreme = " + extreme );

				int exceptionsCount = 0;
				// Moves past steps below that percent but never beyond the last index. With 25,
				// the index moves from 0 to 1, which is the 40 step.
				while( missionParameters[ missionID ].missionValues[ missionValueIndex ] < levelMaxComboPercentage )
				{
					if( exceptionsCount++ > 1000 )
					{
						Debug.LogError( "[GalmeLor] wd exp" );
						break;
					}
					if( missionParameters[ missionID ].missionValues.Length > ( missionValueIndex + 1 ) )
						missionValueIndex++;
				}
					
				// Turns the percent step back into a combo count: 40*0.01*120 = 48, with the
				// fraction cut off.
				valueToReturn = (int)(missionParameters[ missionID ].missionValues[ missionValueIndex ] * 0.01f * LevelManager.Instance.levelsInfoList[ levelID ].LevelInfoDataRef.levelInfo.maxCombo );
			}
		}
		//all other
		else
		{
			// All other per-level types use the stored step as it is. The write below never stores
			// an index past the last element.
			valueToReturn = missionParameters[ missionID ].missionValues[ missionValueIndex ];
		}

		// Stores the next index for this type and level only while another step exists. The value
		// written is based on the index the loops may have advanced, so skipped steps are kept. In
		// the percent example the stored index becomes 3, and a row already at its last step stays
		// there.
		if( missionParameters[ missionID ].missionValues.Length > ( missionValueIndex + 1 ) )
			GameDataManager.PlayerPrefsSetInt( "missionValueIndex" + missionID + "level" + levelID, missionValueIndex + 1, true );
		
		Debug.Log("GetMissionValue: " + type + ": toReturn = " + valueToReturn + ", missionValueIndex = " + missionValueIndex + ", level = " + levelID );
		return valueToReturn;
	}

	/// <summary>
	/// Global missions share one index per type. The method returns the value at the stored index
	/// and saves index+1 with no upper limit, because GetMissionValueForIndex handles indexes past
	/// the list.
	/// </summary>
	int GetMissionValue( int missionID )
	{
		int missionValueIndex = GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID, 0, true, true );

		GameDataManager.PlayerPrefsSetInt( "missionValueIndex" + missionID, missionValueIndex + 1, true );
		Debug.Log ("___MissionsManager___ GetMissionValue for mission " + ( MissionType )missionID + " (global): " + missionParameters[ missionID ].GetMissionValueForIndex( missionValueIndex ) );
		return missionParameters[ missionID ].GetMissionValueForIndex( missionValueIndex );
	}

	/// <summary>
	/// After a draw this is one past the index that was drawn, except when the index stopped at the
	/// last step. Callers subtract 1.
	/// </summary>
	int GetMissionIndexForMissionPerLevel( int missionID, int levelID )
	{
		return GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID + "level" + levelID, 0, true, true );
	}

	/// <summary>
	/// Same as the per-level version, using the key that has no level part.
	/// </summary>
	int GetMissionIndex( int missionID )
	{
		return GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID , 0, true, true );
	}

	/// <summary>
	/// Steps the global index back by one, never going below 0. GenerateNewMissions uses it so that
	/// an unfinished mission's target is offered again in the next draw.
	/// </summary>
	void RevertMissionValueIndex( int missionID )
	{
		int missionValueIndex = GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID, 0, true, true );
		if( missionValueIndex > 0 )
			GameDataManager.PlayerPrefsSetInt( "missionValueIndex" + missionID, missionValueIndex - 1, true );
	}

	/// <summary>
	/// Per-level version of the step back, also stopping at 0.
	/// </summary>
	void RevertMissionValueIndexForMissionPerLevel( int missionID, int levelID )
	{
		int missionValueIndex = GameDataManager.PlayerPrefsGetInt( "missionValueIndex" + missionID + "level" + levelID, 0, true, true );

		if( missionValueIndex > 0 )
			GameDataManager.PlayerPrefsSetInt( "missionValueIndex" + missionID + "level" + levelID, missionValueIndex - 1, true );
	}

	/// <summary>
	/// Adds val to the counter of every mission that is not done yet. Each mission applies its own
	/// type and level filters. A mission that completes during this call shows a gameplay
	/// notification and sends analytics. If any mission completed, the state is saved and the chest
	/// flag is set once every mission is done.
	/// </summary>
	public void AddMissionCounter( CounterType type, int val = 1 )
	{
		bool anyMissionDone = false;
		for( int i=0; i<currentActiveMissions.Length; i++ )
		{
			if( currentActiveMissions[ i ].isDone )
				continue;

			// perLevel missions compare this level ID against their own levelID and ignore counts
			// from other levels.
			currentActiveMissions[ i ].ApplyAddCounter( type, val, GameManager.Instance.currentLevelID, false );
			if( currentActiveMissions[ i ].isDone )
			{
				anyMissionDone = true;
				Instance.missionBoardController.ShowGameplayNotification( currentActiveMissions[ i ] );
				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.exp, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.mission_complete, 100 );
				EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_done, currentActiveMissions[ i ].type, currentActiveMissions[ i ].triggerValue, currentActiveMissions[ i ].levelID );
				ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.complete );
			}
		}

		if( anyMissionDone )
		{
			SaveMissionsData();
			// Saves the cached experiencePoints field as it is.
			GameDataManager.SetInt( GameDataManager.PrefsType.exp, experiencePoints );
			// chestToOpen is the flag that WaitingForOpenChest reads.
			if( AllMissionsAreDone )
				GameDataManager.SetInt( GameDataManager.PrefsType.chestToOpen, 1 );
		}
	}

	/// <summary>
	/// Same flow as AddMissionCounter, except that each matching counter is replaced by val instead
	/// of increased. This fits absolute values such as a finish percent or best combo.
	/// </summary>
	public void SetMissionCounter( CounterType type, int val )
	{
		bool anyMissionDone = false;
		for( int i=0; i<currentActiveMissions.Length; i++ )
		{
			if( currentActiveMissions[ i ].isDone )
				continue;

			currentActiveMissions[ i ].ApplyAddCounter( type, val, GameManager.Instance.currentLevelID, true );
			if( currentActiveMissions[ i ].isDone )
			{
				anyMissionDone = true;
				Instance.missionBoardController.ShowGameplayNotification( currentActiveMissions[ i ] );
				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.exp, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.mission_complete, 100 );
				EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_done, currentActiveMissions[ i ].type, currentActiveMissions[ i ].triggerValue, currentActiveMissions[ i ].levelID );
				ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.complete );
			}
		}

		if( anyMissionDone )
		{
			SaveMissionsData();
			GameDataManager.SetInt( GameDataManager.PrefsType.exp, experiencePoints );
			if( AllMissionsAreDone )
				GameDataManager.SetInt( GameDataManager.PrefsType.chestToOpen, 1 );
		}
	}

	/// <summary>
	/// Loaded lazily using -1 as the not-loaded marker, and saved to prefs on every set.
	/// </summary>
	public int ExperiencePoints
	{
		get
		{
			if( experiencePoints == -1 )
				experiencePoints = GameDataManager.GetInt( GameDataManager.PrefsType.exp, 0 );
			return experiencePoints;
		}
		set
		{
			experiencePoints = value;
			GameDataManager.SetInt( GameDataManager.PrefsType.exp, experiencePoints );
		}
	}

	/// <summary>
	/// The integer value of each member indexes missionParameters, missionDescriptionKeys and
	/// missionDescription. It is also stored in saved mission data and in prefs keys, so reordering
	/// the members breaks all of these. COUNT is the exclusive upper bound for the random draw.
	/// </summary>
	public enum MissionType
	{
		Finish_Level_X_for_at_least_Y_percent,
		Get_exctatly_X_crowns_in_level_Y,
		Turn_down_music_in_settings_and_finish_level_Y,
		Make_at_least_combo_Y_in_level_X,
		Make_X_turns_in_total,
		Travel_X_tiles_in_total,
		Make_X_perfect_gold_taps_in_total,
		Make_X_bad_red_taps_in_total,
		Make_X_medium_orange_taps_in_total,
		Make_X_jumps_in_total,
		Make_X_teleports_in_total,
		Finish_level_extreme_X_for_at_least_Y_percent,
		Make_at_least_combo_Y_in_level_extreme_X,
		COUNT
	};

	/// <summary>
	/// Gameplay counters. ApplyAddCounter maps each counter to the mission type or types it
	/// advances.
	/// </summary>
	public enum CounterType
	{
		//perLevel
		tapPerfect = 0,
		tapGood,
		tabBad,
		combo,
		turn,
		brick,
		jump,
		crowns,
		finishPercent,
		winWithoutMusic,
		teleport,
		COUNT
	}

	/// <summary>
	/// perLevel missions carry a levelID and only count in that level. Global missions use levelID
	/// -1. _none makes the description methods return an empty string.
	/// </summary>
	public enum MissionScope
	{
		perLevel = 0,
		global,
		_none
	}

	//determines level condition (how to check success for mission)
	public enum TriggerType
	{
		/// <summary>
		/// exactly completes only when the counter equals triggerValue. The other two members are
		/// inclusive comparisons handled in CheckIfIsDone.
		/// </summary>
		exactly = 0,
		exactlyOrBiggerThan,
		exactlyOrLowerThan,
		none
	}

	/// <summary>
	/// Slot index that UnlockMissionByVideoAd and GetMissionToUnlockByVideoAdName act on. It is set
	/// from outside this class.
	/// </summary>
	public int missionToUnlockByVideoAd;

	/// <summary>
	/// State of one mission slot. It is serialized to and from a semicolon-separated string by
	/// GetDataString and the string constructor.
	/// </summary>
	[System.Serializable]
	public class ActiveMission
	{
		public MissionType type;
		public int triggerValue;
		/// <summary>
		/// The saved data string does not include reward, so every mission rebuilt from saved data
		/// gets 25.
		/// </summary>
		public int reward = 25;
		public bool isDone;
		public bool isCollected;
		public bool isSkipped;
		public int levelID;
		public int counter;
		public MissionScope missionScope;
		public TriggerType triggerType;

		/// <summary>
		/// Constructor for perLevel missions. isSkipped keeps its default false.
		/// </summary>
		public ActiveMission( MissionType missionType, int val, int level_ID, TriggerType trigger_Type )
		{
			type = missionType;
			triggerValue = val;
			isDone = false;
			isCollected = false;
			levelID = level_ID;
			counter = 0;
			missionScope = MissionScope.perLevel;
			triggerType = trigger_Type;
		}

		/// <summary>
		/// Constructor for global missions, with no level attached.
		/// </summary>
		public ActiveMission( MissionType missionType, int val, TriggerType trigger_Type )
		{
			type = missionType;
			triggerValue = val;
			isDone = false;
			isCollected = false;
			levelID = -1;
			counter = 0;
			missionScope = MissionScope.global;
			triggerType = trigger_Type;
		}

		//data form: type(index); triggerValue; isDone(isCollected); levelID; counter; missionScope(index); triggerType(index)
		public ActiveMission( string data )
		{
			// Expects nine fields, with isSkipped ninth, as GetDataString writes them. When a
			// field fails to parse, the catch logs the error and keeps the fields already set. For
			// example, eight fields leave isSkipped false.
			string[] dataTab = data.Split(';');

			try
			{
				type = ( MissionType )( Int32.Parse( dataTab[ 0 ] ) );
				triggerValue = Int32.Parse( dataTab[ 1 ] );
				isDone = Boolean.Parse( dataTab[ 2 ] );
				isCollected = Boolean.Parse( dataTab[ 3 ] );
				levelID = Int32.Parse( dataTab[ 4 ] );
				counter = Int32.Parse( dataTab[ 5 ] );
				missionScope = (MissionScope)(Int32.Parse( dataTab[ 6 ] ) );
				triggerType = ( TriggerType )( Int32.Parse( dataTab[ 7 ] ) );
				isSkipped = Boolean.Parse ( dataTab[ 8 ] );
			}
			catch( Exception e )
			{
				Debug.LogError("___MissionsManager___ ActiveMission constructor Exception " + e.Message + ", data = " + data + ", dataTab.Length = " + dataTab.Length );
			}
		}

		//data form: type; triggerValue; isDone(isCollected); levelID; counter; missionScope(index); triggerType(index)
		public string GetDataString()
		{
			// Example: "4;120;False;False;-1;37;1;1;False" is a turns mission with target 120 and
			// count 37. Boolean.ToString gives True or False, which Boolean.Parse accepts. Every
			// field is numeric or boolean, so neither ';' nor the '|' used by SaveMissionsData can
			// appear inside one.
			return ( (int)type ).ToString() + ";" +  triggerValue.ToString() + ";" + isDone.ToString() + ";" + isCollected.ToString() + ";" + levelID.ToString() + ";" + counter.ToString() + ";" + ( (int)missionScope ).ToString() + ";" +  ((int)triggerType).ToString() + ";" + isSkipped;
		}

		/// <summary>
		/// These two types are the hard-mode variants. They only accept counters while
		/// GameManager.UseHardMode is true.
		/// </summary>
		public bool IsExtreme
		{
			get
			{
				return ( type == MissionType.Finish_level_extreme_X_for_at_least_Y_percent || type == MissionType.Make_at_least_combo_Y_in_level_extreme_X );
			}
		}

		//--------------------descriptions
		//translated:
		public string GetTranslatedDescription()
		{
			// Looks up the translation key by type, then fills in the level name and target. For
			// example, a crowns mission with target 3 fills _VALUE_ with "3" and _LEVEL_NAME_ with
			// the translated level name.
			if( missionScope == MissionScope.perLevel )
			{
				return Translator.GetValidatedString( missionDescriptionKeys[ (int)type ]).Replace(levelPlaceholder, LevelManager.Instance.GetLevelInfoWithID(levelID).levelNameTranslated).Replace(valuePlaceholder, triggerValue.ToString());
			}
			else if( missionScope == MissionScope.global )
			{
				return Translator.GetValidatedString( missionDescriptionKeys[ (int)type ]).Replace(valuePlaceholder, triggerValue.ToString());
			}
			else
			{
				Debug.LogError( "[GalmeLor] Assert error: ActiveMission.GetTranslatedDescription; missionScope = " + missionScope );
				return string.Empty;
			}
		}

		//not translated - for google analitics event
		public string GetDescription()
		{
			// Untranslated English text, used in analytics events and debug logs.
			if( missionScope == MissionScope.perLevel )
			{
				return missionDescription[ (int)type ].Replace(levelPlaceholder, LevelManager.Instance.GetLevelName(levelID)).Replace(valuePlaceholder, triggerValue.ToString());
			}
			else if( missionScope == MissionScope.global )
			{
				return missionDescription[ (int)type ].Replace(valuePlaceholder, triggerValue.ToString());
			}
			else
			{
				Debug.LogError( "[GalmeLor] Assert error: ActiveMission.GetDescription; missionScope = " + missionScope );
				return string.Empty;
			}
		}

		/// <summary>
		/// Level filter first: a perLevel mission ignores counters reported for any other level.
		/// The switch then returns early when the counter does not belong to this mission's type.
		/// Anything that passes both checks is added or set, and then completion is checked.
		/// </summary>
		public void ApplyAddCounter( CounterType counterType , int val, int _levelID, bool hardSet )
		{
			if( missionScope == MissionScope.perLevel && levelID != _levelID )
			{
				if( counterType == CounterType.winWithoutMusic )
					Debug.LogError ("K...: missionScope = " + missionScope + ", levelID = " + levelID + ", _levelID = " + _levelID );
				return;
			}

			switch( counterType )
			{
			case CounterType.tapPerfect:
				{
					if( type != MissionType.Make_X_perfect_gold_taps_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.tapGood:
				{
					if( type != MissionType.Make_X_medium_orange_taps_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.tabBad:
				{
					if( type != MissionType.Make_X_bad_red_taps_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.combo:
				{
					// Extreme combo missions count only in hard mode. Normal combo missions accept
					// combo counters in either mode.
					if( (type != MissionType.Make_at_least_combo_Y_in_level_X && type != MissionType.Make_at_least_combo_Y_in_level_extreme_X ) || ( type == MissionType.Make_at_least_combo_Y_in_level_extreme_X && !GameManager.Instance.UseHardMode ) )
					{
						return;
					}
					break;
				}
			case CounterType.turn:
				{
					if( type != MissionType.Make_X_turns_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.brick:
				{
					if( type != MissionType.Travel_X_tiles_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.crowns:
				{
					if( type != MissionType.Get_exctatly_X_crowns_in_level_Y )
					{
						return;
					}
					break;
				}
			case CounterType.finishPercent:
				{
					// Same rule for finish percent: the extreme type needs hard mode, the normal
					// type does not.
					if( (type != MissionType.Finish_Level_X_for_at_least_Y_percent && type != MissionType.Finish_level_extreme_X_for_at_least_Y_percent ) || ( type == MissionType.Finish_level_extreme_X_for_at_least_Y_percent && !GameManager.Instance.UseHardMode ) )
					{
						return;
					}
					break;
				}
			case CounterType.winWithoutMusic:
				{
					if( type != MissionType.Turn_down_music_in_settings_and_finish_level_Y )
					{
						return;
					}
					break;
				}
			case CounterType.jump:
				{
					if( type != MissionType.Make_X_jumps_in_total )
					{
						return;
					}
					break;
				}
			case CounterType.teleport:
				{
					if( type != MissionType.Make_X_teleports_in_total )
					{
						return;
					}
					break;
				}
			}

			//otherwise add counter
			if( hardSet )
			{
				// A hard set replaces the counter, so a lower value can overwrite a higher one.
				counter = val;
			}
			else
			{
				counter += val;
			}

			// Completion is checked right after every change.
			CheckIfIsDone();
		}

		/// <summary>
		/// Completion rules. An exactly mission needs an exact match, such as 3 crowns or 1 for the
		/// music mission. The inclusive rules clamp the counter to triggerValue, so a count of 130
		/// on a target of 120 is stored as 120. isCollected is reset on each call.
		/// </summary>
		void CheckIfIsDone()
		{
			switch( triggerType )
			{
			case TriggerType.exactly:
				{
					// With additive updates, a counter that skips past triggerValue can never
					// match. A hard set can still bring it to the exact value later.
					if( counter == triggerValue )
					{
						isDone = true;
					}
					break;
				}
			case TriggerType.exactlyOrBiggerThan:
				{
					if( counter >= triggerValue )
					{
						counter = triggerValue;
						isDone = true;
					}
					break;
				}
			case TriggerType.exactlyOrLowerThan:
				{
					if( counter <= triggerValue )
					{
						counter = triggerValue;
						isDone = true;
					}
					break;
				}
			}

			// Cleared on every check, even when the mission did not complete.
			isCollected = false;

		}

		//for exactlyOrBiggerThan
		public int GetMissionProgress()
		{
			// Integer percent for exactlyOrBiggerThan missions only. For example, 37/120 gives
			// 30.83, truncated to 30. Any other trigger type returns 0.
			if( triggerType ==  TriggerType.exactlyOrBiggerThan )
			{
				return( (int)( (float)counter / (float) triggerValue * 100.0f ) );
			}
			return 0;
		}

		public string GetMissionProgressString()
		{
			if( triggerType ==  TriggerType.exactlyOrBiggerThan )
			{
				// Produces text such as "37/120" for exactlyOrBiggerThan missions and an empty
				// string otherwise.
				return (counter + "/" + triggerValue);
			}
			return string.Empty;
		}

	}



	// ----------------------------------------------------------
	private ObscuredInt playerLevel = -1;
	/// <summary>
	/// Experience needed per player level, held in an ObscuredInt. Being public, the value set in
	/// the inspector replaces 400.
	/// </summary>
	public ObscuredInt expForLevelUp = 400;
	/// <summary>
	/// Translation keys indexed by (int)MissionType, with 13 entries for the 13 types before COUNT.
	/// </summary>
	readonly static string[] missionDescriptionKeys = new string[] { "GetToIn", "GetCrownsIn", "FinishWithoutMusic", "MakeAComboIn", "MakeTurns", "TravelTiles", "MakePerfectTaps", "MakeBadTaps", "MakeMediumTaps", "MakeJumps", "MakeTeleports", "GetToInExtreme", "MakeAComboInExtreme" };
	/// <summary>
	/// English templates in the same order as the keys, containing the placeholders replaced in
	/// GetDescription.
	/// </summary>
	readonly static string[] missionDescription = new string[] { "Get to _VALUE_% in \"_LEVEL_NAME_\"", "Get _VALUE_ crowns in \"_LEVEL_NAME_\"", "Finish \"_LEVEL_NAME_\" without music", "Make a combo _VALUE_ in \"_LEVEL_NAME_\"", "Make _VALUE_ turns", "Travel _VALUE_ tiles", "Make _VALUE_ perfect (gold) taps", "Make _VALUE_ bad (red) taps", "Make _VALUE_ medium (orange) taps", "Make _VALUE_ jumps", "Make _VALUE_ teleports", "Get to _VALUE_% in extreme \"_LEVEL_NAME_\"", "Make a combo _VALUE_ in extreme \"_LEVEL_NAME_\"" };
	/// <summary>
	/// Replaced with the level name in perLevel descriptions.
	/// </summary>
	readonly static string levelPlaceholder = "_LEVEL_NAME_";
	/// <summary>
	/// Replaced with triggerValue in every description.
	/// </summary>
	readonly static string valuePlaceholder = "_VALUE_";
	/// <summary>
	/// -1 marks experience as not loaded yet. ExperiencePoints loads it on first read.
	/// </summary>
	private ObscuredInt experiencePoints = -1;
	//array over mission for drawning
	MissionParameters[] missionParameters = new MissionParameters[] {
		new MissionParameters( new int[]{ 20, 40, 60, 80, 100 }, MissionScope.perLevel, TriggerType.exactlyOrBiggerThan ),//Finish_Level_X_for_at_least_Y_percent - measured in percent levels progress
		new MissionParameters( new int[]{ 3 }, MissionScope.perLevel, TriggerType.exactly ),//Get_exctatly_X_crowns_in_level_Y ( 3 crowns )
		new MissionParameters( new int[]{ 1 }, MissionScope.perLevel, TriggerType.exactly ),//Turn off music and finish level Y
		new MissionParameters( new int[]{ 20, 40, 60, 80, 100}, MissionScope.perLevel, TriggerType.exactlyOrBiggerThan ),//Make_at_least_combo_Y_in_level_X
		new MissionParameters( new int[]{ 60, 120, 180, 240, 300, 360, 420, 500 }, 100, MissionScope.global, TriggerType.exactlyOrBiggerThan ),//Make_X_turns_in_total,
		new MissionParameters( new int[]{ 300, 500, 700, 900, 1100, 1300, 1500, 1700 }, 200, MissionScope.global, TriggerType.exactlyOrBiggerThan ),//Travel_X_tiles_in_total
		new MissionParameters( new int[]{ 5, 10, 20, 30, 40, 50, 60, 80, 100 }, 50, MissionScope.global, TriggerType.exactlyOrBiggerThan  ),//Make_X_perfect_gold_taps_in_total
		new MissionParameters( new int[]{ 5, 10, 20, 30, 40, 50, 60, 80, 100 }, 50, MissionScope.global, TriggerType.exactlyOrBiggerThan  ),//Make_X_bad_red_taps_in_total
		new MissionParameters( new int[]{ 5, 10, 20, 30, 40, 50, 60, 80, 100 }, 50, MissionScope.global, TriggerType.exactlyOrBiggerThan  ),//Make_X_medium_orange_taps_in_total
		new MissionParameters( new int[]{ 5, 10, 20, 30, 40, 50, 60, 80, 100 }, 50, MissionScope.global, TriggerType.exactlyOrBiggerThan  ),//Make_X_jumps_in_total
		new MissionParameters( new int[]{ 5, 10, 20, 30, 40, 50, 60, 80, 100 }, 50, MissionScope.global, TriggerType.exactlyOrBiggerThan  ),//Make_X_teleports_in_total
//both mission type from category extreme:
//Finish level extreme X for at least Y percent
new MissionParameters( new int[]{ 20, 40, 60, 80, 100 }, MissionScope.perLevel, TriggerType.exactlyOrBiggerThan ),
//Make at least combo X in level extreme Y 
new MissionParameters( new int[]{ 20, 40, 60, 80, 100 }, MissionScope.perLevel, TriggerType.exactlyOrBiggerThan ),
	};

	/// <summary>
	/// Subscribes to level, game and language events, then loads or draws missions. It needs
	/// LevelManager and GameManager instances to exist already at Start.
	/// </summary>
	void Start()
	{
		Translator.LanguageChanged += HandleLanguageChange;
		LevelManager.Instance.OnLevelLoadIsDone += HandleOnLevelLoadIsDone;
		GameManager.Instance.OnGameLevelWin += HandleOnGameEnd;
		// A win and a game over both end the run by saving mission state.
		GameManager.Instance.OnGameOver += HandleOnGameEnd;

		PrepareRandomMissions ();
		missionBoardController.UpdateMissionsIcons ();
	}
		
	void HandleOnLevelLoadIsDone(int levelID)
	{
	}

	void HandleOnGameEnd()
	{
		SaveMissionsData ();
	}

	void HandleLanguageChange (string langName)
	{
	}

	/// <summary>
	/// Picks random levels until it finds an unlocked one. After 1000 failed tries it stops and
	/// returns the last pick even if that level is locked.
	/// </summary>
	int GetUnlockedLevelRandomID()
	{
		int levelID = -1;

		int exceptionsCount = 0;
		do
		{
			if( exceptionsCount++ > 1000 )
			{
				Debug.LogError( "[GalmeLor] wd exp" );
				break;
			}
			levelID = UnityEngine.Random.Range (0, LevelManager.Instance.LevelsCount);
		} while( !GameDataManager.Instance.IsLevelUnlocked ( levelID ) );
		return levelID;
	}

	int GetLevelRandomID()
	{
		return UnityEngine.Random.Range (0, LevelManager.Instance.LevelsCount);;
	}

	/// <summary>
	/// Eligibility of random mission types. A combo mission needs an unlocked level without a
	/// perfect combo. An extreme combo also needs that level at 100% normal progress. Jumps and
	/// teleports need the level found by name to be unlocked. Every other type is always allowed.
	/// </summary>
	bool CanShowMission( int missionID )
	{
		switch( (MissionType) missionID )
		{
		case MissionType.Make_at_least_combo_Y_in_level_X:
			{
				for( int i=0; i<LevelManager.Instance.LevelsCount; i++ )
				{
					if( GameDataManager.Instance.IsLevelUnlocked( i ) && !GameDataManager.Instance.IsLevelPerfectCombo( i, false ) )
					{
						Debug.Log ("___MissionsManager___ CanShowComboMission TRUE (i = " + i + ")");
						return true;
					}
				}

				return false;
			}
		case MissionType.Make_at_least_combo_Y_in_level_extreme_X:
			{
				for( int i=0; i<LevelManager.Instance.LevelsCount; i++ )
				{
					if( GameDataManager.Instance.IsLevelUnlocked( i ) && GameDataManager.Instance.GetLevelProgress( i, false ) >= 100 && !GameDataManager.Instance.IsLevelPerfectCombo( i , true ) )
					{
						return true;
					}
				}

				return false;
			}
		case MissionType.Make_X_jumps_in_total:
			{
				if( GameDataManager.Instance.IsLevelUnlocked( LevelManager.Instance.GetLevelIDWithName( "Castle" ) ) )
					return true;
				return false;
			}
		case MissionType.Make_X_teleports_in_total:
			{
				if( GameDataManager.Instance.IsLevelUnlocked( LevelManager.Instance.GetLevelIDWithName( "Desert" ) ) )
					return true;
				return false;
			}
		default:
			return true;
		}
	}

	/// <summary>
	/// Reads a flag stored under a key such as "mu2-5", meaning type 2 on level 5, where 1 means
	/// used. SetMissionPerLevelAsUsed writes it.
	/// </summary>
	bool MissionPerLevelWasUsed( int missionID, int levelID )
	{
		return GameDataManager.PlayerPrefsGetInt( "mu" + missionID + "-" + levelID, 0, true, true ) == 1;
	}

	public void SetMissionPerLevelAsUsed( int missionID, int levelID )
	{
		GameDataManager.PlayerPrefsSetInt( "mu" + missionID + "-" + levelID, 1, true );
	}

	/// <summary>
	/// Extreme variants are allowed on a level that has 3 crowns in normal mode, and only once the
	/// player is level 8 or higher.
	/// </summary>
	bool CanUseExtremeModeMission( int levelID )
	{
		return ( GameDataManager.Instance.GetLevelCrowns ( levelID , false ) == 3 && PlayerLevel >= 8);
	}

	/// <summary>
	/// With forceNew false, it first tries to restore the saved missions. An empty or missing save,
	/// or forceNew, leads to a fresh draw. Either way the board is refreshed at the end.
	/// </summary>
	void PrepareRandomMissions( bool forceNew=false )
	{
		// On the load path, slots whose data entry is empty stay null.
		currentActiveMissions = new ActiveMission[constMissionsCount];
		string missionsData = string.Empty;

		if( !forceNew )
		{
			missionsData = LoadMissionsData();
		}

		// Fresh draw path. Each draw also advances the board's change-interval index.
		if( string.IsNullOrEmpty( missionsData ) )
		{
			missionBoardController.IncrementMissionChangeIntervalIndex();

			Debug.Log("___MissionsManager___ 0 forceNew = " + forceNew );

			// Types drawn randomly last time, saved as text such as "4|7|9|". The empty entry
			// after the trailing '|' is skipped.
			List<int> lastUsedMissionTypeIDs = new List<int>();
			List<int> usedMissionTypeIDs = new List<int>();
			string lastUsedMissionsData = GameDataManager.GetString( GameDataManager.PrefsType.lastUsedMissions, string.Empty );
			Debug.Log("lastUsedMissionsData GetString: " + lastUsedMissionsData );
			if( string.IsNullOrEmpty( lastUsedMissionsData ) )
			{
				Debug.Log ("lastUsedMissionsData id NULL or empty");
			}
			else
			{
				Debug.Log("lastUsedMissionsData = " + lastUsedMissionsData);
				string[] dataTab = lastUsedMissionsData.Split('|');
				for(int i=0; i<dataTab.Length; i++ )
				{
					if(!string.IsNullOrEmpty(dataTab[i]))
					{
						lastUsedMissionTypeIDs.Add(Int32.Parse(dataTab[i]));
					}
				}
			}
				
			// Marks levels already given to slot 0 or 1, so those two slots get different levels
			// when enough levels are unlocked.
			bool[] usedLevels = new bool[LevelManager.Instance.LevelsCount];
			int unlockedLevelsCount = GameDataManager.Instance.GetUnlockedLevelsCount();

			try
			{
				for( int i = 0; i < currentActiveMissions.Length; i++)
				{
					//get level for mission type - from first and second missions - global:

					int tmpLevelID = -1;
					int exceptionsCount = 0;
					bool useExtreme = false;
					bool levelIsFinishedIn100Percent = false;
					bool missionsAllowedAfterLevelIsFinishIn100PercentIsSelected = true;

					// Only slots 0 and 1 are tied to a level. Later slots use tmpLevelID -1.
					if( i <= 1 )
					{
						do
						{
							if( exceptionsCount++ > 1000 )
							{
								Debug.LogError( "[GalmeLor] wd exp, i = " + i + ", usedLevels.Length = " + usedLevels.Length );
								break;
							}
							//First and second missions will be from unlocked levels ONLY!
							tmpLevelID = GetUnlockedLevelRandomID();

							// When fewer levels are unlocked than slot i needs, the search stops
							// and keeps the current pick. With one unlocked level, slot 1 reuses
							// the level chosen for slot 0.
							if( unlockedLevelsCount <= i )
							{
								if( PluginsBinding.Instance.galmelorDebug )
									Debug.Log( "[GalmeLor] !(unlockedLevelsCount<i); unlockedLevelsCount = " + unlockedLevelsCount + ", i = " + i );
								
								break;
							}
						}
						while( usedLevels[ tmpLevelID ] );
					
						usedLevels[ tmpLevelID ] = true;

						// Random.Range(0,2) with integers returns 0 or 1, so an eligible level has
						// a 50% chance of getting an extreme mission.
						if( CanUseExtremeModeMission( tmpLevelID ) )
						{
							if( UnityEngine.Random.Range(0,2) == 1 )
							{
								useExtreme = true;
							}
						}

						// Progress is checked in whichever mode was chosen.
						levelIsFinishedIn100Percent = ( GameDataManager.Instance.GetLevelProgress( tmpLevelID, useExtreme ) == 100 );

						if( useExtreme )
						{
							if( levelIsFinishedIn100Percent )
							{
								// An extreme level already at 100% has no level-progress mission
								// left, so slot 0 falls through to the random draw.
								missionsAllowedAfterLevelIsFinishIn100PercentIsSelected = false;
							}
						}
						else
						{
							if( levelIsFinishedIn100Percent )
							{
								// A normal level at 100% whose music mission (type 2) is used also
								// has nothing left, so slot 0 falls through to the random draw.
								if( MissionPerLevelWasUsed( 2, tmpLevelID ) )
								{
									missionsAllowedAfterLevelIsFinishIn100PercentIsSelected = false;
								}
							}
						}

					}
					else
					{
						tmpLevelID = -1;
					}

					if( PluginsBinding.Instance.galmelorDebug )
						Debug.Log("[GalmeLor :_____: MissionsManager ] i = " + i + ",\n unlockedRandomLevelID = " + tmpLevelID + ", \nlevel name: " + LevelManager.Instance.GetLevelInfoWithID( tmpLevelID ).levelName + ",\n useExtreme = " + useExtreme );

					// Slot 0 follows this sequence. An extreme pick gets extreme percent.
					// Otherwise, percent is drawn until the level reaches 100%, then crowns, and
					// then music once crowns (type 1) has been marked used.
					if( i < 1 && missionsAllowedAfterLevelIsFinishIn100PercentIsSelected )
					{
						MissionType tmpMissionType;

						if( useExtreme )
						{
							tmpMissionType = MissionType.Finish_level_extreme_X_for_at_least_Y_percent;
						}
						else if( levelIsFinishedIn100Percent )
						{
							if( MissionPerLevelWasUsed( 1, tmpLevelID ) )
							{
								tmpMissionType = MissionType.Turn_down_music_in_settings_and_finish_level_Y;
							}
							else
							{
								tmpMissionType = MissionType.Get_exctatly_X_crowns_in_level_Y;
							}
						}
						else
						{
							tmpMissionType = MissionType.Finish_Level_X_for_at_least_Y_percent;
						}

						int missionValue = GetMissionValueForMissionPerLevel( ( int )tmpMissionType, tmpLevelID );
						currentActiveMissions[ i ] = new ActiveMission( tmpMissionType, missionValue, tmpLevelID, GetMissionTriggerType( (int)tmpMissionType ) );

						// The stored index minus one is the step just drawn. A drawn event is sent
						// only for steps 0 to 10.
						int tmpMissionIndex = GetMissionIndexForMissionPerLevel( ( int )tmpMissionType, tmpLevelID ) - 1;
						if( tmpMissionIndex <= 10 )
						{
							EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_drawn, tmpMissionType, missionValue, tmpLevelID );
						}
						ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.receive );

						if( PluginsBinding.Instance.galmelorDebug )
							Debug.Log("[GalmeLor :: MissionsManager] i==" + i + " >>> tmpLevelID = " + tmpLevelID + ", missionType = " + tmpMissionType + ", missionValue = " + missionValue + ", triggerValue = " + currentActiveMissions[ i ].triggerValue + ", levelIsFinishedIn100Percent = " + levelIsFinishedIn100Percent + ", currentActiveMissions[ i ].type = " + currentActiveMissions[ i ].type + ", useExtreme = " + useExtreme );
					}
					else
					{
						//extreme combo mission - special case if 1 line is extreme combo mission then second line is normal combo mission or vice versa
						if( i == 1 && ( (useExtreme && CanShowMission( (int)MissionType.Make_at_least_combo_Y_in_level_extreme_X ) ) || ( !useExtreme && CanShowMission( (int)MissionType.Make_at_least_combo_Y_in_level_X ) ) ) )
						{
							// Slot 1 gets a combo mission in the chosen mode when CanShowMission
							// allows it. A level that already has a perfect combo is replaced by a
							// random unlocked level that has neither a perfect combo nor a slot 0
							// use.
							exceptionsCount = 0;
							//firts level must be with combo less than perfect combo
							if( GameDataManager.Instance.IsLevelPerfectCombo( tmpLevelID, useExtreme ) )
							{
								do
								{
									if( exceptionsCount++ > 1000 )
									{
										Debug.LogError( "[GalmeLor] wd exp" );
										break;
									}
									tmpLevelID = GetUnlockedLevelRandomID();
								} while( GameDataManager.Instance.IsLevelPerfectCombo ( tmpLevelID, useExtreme ) || usedLevels[ tmpLevelID ] );

								if( PluginsBinding.Instance.galmelorDebug )
									Debug.Log("[GalmeLor :: MissionsManager] new unlockedRandomLevelID = " + tmpLevelID );
							}
							MissionType tmpMissionType;
							if( useExtreme )
							{
								tmpMissionType = MissionType.Make_at_least_combo_Y_in_level_extreme_X;
							}
							else
							{
								tmpMissionType = MissionType.Make_at_least_combo_Y_in_level_X;
							}

							int missionValue = GetMissionValueForMissionPerLevel( ( int )tmpMissionType, tmpLevelID );
							currentActiveMissions[ i ] = new ActiveMission( tmpMissionType, missionValue, tmpLevelID, GetMissionTriggerType( (int)tmpMissionType ) );

							int tmpMissionIndex = GetMissionIndexForMissionPerLevel( ( int )tmpMissionType, tmpLevelID ) - 1;
							if( tmpMissionIndex <= 10 )
							{
								EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_drawn, tmpMissionType, missionValue, tmpLevelID );
							}
							ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.receive );
							if( PluginsBinding.Instance.galmelorDebug )
								Debug.Log("[GalmeLor :: MissionsManager] i==" + i + " >>> tmpLevelID = " + tmpLevelID + ", missionType = " + tmpMissionType + ", missionValue = " + missionValue + ", triggerValue = " + currentActiveMissions[ i ].triggerValue + ", levelIsFinishedIn100Percent = " + levelIsFinishedIn100Percent + ", currentActiveMissions[ i ].type = " + currentActiveMissions[ i ].type + ", useExtreme = " + useExtreme );
						}
						else
						{
							// Reached by slot 0 when it has no level mission left, by slot 1 when
							// no combo mission fits, and by every later slot.
							bool forceAllMissions = false;

							// The no-repeat rule for last draw's types is dropped once the used
							// and previous lists hold 7 or more, for example 4 types from last
							// time plus 3 chosen now. The range below yields 7 usable types.
							if( ( usedMissionTypeIDs.Count + lastUsedMissionTypeIDs.Count ) >= 7 )
							{
								forceAllMissions = true;
							}

							exceptionsCount = 0;

							MissionType tmpMissionType = default( MissionType );
							bool watchdogExceeded = false;

							// Random.Range excludes COUNT, so types 4 to 12 are drawn. The inner
							// loop rejects types from the previous draw. The outer loop rejects
							// repeats within this draw, ineligible types and the two extreme
							// types, leaving 4 to 10. When the watchdog trips, both loops end with
							// the last type drawn.
							do
							{
								do
								{
									if( exceptionsCount++ > 1000 )
									{
										Debug.LogError( "[GalmeLor] wd exp" );
										watchdogExceeded = true;
										break;
									}

									//QUICK dirty
									tmpMissionType = (MissionType)UnityEngine.Random.Range( (int)MissionType.Make_X_turns_in_total, (int)MissionType.COUNT );
								}
								while( !forceAllMissions && lastUsedMissionTypeIDs.Contains( (int)tmpMissionType ) );
							}
							while( !watchdogExceeded && ( usedMissionTypeIDs.Contains( (int)tmpMissionType ) || !CanShowMission( (int)tmpMissionType ) || tmpMissionType == MissionType.Finish_level_extreme_X_for_at_least_Y_percent  || tmpMissionType == MissionType.Make_at_least_combo_Y_in_level_extreme_X ) );

							// Moves the global step index forward for this type.
							int missionValue = GetMissionValue( ( int )tmpMissionType );

							int _tmpLevelID = -1;
							// Types 4 to 10 are all global in the table. The perLevel case assigns
							// a random unlocked level if a row's scope changes.
							switch( GetMissionScope( ( int )tmpMissionType ) )
							{
							case MissionScope.global:
								{
									currentActiveMissions[ i ] = new ActiveMission( tmpMissionType, missionValue, GetMissionTriggerType( (int)tmpMissionType ) );
									break;
								}
							case MissionScope.perLevel:
								{
									_tmpLevelID = GetUnlockedLevelRandomID();
									currentActiveMissions[ i ] = new ActiveMission( tmpMissionType, missionValue, _tmpLevelID, GetMissionTriggerType( (int)tmpMissionType ) );
									break;
								}
							}
							// Prevents repeats later in this draw, and is saved below for the next
							// draw's no-repeat check.
							usedMissionTypeIDs.Add((int)tmpMissionType );

							int tmpMissionIndex = GetMissionIndex( ( int )tmpMissionType ) - 1;
							if( tmpMissionIndex <= 10 )
							{
								EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_drawn, tmpMissionType, missionValue, _tmpLevelID );
							}
							ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.receive );

							if( PluginsBinding.Instance.galmelorDebug )
								Debug.Log("[GalmeLor :: MissionsManager] i==" + i + " >>> tmpLevelID = " + tmpLevelID + ", missionType = " + tmpMissionType + ", missionValue = " + missionValue + ", triggerValue = " + currentActiveMissions[ i ].triggerValue + ", levelIsFinishedIn100Percent = " + levelIsFinishedIn100Percent + ", currentActiveMissions[ i ].type = " + currentActiveMissions[ i ].type + ", useExtreme = " + useExtreme );
						}
					}
				}
			}
			catch( Exception e)
			{
				Debug.LogError("[GalmeLor] Eeeexception! Message = " + e.Message + ", Data = " + e.Data + ", StackTrace = " + e.StackTrace );
			}

			// Only types from the random path are recorded. Per-level missions from slots 0 and 1
			// are not added to this list.
			lastUsedMissionsData = string.Empty;
			for(int i=0; i<usedMissionTypeIDs.Count; i++ )
			{
				lastUsedMissionsData +=  ( usedMissionTypeIDs[ i ].ToString() ) + "|";
			}
			GameDataManager.SetString( GameDataManager.PrefsType.lastUsedMissions, lastUsedMissionsData );
			if( PluginsBinding.Instance.galmelorDebug )
				Debug.Log("lastUsedMissionsData SetString: " + lastUsedMissionsData );

			// Runs after the no-repeat list is written and before saving, so the saved string
			// holds the array as Randomize leaves it.
			GalmeLorExtensions.Randomize<ActiveMission>( currentActiveMissions );

			SaveMissionsData();
		}
		else
		{
			try
			{
				if( PluginsBinding.Instance.galmelorDebug )
					Debug.Log("___MissionsManager___ 1 forceNew = " + forceNew );
				// Mission strings separated by '|'. The save ends with a trailing '|', which adds
				// one empty entry after the last mission.
				string[] dataTab = missionsData.Split('|');
				
				for(int i = 0; i < currentActiveMissions.Length; i++)
				{
					if( !string.IsNullOrEmpty( dataTab[ i ] ) )
					{
						currentActiveMissions[ i ] = new ActiveMission( dataTab[ i ] );
					}
				}
			}
			catch( Exception e)
			{
				// Any failure here, such as fewer saved entries than slots, discards the save and
				// draws fresh missions. Passing true skips loading, so this cannot recurse again.
				Debug.LogError("[GalmeLor] Eeeexception! Message = " + e.Message + ", Data = " + e.Data + ", StackTrace = " + e.StackTrace );
				PrepareRandomMissions( true );
				return;
			}
		}

		if( PluginsBinding.Instance.galmelorDebug )
		{
			string missionDesc = string.Empty;
			for(int i = 0;i < currentActiveMissions.Length;i++)
			{
				missionDesc += i + ". " + (currentActiveMissions[ i ].GetDescription()) +"\n";
			}
			Debug.Log( "__\n" + missionDesc );
		}

		missionBoardController.UpdateBoard( false );
	}

	/// <summary>
	/// Writes each mission's data string followed by '|'. For example, two missions give
	/// "0;60;False;False;5;0;0;1;False|4;120;False;False;-1;37;1;1;False|". It then refreshes the
	/// board and saves. Every slot must be non-null.
	/// </summary>
	public void SaveMissionsData()
	{
		string missionsData = string.Empty;

		for(int i=0; i<currentActiveMissions.Length; i++)
		{
			missionsData += currentActiveMissions[i].GetDataString()+"|";
		}
		GameDataManager.SetString( GameDataManager.PrefsType.missionsData, missionsData );

		if( PluginsBinding.Instance.galmelorDebug )
			Debug.Log("[GalmeLor] ___MissionsManager___ SaveMissionsData: " + missionsData);

		missionBoardController.UpdateMissionsIcons ();
		missionBoardController.UpdateBoard( false );
		missionBoardController.SaveTimePrefs();

		GameDataManager.Instance.Save();
	}

	string LoadMissionsData()
	{
		string missionsData = GameDataManager.GetString( GameDataManager.PrefsType.missionsData, string.Empty );
		if( PluginsBinding.Instance.galmelorDebug )
			Debug.Log("[GalmeLor] ___MissionsManager___ LoadMissionsData: " + missionsData);
		return missionsData;
	}

	/// <summary>
	/// Marks the slot collected, refreshes its frame in both mission frame arrays and saves. It
	/// then adds 100 experience and the mission's reward in diamonds and reports analytics. It does
	/// not change PlayerLevel.
	/// </summary>
	public void CollectMission( int missionIndex )
	{
		currentActiveMissions[ missionIndex ].isCollected = true;
		missionBoardController.missionFrames[ missionIndex ].UpdateView( currentActiveMissions[ missionIndex ] );
		missionBoardController.gameOverMissionFrames[ missionIndex ].UpdateView( currentActiveMissions[ missionIndex ] );
		SaveMissionsData();

		// The ExperiencePoints setter saves this right away. Four collected missions plus a chest
		// give 500 points.
		ExperiencePoints += 100;

		missionBoardController.UpdateMissionsIcons ();

		missionBoardController.Diamonds += currentActiveMissions[ missionIndex ].reward;

		EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.mission_complete, currentActiveMissions[ missionIndex ].reward );
		ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[missionIndex].type.ToString(), currentActiveMissions[missionIndex].GetDescription(), currentActiveMissions[missionIndex].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[missionIndex].levelID ), currentActiveMissions[missionIndex].reward, currentActiveMissions[missionIndex].IsExtreme, ExponeaManager.MissionActionType.collect );
		ExponeaManager.Instance.TrackRewardEvent( ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.mission_collect, currentActiveMissions[missionIndex].reward );
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, currentActiveMissions[ missionIndex ].reward, CMPInfocCalls.CurrencyCirculationProduceSource.mission_finish, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
	}

	/// <summary>
	/// When some missions are unfinished, their step indexes are moved back so the same targets
	/// return in a later draw, and a fail event is logged for each. When every mission is done,
	/// nothing is moved back. Either way a fresh set is drawn.
	/// </summary>
	public void GenerateNewMissions()
	{
		if( !AllMissionsAreDone  )
		{
			for( int i=0; i<currentActiveMissions.Length; i++ )
			{
				if( !currentActiveMissions[i].isDone )
				{
					switch( currentActiveMissions[i].missionScope )
					{
					case MissionScope.perLevel:
						{
							RevertMissionValueIndexForMissionPerLevel( ( int )currentActiveMissions[i].type, currentActiveMissions[i].levelID );
							break;
						}
					case MissionScope.global:
						{
							RevertMissionValueIndex( ( int )currentActiveMissions[i].type );
							break;
						}
					}

					EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_fail, currentActiveMissions[i].type, currentActiveMissions[i].triggerValue, currentActiveMissions[i].levelID );
					ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.fail );
				}
			}
		}
		PrepareRandomMissions( true );
	}


		
		//Video ad mission unlock:

	public void UnlockMissionByVideoAd()
	{
		// Marked both done and skipped. Skipped missions count toward AllMissionsAreDone but are
		// left out of collection counts and uncollected rewards.
		currentActiveMissions[ missionToUnlockByVideoAd ].isDone = true;
		currentActiveMissions[ missionToUnlockByVideoAd ].isSkipped = true;

		EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_skip, currentActiveMissions[ missionToUnlockByVideoAd ].type, currentActiveMissions[ missionToUnlockByVideoAd ].triggerValue, currentActiveMissions[ missionToUnlockByVideoAd ].levelID );
		ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[missionToUnlockByVideoAd].type.ToString(), currentActiveMissions[missionToUnlockByVideoAd].GetDescription(), currentActiveMissions[missionToUnlockByVideoAd].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[missionToUnlockByVideoAd].levelID ), currentActiveMissions[missionToUnlockByVideoAd].reward, currentActiveMissions[missionToUnlockByVideoAd].IsExtreme, ExponeaManager.MissionActionType.skip );
		CMPInfocCalls.MissionsSystem( LevelManager.Instance.currentLevelInfo.levelID, LevelManager.Instance.currentLevelInfo.levelName, Instance.PlayerLevel, CMPInfocCalls.missionsSystemScene, CMPInfocCalls.MissionsSystemComplete.complete_0, CMPInfocCalls.MissionsSystemAction.skip_mission );
		// Saves the cached experience unchanged, and sets the chest flag if this skip finished the
		// set.
		GameDataManager.SetInt( GameDataManager.PrefsType.exp, experiencePoints );
		if( AllMissionsAreDone )
			GameDataManager.SetInt( GameDataManager.PrefsType.chestToOpen, 1 );
		missionBoardController.UnlockMissionByVideoAd();

		SaveMissionsData();
	}

	/// <summary>
	/// Untranslated description of the slot chosen for the video skip.
	/// </summary>
	public string GetMissionToUnlockByVideoAdName()
	{
		return currentActiveMissions[missionToUnlockByVideoAd].GetDescription();
	}

	/// <summary>
	/// Reads the chest flag set when all missions are done. The setter can only clear it, and
	/// assigning true does nothing.
	/// </summary>
	public bool WaitingForOpenChest
	{
		get
		{
			return GameDataManager.GetInt( GameDataManager.PrefsType.chestToOpen, 0 ) >= 1;
		}
		set
		{
			if( !value )
			{
				GameDataManager.SetInt( GameDataManager.PrefsType.chestToOpen, 0 );
			}
		}
	}

	/// <summary>
	/// Grants 100 experience and 100 diamonds and shows the diamond animation at the chest. It does
	/// not change the chestToOpen flag.
	/// </summary>
	public void CollectRewardForChest()
	{
		ExperiencePoints += 100;

		EventManager.LogResourcessEvent(EventManager.GACurrencyDef.exp, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.chest_bonus, 100 );
		int reward = 100;
		missionBoardController.Diamonds += reward;
		ParticlesManager.Instance.ShowDiamondsAnim( missionBoardController.openChestParticlesTransform.position, reward, true );
		EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.chest_bonus, reward );

		ExponeaManager.Instance.TrackRewardEvent ( ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.chest_open, reward );
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, reward, CMPInfocCalls.CurrencyCirculationProduceSource.four_mission_finish, CMPInfocCalls.CurrencyCirculationConsumeSource.none );

		missionBoardController.UpdateMissionsIcons ();
	}

	/// <summary>
	/// Adds up the rewards of missions that are done, uncollected and not skipped, then adds the
	/// total in one step. For example, two such missions worth 25 each add 50. The missions are not
	/// marked collected here.
	/// </summary>
	public void AddUncollectedMissionsReward()
	{
		int rewardSum = 0;
		for(int i=0; i<currentActiveMissions.Length; i++)
		{
			if( currentActiveMissions[i].isDone && !currentActiveMissions[i].isCollected && !currentActiveMissions[i].isSkipped )
			{
				rewardSum += currentActiveMissions[i].reward;

				EventManager.LogResourcessEvent(EventManager.GACurrencyDef.diamonds, GAResourceFlowType.Source, EventManager.ResourceItemType.mission, EventManager.ResourceItemID.mission_complete, currentActiveMissions[i].reward );
				EventManager.TrackGAEvent( EventManager.GAEventType.MissionSystem_collect_WithLevelUp );
				ExponeaManager.Instance.TrackMissionEvent( currentActiveMissions[i].type.ToString(), currentActiveMissions[i].GetDescription(), currentActiveMissions[i].triggerValue, LevelManager.Instance.GetLevelName( currentActiveMissions[i].levelID ), currentActiveMissions[i].reward, currentActiveMissions[i].IsExtreme, ExponeaManager.MissionActionType.collect );
				ExponeaManager.Instance.TrackRewardEvent ( ExponeaManager.RewardName.diamonds, ExponeaManager.RewardCauseType.mission_collect, currentActiveMissions[i].reward );
			}
		}

		missionBoardController.Diamonds += rewardSum;
	}

	public void InvokeLevelUpEvent()
	{
		if( OnPlayerLevelUp != null )
			OnPlayerLevelUp();
	}

	/// <summary>
	/// Opens a store listing through Application.OpenURL. The pack itself is credited by
	/// AddSmallDiamondsPack.
	/// </summary>
	public void BuySmallDiamondsPack()
	{
        Application.OpenURL ("market://details?id=com.example.gameone");
	}

	public void BuyMediumDiamondsPack()
	{
        Application.OpenURL ("market://details?id=com.example.gametwo");
	}

	public void BuyBigDiamondsPack()
	{
        Application.OpenURL ("market://details?id=com.example.gamethree");
	}

	/// <summary>
	/// Starts a rewarded video through the plugin binding, with the addDiamonds bonus type.
	/// </summary>
	public void BuyDiamondsForVideo()
	{
		PluginsBinding.Instance.ShowVideo( PluginsBinding.BonusType.addDiamonds, 0.01f );
	}

	public void BuyStarterPack()
	{
		PluginsBinding.Instance.BuyProduct( PluginsBinding.ProductName.starterPack );
	}

	public void BuyProPack()
	{
		PluginsBinding.Instance.BuyProduct( PluginsBinding.ProductName.proPack );
	}

	/// <summary>
	/// Each Add method reports the amount as produced currency and then adds it to the balance. The
	/// small pack is 7500.
	/// </summary>
	public void AddSmallDiamondsPack()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 7500, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 7500;
	}

	public void AddMediumDiamondsPack()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 15000, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 15000;
	}

	public void AddBigDiamondsPack()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 75000, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 75000;
	}

	public void AddDiamondsForVideo()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 10, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 10;
	}

	/// <summary>
	/// Besides 2000 diamonds, it grants energy and completes the welcome offer.
	/// </summary>
	public void AddStarterPack()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 2000, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 2000;
		EnergyManager.Instance.AddEnergyStarterPackBuy();
		WellcomeOfferController.Instance.WellcomeOfferSuccess();
	}

	/// <summary>
	/// Besides 20000 diamonds, it grants 24 hours of infinite energy and completes the welcome
	/// offer.
	/// </summary>
	public void AddProPack()
	{
		CMPInfocCalls.CurrencyCirculation( CMPInfocCalls.CurrencyCirculationAction.produce, 20000, CMPInfocCalls.CurrencyCirculationProduceSource.diamond_packPurchase, CMPInfocCalls.CurrencyCirculationConsumeSource.none );
		missionBoardController.Diamonds += 20000;
		EnergyManager.Instance.InfiniteEnergy24hProPackBuy();
		WellcomeOfferController.Instance.WellcomeOfferSuccess();
	}

	/// <summary>
	/// HasMoney is the balance check. SpendMoney subtracts without checking.
	/// </summary>
	public bool HasMoney( int diamonds )
	{
		return ( missionBoardController.Diamonds >= diamonds );
	}

	public void SpendMoney( int diamonds )
	{
		missionBoardController.Diamonds -= diamonds;
	}
}
