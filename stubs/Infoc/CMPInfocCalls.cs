// Stand-in for the infoc analytics SDK's CMPInfocCalls: each report logs its event name and the values handed in; it keeps the missions scene and lives source, and in PlayerPrefs the retry counts and the app's session id.
using System;
using UnityEngine;

public class CMPInfocCalls
{
	public enum MissionsSystemScene { main_page, enter_at_result_page, pause_scene, result_page }
	public enum MissionsSystemComplete { complete_0, complete_4 }
	public enum MissionsSystemAction { display_interface, open_chest, collect_diamond, skip_mission }
	public enum ReviveAction { close_btn }
	public enum PurchaseItem { empty, lives_50, lives_inf, small_diamond_pack, medium_diamond_pack, large_diamond_pack }
	public enum PurchaseAction { display, success, fail }
	public enum GetLivesSource { none } // no caller sets a source
	public enum GetLivesAction { watch_video_click }
	public enum CurrencyCirculationAction { produce }
	public enum CurrencyCirculationProduceSource { mission_finish, four_mission_finish, diamond_packPurchase, old_gamers, level_achievement, diamond_in_level }
	public enum CurrencyCirculationConsumeSource { none }
	public enum AdsScene { temp_unlock_level, get_free_hp, skip_mission }
	public enum AdsType { empty }
	public enum AdsAction { succes_show, fail_show }

	const string Sdk = "infoc";
	const string Key = "infoc_";

	public static MissionsSystemScene missionsSystemScene;
	public static GetLivesSource getLivesSource;

	public static int infocSessionID
	{
		get { return PlayerPrefs.GetInt("infoc_session_id", 0); }
		set { PlayerPrefs.SetInt("infoc_session_id", value); }
	}

	public static int retryAmountForLevelID(int levelID, string difficulty)
	{
		return PlayerPrefs.GetInt(Key + "retry_" + levelID + "_" + difficulty, 0);
	}

	public static void retryAmountIncreaseForLevelID(int levelID, string difficulty)
	{
		PlayerPrefs.SetInt(Key + "retry_" + levelID + "_" + difficulty, retryAmountForLevelID(levelID, difficulty) + 1);
	}

	public static void DancingBallPublic() { InfocLog.Send(Sdk, nameof(DancingBallPublic), "sessionID", infocSessionID); }
	public static void GameShowStart() { InfocLog.Send(Sdk, nameof(GameShowStart), "sessionID", infocSessionID); }
	public static void GameShowClose() { InfocLog.Send(Sdk, nameof(GameShowClose), "sessionID", infocSessionID); }
	public static void ServiceActive() { InfocLog.Send(Sdk, nameof(ServiceActive), "sessionID", infocSessionID); }

	public static void InterfaceClickSettings() { InfocLog.Send(Sdk, nameof(InterfaceClickSettings)); }
	public static void InterfaceClickMissions() { InfocLog.Send(Sdk, nameof(InterfaceClickMissions)); }
	public static void InterfaceClickSkins() { InfocLog.Send(Sdk, nameof(InterfaceClickSkins)); }
	public static void InterfaceClickLives() { InfocLog.Send(Sdk, nameof(InterfaceClickLives)); }
	public static void InterfaceClickRestorePurchase() { InfocLog.Send(Sdk, nameof(InterfaceClickRestorePurchase)); }
	public static void InterfaceClickDiamonds() { InfocLog.Send(Sdk, nameof(InterfaceClickDiamonds)); }
	public static void InterfaceClickLeaderboards() { InfocLog.Send(Sdk, nameof(InterfaceClickLeaderboards)); }
	public static void InterfaceClickMusic() { InfocLog.Send(Sdk, nameof(InterfaceClickMusic)); }
	public static void InterfaceClickSounds() { InfocLog.Send(Sdk, nameof(InterfaceClickSounds)); }
	public static void InterfaceClickTutorial() { InfocLog.Send(Sdk, nameof(InterfaceClickTutorial)); }
	public static void InterfaceClickLanguage() { InfocLog.Send(Sdk, nameof(InterfaceClickLanguage)); }

	public static void LevelComplete(int levelID, string levelName, string difficulty, int playerLevel, int retryAmount, int crowns)
	{
		InfocLog.Send(Sdk, nameof(LevelComplete), "levelID,levelName,difficulty,playerLevel,retryAmount,crowns",
			levelID, levelName, difficulty, playerLevel, retryAmount, crowns);
	}

	public static void LevelData(int levelID, string levelName, string difficulty, int playerLevel, string ballName, string hatName,
		int progress, int maxCombo, int crowns, int retryAmount, int sessionID)
	{
		InfocLog.Send(Sdk, nameof(LevelData), "levelID,levelName,difficulty,playerLevel,ballName,hatName,progress,maxCombo,crowns,retryAmount,sessionID",
			levelID, levelName, difficulty, playerLevel, ballName, hatName, progress, maxCombo, crowns, retryAmount, sessionID);
	}

	public static void Revive(int levelID, string levelName, string difficulty, ReviveAction action, int value)
	{
		InfocLog.Send(Sdk, nameof(Revive), "levelID,levelName,difficulty,action,value", levelID, levelName, difficulty, action, value);
	}

	public static void MissionsSystem(int levelID, string levelName, int playerLevel, MissionsSystemScene scene, MissionsSystemComplete complete, MissionsSystemAction action)
	{
		InfocLog.Send(Sdk, nameof(MissionsSystem), "levelID,levelName,playerLevel,scene,complete,action", levelID, levelName, playerLevel, scene, complete, action);
	}

	// MissionsManager hands the level id as its enum, the other callers cast it to int.
	public static void MissionsSystem(Enum levelID, string levelName, int playerLevel, MissionsSystemScene scene, MissionsSystemComplete complete, MissionsSystemAction action)
	{
		MissionsSystem(Convert.ToInt32(levelID), levelName, playerLevel, scene, complete, action);
	}

	public static void Purchase(PurchaseItem item, PurchaseAction action, string productId = "", int price = 0, string currency = "", string orderId = "")
	{
		InfocLog.Send(Sdk, nameof(Purchase), "item,action,productId,price,currency,orderId", item, action, productId, price, currency, orderId);
	}

	public static void GetLives(int levelID, string levelName, int playerLevel, GetLivesSource source, GetLivesAction action)
	{
		InfocLog.Send(Sdk, nameof(GetLives), "levelID,levelName,playerLevel,source,action", levelID, levelName, playerLevel, source, action);
	}

	public static void CurrencyCirculation(CurrencyCirculationAction action, int amount, CurrencyCirculationProduceSource produceSource, CurrencyCirculationConsumeSource consumeSource)
	{
		InfocLog.Send(Sdk, nameof(CurrencyCirculation), "action,amount,produceSource,consumeSource", action, amount, produceSource, consumeSource);
	}

	public static void Ads(AdsScene scene, AdsType type, AdsAction action, bool isVideo)
	{
		InfocLog.Send(Sdk, nameof(Ads), "scene,type,action,isVideo", scene, type, action, isVideo);
	}
}
