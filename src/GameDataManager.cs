/*
 * Keeps the game's saved data, both per-level records and global counters, in ObscuredPrefs and,
 * when CloudSave reports it is available, mirrors each write to CloudSave as well. Every typed
 * getter and setter checks the PrefsType against a fixed list of allowed keys and then goes
 * through the static PlayerPrefs* helpers, which decide how the local and cloud copies are
 * combined. The level helpers build on the per-level accessors and on LevelManager. A singleton
 * instance flushes both stores when the application pauses, and the launch type is worked out once
 * per process from the stored app version.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using PM;

public class GameDataManager : MonoBehaviour
{
	/// <summary>
	/// Each member's name is used as the stored key or as its prefix, so renaming or retyping a
	/// member changes the key and orphans data that was already saved.
	/// </summary>
	public enum PrefsType 
	{
		progress, 					// int
		bestBrickIndex, 			// int
		crowns,  					// int
        levelUnlocked,				// int, vs Bool
		energyInfinite,				// int, vs Bool
		currentEnergy,				// int
		nextEnergyIncreaseTime,		// int
		noAds,						// int, vs Bool
		temporaryUnlocked,			// int, vs Bool
		tutorialWasShown,			// int, vs Bool
        maxCombo,					// int
        isPerfectCombo,				// int, vs Bool (if level was completed with perfect combo or not)
        UserTotalGamesPlayed,
		UserFT_LevelsFinished,
		UserGameWons,
		UserGameLosts,
		UserLastGamePlayedDate,
		UserFirstGamePlayedDate,
		UserLongestCombo,
		ABLevelTest,
		ShowRateMePopupWasShown,
		AppVersion,
		ABGameDesignTest,
		FirstLaunchDay,
		LastRetentionSendDay,
		SessionNumber,
		missionsData,
		lastUsedMissions,
        playerLevel,
        nextMissionsChangeTime,
		diamonds,
        chestToOpen,
        exp,
        missionChangeIntervalBrickIndex,
		progressExtreme,
		maxComboExtreme,
		crownsExtreme,
		isPerfectComboExtreme,
        levelIndexInMainMenu,
        energyInfinite24h,				// int, vs Bool
        startEnergyInfinite24hTime,		// int
        shownVideoClips,				// int
        dust,                           // int
        freeTickets                     // int
	}
	
	public enum ApplicationLaunchType 
	{
		notDetermined,
		firstLaunch,
		firstLaunchAfterUpdate,
		normalLaunch
	}
	
	/// <summary>
	/// This field starts at notDetermined, the enum's zero value, and is filled in lazily by
	/// GetApplicationLaunchType. After that it stays fixed for the rest of the process.
	/// </summary>
	public static GameDataManager.ApplicationLaunchType applicationLaunchType;
	
	private static GameDataManager instance = null;
	public static GameDataManager Instance
	{
		get
		{
			// The first access looks for an existing component in the scene. Only if none is found
			// does it create a new GameObject named GameDataManager to host one.
			if(instance == null)
			{
				instance = FindObjectOfType(typeof(GameDataManager)) as GameDataManager;
				 
				if (instance == null)
				{
					GameObject o = new GameObject("GameDataManager", typeof(GameDataManager));
					instance = o.GetComponent<GameDataManager>();
				}
			}
			
			return instance;
		}
	}
	
	void Start () 
	{
		
	}

	#region Set/Get data of concrete levels

	/// <summary>
	/// The key is the enum name with the ID appended, for example progress and 7 give "progress7".
	/// Types not listed here only log an error and write nothing.
	/// </summary>
	public void SetIntPerLevelPrefs(PrefsType type, int levelID, int val)
	{
		switch(type)
		{
            case PrefsType.progress:
            case PrefsType.bestBrickIndex:
            case PrefsType.crowns:
            case PrefsType.levelUnlocked:
            case PrefsType.temporaryUnlocked:
            case PrefsType.maxCombo:
            case PrefsType.isPerfectCombo:
            case PrefsType.progressExtreme:
            case PrefsType.maxComboExtreme:
            case PrefsType.crownsExtreme:
            case PrefsType.isPerfectComboExtreme:
                PlayerPrefsSetInt(type + levelID.ToString(), val, true);
            break;
			default:
				Debug.LogError("SetIntPrefs: PrefsType " + type + " missing in switch!");
			break;
		}
	}
	
	/// <summary>
	/// Reads use mergeMax, so the larger of the local and cloud values is returned. An unlisted
	/// type logs an error and returns 0, not defVal.
	/// </summary>
	public int GetIntPerLevelPrefs(PrefsType type, int levelID, int defVal = 0)
	{
		switch(type)
		{
            case PrefsType.progress:
            case PrefsType.bestBrickIndex:
            case PrefsType.crowns:
            case PrefsType.levelUnlocked:
            case PrefsType.temporaryUnlocked:
            case PrefsType.maxCombo:
            case PrefsType.isPerfectCombo:
            case PrefsType.progressExtreme:
            case PrefsType.maxComboExtreme:
            case PrefsType.crownsExtreme:
            case PrefsType.isPerfectComboExtreme:
                return PlayerPrefsGetInt(type + levelID.ToString(), defVal, true);
			default:
				Debug.LogError("GetIntPrefs: PrefsType " + type + " missing in switch!");
			break;
		}
		
		return 0;
	}

    /// <summary>
    /// For a numeric suffix this builds the same key as the levelID overload, so "5" and 5 address
    /// the same entry.
    /// </summary>
    public void SetIntPerLevelPrefs(PrefsType type, string prefsSuffix, int val)
    {
        switch (type)
        {
            case PrefsType.progress:
            case PrefsType.bestBrickIndex:
            case PrefsType.crowns:
            case PrefsType.levelUnlocked:
            case PrefsType.temporaryUnlocked:
            case PrefsType.maxCombo:
            case PrefsType.isPerfectCombo:
            case PrefsType.progressExtreme:
            case PrefsType.maxComboExtreme:
            case PrefsType.crownsExtreme:
            case PrefsType.isPerfectComboExtreme:
                PlayerPrefsSetInt(type + prefsSuffix, val);
                break;
            default:
                Debug.LogError("SetIntPrefs: PrefsType " + type + " missing in switch!");
                break;
        }
    }

    public int GetIntPerLevelPrefs(PrefsType type, string prefsSuffix, int defVal = 0)
    {
        switch (type)
        {
            case PrefsType.progress:
            case PrefsType.bestBrickIndex:
            case PrefsType.crowns:
            case PrefsType.levelUnlocked:
            case PrefsType.temporaryUnlocked:
            case PrefsType.maxCombo:
            case PrefsType.isPerfectCombo:
            case PrefsType.progressExtreme:
            case PrefsType.maxComboExtreme:
            case PrefsType.crownsExtreme:
            case PrefsType.isPerfectComboExtreme:
                return PlayerPrefsGetInt(type + prefsSuffix, defVal);
            default:
                Debug.LogError("GetIntPrefs: PrefsType " + type + " missing in switch!");
                break;
        }

        return 0;
    }
	#endregion

	/// <summary>
	/// The write goes to the local store and, if available, to the cloud. The read side in GetInt
	/// decides how the two copies are combined.
	/// </summary>
	public static void SetInt(PrefsType type, int val)
	{
		switch(type)
		{
            case PrefsType.energyInfinite:
            case PrefsType.currentEnergy:
            case PrefsType.nextEnergyIncreaseTime:
            case PrefsType.noAds:
            case PrefsType.tutorialWasShown:
            case PrefsType.UserTotalGamesPlayed:
            case PrefsType.UserGameWons:
            case PrefsType.UserGameLosts:
            case PrefsType.UserLastGamePlayedDate:
            case PrefsType.UserFirstGamePlayedDate:
            case PrefsType.UserLongestCombo:
            case PrefsType.ABLevelTest:
            case PrefsType.ShowRateMePopupWasShown:
            case PrefsType.ABGameDesignTest:
            case PrefsType.FirstLaunchDay:
            case PrefsType.LastRetentionSendDay:
            case PrefsType.SessionNumber:
            case PrefsType.playerLevel:
            case PrefsType.nextMissionsChangeTime:
            case PrefsType.diamonds:
            case PrefsType.chestToOpen:
            case PrefsType.exp:
            case PrefsType.missionChangeIntervalBrickIndex:
            case PrefsType.levelIndexInMainMenu:
            case PrefsType.energyInfinite24h:
            case PrefsType.startEnergyInfinite24hTime:
            case PrefsType.shownVideoClips:
            case PrefsType.dust:
            case PrefsType.freeTickets:
                PlayerPrefsSetInt(type.ToString(), val);
			break;
			default:
				Debug.LogError("SetInt: PrefsType " + type + " missing in switch!");
			break;
		}
	}
	
	/// <summary>
	/// Most keys return the maximum of the local and cloud values. For an unlisted type the method
	/// logs an error and returns 0 regardless of defVal.
	/// </summary>
	public static int GetInt(PrefsType type, int defVal = 0)
	{
		switch(type)
		{
            case PrefsType.energyInfinite:
            case PrefsType.currentEnergy:
            case PrefsType.noAds:
            case PrefsType.tutorialWasShown:
            case PrefsType.UserTotalGamesPlayed:
            case PrefsType.UserGameWons:
            case PrefsType.UserGameLosts:
            case PrefsType.UserLastGamePlayedDate:
            case PrefsType.UserFirstGamePlayedDate:
            case PrefsType.UserLongestCombo:
            case PrefsType.ABLevelTest:
            case PrefsType.ShowRateMePopupWasShown:
            case PrefsType.ABGameDesignTest:
            case PrefsType.FirstLaunchDay:
            case PrefsType.LastRetentionSendDay:
            case PrefsType.SessionNumber:
            case PrefsType.playerLevel:
            case PrefsType.diamonds:
            case PrefsType.chestToOpen:
            case PrefsType.exp:
            case PrefsType.missionChangeIntervalBrickIndex:
            case PrefsType.levelIndexInMainMenu:
            case PrefsType.energyInfinite24h:
            case PrefsType.shownVideoClips:
            case PrefsType.dust:
            case PrefsType.freeTickets:
                return PlayerPrefsGetInt(type.ToString(), defVal);
            // These time values are read with mergeMax false, so only the local copy is returned,
            // even though SetInt also writes them to the cloud.
            case PrefsType.nextEnergyIncreaseTime:
            case PrefsType.nextMissionsChangeTime:
            case PrefsType.startEnergyInfinite24hTime:
                return PlayerPrefsGetInt(type.ToString(), defVal, false);
			default:
				Debug.LogError("GetInt: PrefsType " + type + " missing in switch!");
			break;
		}
		
		return 0;
	}
	
	public static void SetString(PrefsType type, string val)
	{
		switch(type)
		{
            case PrefsType.AppVersion: 
                PlayerPrefsSetString(type.ToString(), val); 
            break;
            case PrefsType.missionsData:
                PlayerPrefsSetString(type.ToString(), val);
            break;
            case PrefsType.lastUsedMissions:
                PlayerPrefsSetString(type.ToString(), val);
            break;
            default:
                Debug.LogError("SetString: PrefsType " + type + " missing in switch!");
            break;
		}
	}
	
	/// <summary>
	/// An unlisted type logs an error and returns string.Empty rather than defVal.
	/// </summary>
	public static string GetString(PrefsType type, string defVal = "")
	{
		switch(type)
		{
            case PrefsType.AppVersion: 
                return PlayerPrefsGetString(type.ToString(), defVal);
            case PrefsType.missionsData:
                return PlayerPrefsGetString(type.ToString(), defVal);
            case PrefsType.lastUsedMissions:
                return PlayerPrefsGetString(type.ToString(), defVal);
            default:
                Debug.LogError("GetString: PrefsType " + type + " missing in switch!");
            break;
		}
		
		return string.Empty;
	}
	
	#region Old versions of methods with additional logic

	public bool IsLevelUnlocked(int levelID)
	{
		// Levels at index 0 or 1 in LevelManager's ordering count as unlocked whatever is stored.
		if(LevelManager.Instance.GetLevelIndexWithLevelID(levelID) == 0 ||
		   LevelManager.Instance.GetLevelIndexWithLevelID(levelID) == 1)
		{
			return true;
		}
		
		// Otherwise the level is unlocked if either flag is stored as exactly 1; any other value
		// counts as locked.
		return GetIntPerLevelPrefs(PrefsType.temporaryUnlocked, levelID) == 1 ||
		GetIntPerLevelPrefs(PrefsType.levelUnlocked, levelID) == 1;
	}
	

	public bool IsLevelUnlockedTemporary(int levelID)
	{
		return GetIntPerLevelPrefs(PrefsType.temporaryUnlocked, levelID, 0) == 1;
	}
	
	public int GetLevelProgress(int levelID, bool extremeMode = false)
	{
		if (extremeMode)
		{
			return GetIntPerLevelPrefs(PrefsType.progressExtreme, levelID, 0);
		}
		else
		{
			return GetIntPerLevelPrefs(PrefsType.progress, levelID, 0);
		}
	}
	
	public int GetLevelMaxCombo(int levelID, bool extremeMode = false)
	{
		if (extremeMode)
		{
			return GetIntPerLevelPrefs(PrefsType.maxComboExtreme, levelID, 0);
		}
		else
		{
			return GetIntPerLevelPrefs(PrefsType.maxCombo, levelID, 0);
		}
	}
	
	public int GetLevelCrowns(int levelID, bool extremeMode = false)
	{
		if (extremeMode)
		{
			return GetIntPerLevelPrefs(PrefsType.crownsExtreme, levelID, 0);
		}
		else
		{
			return GetIntPerLevelPrefs(PrefsType.crowns, levelID, 0);
		}
	}
	
	public bool IsLevelPerfectCombo(int levelID, bool extremeMode = false)
	{
		if (extremeMode)
		{
			// Only a stored value of exactly 1 means a perfect combo. Because reads take the
			// maximum with the cloud copy, a 1 held in either store gives true.
			return (GetIntPerLevelPrefs(PrefsType.isPerfectComboExtreme, levelID, 0) == 1);
		}
		else
		{
			return (GetIntPerLevelPrefs(PrefsType.isPerfectCombo, levelID, 0) == 1); 
		}
	}

	public void TemporaryUnlockLevel(int levelID)
	{
		// This writes to the key "temporaryUnlocked" plus the ID, the same key that
		// IsLevelUnlockedTemporary reads through the int overload.
		SetIntPerLevelPrefs(GameDataManager.PrefsType.temporaryUnlocked, levelID.ToString(), 1);
	}
	
	public void ClearTemporaryUnlocked(int levelID)
	{
		// Writing 0 replaces the flag in both stores when the cloud is available. Reads still take
		// the maximum, so a 1 held only in the cloud would keep the level reported as unlocked.
		SetIntPerLevelPrefs(GameDataManager.PrefsType.temporaryUnlocked, levelID.ToString(), 0);
	}
	
	public void UnlockLevel(int levelID)
	{
		SetIntPerLevelPrefs(PrefsType.levelUnlocked, levelID, 1);
	}
	
	public void UnlockAllLevels()
	{
		// Each i from 0 to GetLevelInfoLength - 1 is treated as a level ID.
		for(int i = 0; i < LevelManager.Instance.GetLevelInfoLength; i++)
		{
			UnlockLevel(i);
		}
	}
	
	/// <summary>
	/// This unlocks every level whose index is at most the completed count plus one. For example,
	/// with 3 completed levels, indices 0 to 4 are unlocked. It only ever sets flags and never
	/// locks a level.
	/// </summary>
	public void UpdateUnlockedLevels()
	{
		int currentLevelIndex = 0; 
		currentLevelIndex = GetCompletedLevelsCount();

		for(int i = 0; i < LevelManager.Instance.GetLevelInfoLength; i++)
		{
			int levelIndex = LevelManager.Instance.GetLevelIndexWithLevelID(i);
			
			if(levelIndex <= (currentLevelIndex + 1))
			{
				UnlockLevel(i);
			}
		}
	}
	
	public int GetCompletedLevelsCount()
	{
		int completedCount = 0;
		
		for(int i = 0; i < LevelManager.Instance.GetLevelInfoLength; i++)
		{
			// A level counts as completed once its normal-mode progress reaches 100. Extreme-mode
			// progress is not considered.
			if(GetIntPerLevelPrefs(GameDataManager.PrefsType.progress, i) >= 100)
			{
				completedCount++;
			}
		}
		
		return completedCount;
	}
	
	/// <summary>
	/// This returns true when the level list is empty, because the loop never runs.
	/// </summary>
	public bool AllLevelsCompleted()
	{
		for(int i = 0; i < LevelManager.Instance.GetLevelInfoLength; i++)
		{
			if(GetIntPerLevelPrefs(GameDataManager.PrefsType.progress, i) < 100)
			{
				return false;
			}
		}
		
		return true;
	}
	
	public int GetUnlockedLevelsCount()
	{
		int unlockedCounter = 0;
		
		for(int i = 0; i < LevelManager.Instance.GetLevelInfoLength; i++)
		{
			if(IsLevelUnlocked(i))
			{
				unlockedCounter++;
			}
		}
		
		return unlockedCounter;
		
	}
	#endregion
	
	
	/// <summary>
	/// The first call compares the stored AppVersion, read with "empty" as the default, to
	/// Application.version. A missing entry means firstLaunch, a different version means
	/// firstLaunchAfterUpdate, and a matching version means normalLaunch.
	/// </summary>
	public static GameDataManager.ApplicationLaunchType GetApplicationLaunchType 
	{
		get
		{
			if(applicationLaunchType == ApplicationLaunchType.notDetermined)
			{
				string savedVersion = GameDataManager.GetString(PrefsType.AppVersion, "empty");
				
				if(savedVersion != Application.version)
				{
					if(savedVersion == "empty")
					{	
						applicationLaunchType = ApplicationLaunchType.firstLaunch;	
					}
					else
					{
						applicationLaunchType = ApplicationLaunchType.firstLaunchAfterUpdate;
					}
					
					// The current version is stored straight away, so the next process sees
					// normalLaunch. Within this process the cached field keeps the first result.
					GameDataManager.SetString(PrefsType.AppVersion, Application.version);
				}
				else
				{
					applicationLaunchType = ApplicationLaunchType.normalLaunch;
				}
			}
			return applicationLaunchType;
		}
	}

	/// <summary>
	/// Delete all saved game data on this device
	/// </summary>
	public static void PlayerPrefsDeleteAll()
	{
		// This clears only the ObscuredPrefs store. CloudSave is not touched, so later merged
		// reads can still return values held in the cloud.
		ObscuredPrefs.DeleteAll();
	}
	
	public static void PlayerPrefsSetInt(string key, int val, bool useCloud = true)
	{
		ObscuredPrefs.SetInt(key, val);
		// The local store is always written. The cloud copy is also written only when CloudSave is
		// available and useCloud is true.
		if (CloudSave.isAvailable && useCloud)
		{
			CloudSave.SetInt(key, val);
		}
	}

	/// <summary>
	/// With the cloud available and mergeMax set, the larger of the two values wins. For example,
	/// local 40 and cloud 70 return 70. This lets counters and progress carry over between devices
	/// but never go down through a read.
	/// </summary>
	public static int PlayerPrefsGetInt(string key, int val = 0, bool mergeMax = true, bool useCloud = true)
	{
		var localVal = ObscuredPrefs.GetInt(key, val);

		if (CloudSave.isAvailable && useCloud && mergeMax)
		{
			return Mathf.Max(localVal, CloudSave.GetInt(key, val));
		}
		else
		{
			return localVal;
		}
	}

	public static void PlayerPrefsSetString(string key, string val, bool useCloud = true)
	{
		ObscuredPrefs.SetString(key, val);
		if (CloudSave.isAvailable && useCloud)
		{
			CloudSave.SetString(key, val);
		}
	}
	
	public static string PlayerPrefsGetString(string key, string val, bool useCloud = true)
	{
		// A non-empty cloud value takes priority. The local store is used only when the cloud is
		// unavailable, disabled by useCloud, or returns null or empty.
		if (CloudSave.isAvailable && useCloud && !string.IsNullOrEmpty(CloudSave.GetString(key, val)))
		{
			return CloudSave.GetString(key, val);
		}
		else
		{
			return ObscuredPrefs.GetString(key, val);
		}
	}

	private void OnApplicationPause(bool pause)
	{
		// Both stores are flushed when the app goes to the background and not when it resumes.
		if (pause)
		{
			Save();
		}
	}
	
	public void Save()
	{
		// The local ObscuredPrefs are saved first, then CloudSave is asked to synchronize.
		ObscuredPrefs.Save();
		CloudSave.Synchronize();
	}
}
