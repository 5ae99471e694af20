/*
 * Defines the analytics vocabulary for the game as event, dimension, resource and currency enums,
 * plus static entry points that callers use to report them. TrackEvent maps an EventType, an
 * optional level name and a progress value to an event-name string, bucketing level progress into
 * tens. The AppsFlyer helpers report install-funnel milestones. Each milestone uses a PlayerPrefs
 * key, read and written through GameDataManager, as a sent marker that is checked before the
 * report and set to 1 after it. Every member is static, so callers need no instance of the
 * component.
 */
using UnityEngine;

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// These are the event kinds TrackEvent names. The two FUNNEL_X members append the lowercased
    /// level name to a fixed uppercase prefix, while the others use lowercase snake-case names.
    /// </summary>
    public enum EventType
    {
        main_menu_play,
        main_menu_settings,
        level_start,
        level_pass,
        LEVEL_START_FUNNEL_X,
        LEVEL_WON_FUNNEL_X,
    };

    public enum GADimensionDef1
    {
        MusicSettings_On,
        MusicSettings_Off,
        AB_test_modernDesign,
        AB_test_classicDesign,
        AB_test_gameUpdate,
    };

    public enum GADimensionDef2
    {
        test2,
    };

    public enum GADimensionDef3
    {
        test3,
    };

    /// <summary>
    /// These are the event kinds for the TrackGAEvent overloads. The Scr prefix names a screen, and
    /// the suffix names the control or outcome on that screen.
    /// </summary>
    public enum GAEventType
    {
        //Events for Game Analytics
        GameLaunch,

        //1.Main Menu

        //Start the Game
        ScrMainMenu_PlayGame,
        ScrMainMenu_SettingsButton,
        ScrMainMenu_EnergyButton,
        ScrMainMenu_ChestButton,

        ScrMainMenu_PlayGameShowEnergy,

        //2.Settings
        //a.Settings each user at least 1 time
        ScrSettings_SMBack,
        ScrSettings_SMMusic,
        ScrSettings_SMSounds,
        ScrSettings_SMHints,

        //3. Level Start 
        //a.Start level each user at least 1 time
        ScrLevelStart_Start,
        ScrLevelStart_Back,
        ScrLevelStart_Energy,
        ScrLevelStart_Chest,


        //4.Level Complete
        LevelCompleted,


        //5.Replay
        // a.Replay each user at least 1 time
        ScrEndGame_Replay,

        ScrEndGame_Back,
        ScrEndGame_Energy,
        ScrEndGame_Chest,
        ScrEndGame_CollectMission,
        ScrEndGame_SkipMission,
        ScrEndGame_openChestAvailable,
        ScrEndGame_openChestTap,

        //6. Game Pause
        ScrPause_Menu,
        ScrPause_Restart,
        ScrPause_Resume,
        ScrPause_Chest,

        //7. Energy
        ScrEnergy_Back,

        ScrEnergy_Video_Tap,
        ScrEnergy_Video_Watched,

        ScrEnergy_Buy_Tap,
        ScrEnergy_Buy_Purchased,

        ScrEnergy_Infinite_Tap,
        ScrEnergy_Infinite_Purchased,

        ScrEnergy_Diamonds_Tap,
        ScrEnergy_Diamonds_Purchased,

        FunnelMicro,

        Crowns,

        Retention,
        Session,

        ScrRateMe_Safe_Yes,
        ScrRateMe_Safe_No,
        ScrRateMe_Unsafe_Yes,
        ScrRateMe_Unsafe_No,

        ScrMissionScreen_SkipMission,
        ScrMissionScreen_CollectMission,
        ScrMissionScreen_OpenChestAvailable,
        ScrMissionScreen_OpenChestTap,
        ScrMissionScreen_BackButton,

        MissionSystem_drawn,
        MissionSystem_done,
        MissionSystem_skip,
        MissionSystem_fail,

        MissionSystem_collect_EndScreen,
        MissionSystem_collect_MissionScreen,
        MissionSystem_collect_WithLevelUp
    };

    /***** API *****/

    /// <summary>
    /// Builds the event name for the given event type
    /// </summary>
    /// <param name="type">Event type</param>
    /// <param name="levelName">Name of the level/ Level id</param>
    /// <param name="progress">Progress of the player on the current level</param>
    public static void TrackEvent(EventType type, string levelName = "", int progress = -1)
    {
        // eventName stays empty when level_pass progress ends below 10, and the final
        // IsNullOrEmpty check then skips it.
        string eventName = string.Empty;
        switch (type)
        {
            case EventType.main_menu_play:
                {
                    eventName = "main_menu_play";
                    break;
                }
            case EventType.main_menu_settings:
                {
                    eventName = "main_menu_settings";
                    break;
                }
            case EventType.level_pass:
                {
                    // This ladder rounds progress down to a multiple of ten and caps it at 100.
                    // For example, 87 becomes 80, and 100 or 140 becomes 100. Values below 10,
                    // including the default -1, pass through unchanged.
                    if (progress >= 100)
                        progress = 100;
                    else if (progress >= 90)
                        progress = 90;
                    else if (progress >= 80)
                        progress = 80;
                    else if (progress >= 70)
                        progress = 70;
                    else if (progress >= 60)
                        progress = 60;
                    else if (progress >= 50)
                        progress = 50;
                    else if (progress >= 40)
                        progress = 40;
                    else if (progress >= 30)
                        progress = 30;
                    else if (progress >= 20)
                        progress = 20;
                    else if (progress >= 10)
                        progress = 10;
                    // Values under 10 survive the ladder as they are, so this check drops them.
                    // For example, a progress of 5 or the default -1 yields no event name.
                    if (progress >= 10)
                    {
                        // For level "Forest" and progress 87, this builds "level_forest_pass_80 "
                        // with a trailing space. levelName must not be null, because ToLower on
                        // null throws a NullReferenceException.
                        eventName = "level_" + levelName.ToLower() + "_pass_" + progress + " ";
                    }
                    break;
                }
            case EventType.level_start:
                {
                    // With the default empty levelName, this yields "level__start", with two
                    // underscores.
                    eventName = "level_" + levelName.ToLower() + "_start";
                    break;                 
                }
            case EventType.LEVEL_START_FUNNEL_X:
                {
                    // The prefix stays uppercase while the level name is lowercased. For example,
                    // level "Forest" gives "LEVEL_START_FUNNEL_forest".
                    eventName = "LEVEL_START_FUNNEL_" + levelName.ToLower();
                    break;
                }
            case EventType.LEVEL_WON_FUNNEL_X:
                {
                    eventName = "LEVEL_WON_FUNNEL_" + levelName.ToLower();
                    break;
                }
        }

        if (!string.IsNullOrEmpty(eventName))
        {
        }
    }

    public static void TrackGAEvent(GAEventType type)
    {
    }

    public static void TrackGAEvent(GAEventType type, string levelName)
    {
    }

    public static void TrackGAEvent(GAEventType type, bool val)
    {
    }

    public static void TrackGAEvent(GAEventType type, int val)
    {
    }

    public static void TrackGAEvent(GAEventType type, string levelName, int progress, int crowns)
    {
    }

    public static void TrackGAEvent(GAEventType type, string levelName, bool finished)
    {
    }

    public static void TrackGAEvent(GAEventType type, string levelName, int val)
    {
    }

    public static void TrackGAEvent(GAEventType type, MissionsManager.MissionType missionType, int missionValue, int levelID)
    {
    }

    /// <summary>
    /// This enum and ResourceItemID are the item type and item ID that LogResourcessEvent takes,
    /// together with a GACurrencyDef and a GAResourceFlowType.
    /// </summary>
    public enum ResourceItemType
    {
        IAP,
        ADS,
        Recorvery,
        Gameplay,
        Diamonds,
        Energy_Buy,
        mission,
        progression,
        level_up
    }

    public enum ResourceItemID
    {
        Energy_Pack,
        Watch_Video,
        Wait_Time,
        Lost_Game,
        Energy_Buy,
        mission_complete,
        chest_bonus,
        crown_bonus,
        perfect_bonus,
        in_game_diamond_collect,
        level_up
    }

    public enum GACurrencyDef
    {
        energy,
        diamonds,
        exp
    }

    public static void LogProgressionEvent(GAProgressionStatus status, int levelID)
    {
    }

    public static void LogProgressionMissionEvent(MissionsManager.MissionType missionType, GAProgressionStatus status)
    {
    }

    public static void LogProgressionLevelUpEvent()
    {
    }

    public static void LogResourcessEvent(GACurrencyDef currency, GAResourceFlowType flowType, ResourceItemType itemType, ResourceItemID itemID, int amunt)
    {
    }

    public static void LogBusinessEvent()
    {
    }

    public static void SetCustomDimensionMusicSettings(bool musicOn)
    {
    }

    public static void SetCustomDimensionLevelTestAB(int value)
    {
    }

    /// <summary>
    /// Reads the completed-level count once, then checks two milestones. Each milestone fires only
    /// when the count equals exactly 1 or exactly 2 and that milestone's key still reads 0.
    /// Afterwards the key is set to 1, so a later call at the same count sends nothing.
    /// </summary>
    public static void OnLevelWinLogAppsFlyerEventIfNeeded()
    {
        int completedLevelsCount = GameDataManager.Instance.GetCompletedLevelsCount();
        if (completedLevelsCount == 1 && GameDataManager.PlayerPrefsGetInt("AppsFlyerLogTutorial") == 0)
        {
            if (PluginsBinding.Instance.galmelorDebug)
                Debug.Log("[GalmeLor] APPSFLYER: TrackTutorial");
            // The report is sent before the key is written, so if this call throws, the key stays
            // 0 and a later call with a count of 1 tries again.
            AppsFlyerProvider.TrackTutorial(true, "one level completed");
            GameDataManager.PlayerPrefsSetInt("AppsFlyerLogTutorial", 1);
        }

        // Counts of 3 or more match neither branch, so a milestone is missed if this method is not
        // called while the count is exactly 1 or 2.
        if (completedLevelsCount == 2 && GameDataManager.PlayerPrefsGetInt("AppsFlyerLog2Levels") == 0)
        {
            if (PluginsBinding.Instance.galmelorDebug)
                Debug.Log("[GalmeLor] APPSFLYER: pm_af_af_2_levels_finished");
            AppsFlyerProvider.LogEvent("pm_af_af_2_levels_finished", "two levels completed");
            GameDataManager.PlayerPrefsSetInt("AppsFlyerLog2Levels", 1);
        }
    }

    /// <summary>
    /// Sends the player-level-3 report at most once, guarded by its own key. Unlike the level-win
    /// helper, it checks no level or count, so the caller alone decides when this is reached.
    /// </summary>
    public static void LogAppsFlyerPlayerLevelEvent()
    {
        if (GameDataManager.PlayerPrefsGetInt("AppsFlyerLogPlayerLevel") != 0)
            return;
        if (PluginsBinding.Instance.galmelorDebug)
            Debug.Log("[GalmeLor] APPSFLYER: LogAppsFlyerPlayerLevelEvent");
        AppsFlyerProvider.LogEvent("pm_af_af_player_level_3_achieved", string.Empty);
        GameDataManager.PlayerPrefsSetInt("AppsFlyerLogPlayerLevel", 1);
    }
}
