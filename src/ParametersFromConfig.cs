/*
 * Exposes game tuning values read from PluginManager's remote parameters, each looked up by a
 * string key and parsed again on every access, with nothing cached in this class. When the plugin
 * manager is not ready, or the stored string fails to parse, a getter returns its built-in default
 * instead. The numeric and boolean getters swallow any exception in a try block. The time server
 * URL getter only substitutes its default for a null or empty value.
 */
using UnityEngine;
using System;

public class ParametersFromConfig
{
    //game parameters ****************************
    public static int GAME_START_ENERGY
    {
        get
        {
            // A null value makes int.Parse throw, as does text such as "15.0" or a number beyond
            // int range; each such case lands in the catch and falls through to the default below.
            try
            {
                if(PluginManager.IsPluginManagerReady)
                { 
                    // The lookup and parse run again on every read, so a changed remote value is
                    // picked up by the next access.
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_START_ENERGY"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return 15;
        }
    }

    public static int GAME_ENERGY_INCREASE_INTERVAL_IN_SEC
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_ENERGY_INCREASE_INTERVAL_IN_SEC"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 120 seconds, that is two minutes between energy increases.
            return 120;
        }
    }

    public static int GAME_NEW_MISSIONS_INTERVAL_IN_MIN
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_NEW_MISSIONS_INTERVAL_IN_MIN"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 480 minutes, that is eight hours for the new-missions interval.
            return 480;
        }
    }

    public static int PRIZE_FOR_REFILL_WITH_DIAMONDS
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    // The key has a _GAME_ prefix that the property name lacks; it must match the
                    // remote config name exactly.
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_PRIZE_FOR_REFILL_WITH_DIAMONDS"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return 100;
        }
    }


    public static int NUMBER_OF_BALLS_REFILL_BY_DIAMONDS
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_NUMBER_OF_BALLS_REFILL_BY_DIAMONDS"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return 5;
        } 
    }

    public static int NUMBER_OF_BALLS_REFILL_BY_VIDEO
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_NUMBER_OF_BALLS_REFILL_BY_VIDEO"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 10 balls for a video refill, twice the diamond refill default of 5.
            return 10;
        } 
    }

    public static bool SHOW_REFILL_BY_VIDEO
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    // bool.Parse accepts only "true" or "false" in any letter case; values such as
                    // "1", "yes" or an empty string throw and give false.
                    return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_REFILL_BY_VIDEO"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Each boolean flag defaults to false, so its feature stays off until the remote
            // config supplies a parsable true.
            return false;
        }
    }

    public static int AVAILABLE_MISSION_SKIP_WATCH_AD_COUNTER
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_AVAILABLE_MISSION_SKIP_WATCH_AD_COUNTER"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 1 for the ad-watch mission skip counter.
            return 1;
        }
    }

    public static bool SHOW_REFILL_BY_DIAMONDS
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_REFILL_BY_DIAMONDS"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return false;
        }
    }

	public static bool SHOW_TEMPORARY_UNLOCK_LEVEL_BY_VIDEO
	{
		get
		{
			try
			{
				if (PluginManager.IsPluginManagerReady)
				{
					return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_TEMPORARY_UNLOCK_LEVEL_BY_VIDEO"));
				}
			}
			catch (Exception e)
			{
				// ignored
			}
			return false;
		}
	}

    public static bool SHOW_ADD_DIAMONDS_BY_VIDEO
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_ADD_DIAMONDS_BY_VIDEO"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return false;
        }
    }

    public static string GAME_TIME_SERVER_URL
    {
        get
        {
            // There is no try block here: only a null or empty remote string triggers the
            // fallback, and any exception from the lookup itself propagates to the caller.
            if (PluginManager.IsPluginManagerReady)
            {
                string url = PluginManager.GetRemoteParameter("_GAME_TIME_SERVER_URL");
                if (!String.IsNullOrEmpty(url))
                {
                    return url;
                }
            }

            // Fallback address used before the plugin manager is ready or when no remote URL is
            // set.
            return "http://time.example/date.php";
        }
    }

    public static int GAME_CONTINUE_FROM_CHECKPOINT_BOARD_TIME_IN_SEC
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("_GAME_CONTINUE_FROM_CHECKPOINT_BOARD_TIME_IN_SEC"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 4 seconds for the checkpoint-continue board time.
            return 4;
        }
    }

    public static int GAME_CONTINUE_FROM_CHECKPOINT_VIDEOAD_INTERWAL
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return int.Parse(PluginManager.GetRemoteParameter("GAME_CONTINUE_FROM_CHECKPOINT_VIDEOAD_INTERWAL"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            // Default of 3 for the video-ad interval used with checkpoint continues.
            return 3;
        }
    }
    

    public static bool SHOW_RATE_ME_POPUP
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_RATE_ME_POPUP"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return false;
        }
    }

    public static bool SHOW_SHARE_BUTTON
    {
        get
        {
            try
            {
                if (PluginManager.IsPluginManagerReady)
                {
                    return bool.Parse(PluginManager.GetRemoteParameter("_GAME_SHOW_SHARE_BUTTON"));
                }
            }
            catch (Exception e)
            {
                // ignored
            }
            return false;
        }
    }
}
