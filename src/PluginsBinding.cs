/*
 * Connects the game to a native plugin layer for rewarded videos, end-of-game ads, in-app
 * purchases, notifications, leaderboards and sharing. Start reads the no-ads flag, hides
 * review-only objects, subscribes to plugin and level events, and begins in-app setup. PMIsReady
 * then applies remote parameters and starts polling for video availability. ShowVideo records a
 * pending BonusType and sets a wait flag. One of three video callbacks grants or tracks that
 * bonus, then resets the shared state. Purchase callbacks turn product id strings back into
 * ProductName by array index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PluginsBinding : MonoBehaviour
{
	/// <summary>
	/// Filled lazily by the Instance getter and kept for later calls.
	/// </summary>
	private static PluginsBinding instance;

	public static PluginsBinding Instance
	{
		get
		{
			// The scene is searched only while no instance is cached. If no component exists, the
			// error is logged and null is returned, so callers must tolerate null.
			if (instance == null)
			{
				instance = FindObjectOfType ( typeof ( PluginsBinding ) ) as PluginsBinding;

				if ( instance == null )
				{
					Debug.LogError ( "PluginsBinding not found!" );
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Indexed by the BonusType value, so the order must follow the enum. For example, refillEnergy
	/// (2) uses "GAME" and unlockMission (3) uses "MENU". none maps to an empty variant.
	/// </summary>
	[EnumArray ( typeof ( BonusType ) )]
	private string[] videoVariants = new string[] { string.Empty, "MENU", "GAME", "MENU", "MENU", "GAME" };
	public enum BonusType
	{
		none,
		temporaryUnlockLevel,
		refillEnergy,
		unlockMission,
		addDiamonds,
		checkpoint
	}
	/// <summary>
	/// Bonus the current video is for. It is set by ShowVideo, read by the video callbacks and
	/// reset to none by each of them.
	/// </summary>
	private BonusType bonusType;

	/// <summary>
	/// Store product ids, indexed by ProductName. This array, the next three and the enum must keep
	/// the same order and length, because purchase callbacks map an id back to the enum by its
	/// position here.
	/// </summary>
	[EnumArray ( typeof ( ProductName ) )]
	private string[] inAppId = new string[] { "buyEnergy", "infinityEnergy24h", "smallDiamondsPack", "mediumDiamondsPack", "bigDiamondsPack", "starterPack", "proPack" };
	/// <summary>
	/// Prices shown instead of store prices when running in the editor.
	/// </summary>
	[EnumArray ( typeof ( ProductName ) )]
	private string[] debugPricesForEditor = new string[] { "$2.19 editor", "$5.49 editoreditor editor", "1.88 PLN", "22.88 PLN", "541.79 PLN", "3.33 PLN", "33.33 PLN" };
	/// <summary>
	/// Source reported with each purchase. Its ToString() text is passed to BuyInapp.
	/// </summary>
	[EnumArray ( typeof ( ProductName ) )]
	private ExponeaManager.CauseOfResourcesSpend[] inAppSource = new ExponeaManager.CauseOfResourcesSpend[] { ExponeaManager.CauseOfResourcesSpend.energy_board, ExponeaManager.CauseOfResourcesSpend.energy_board, ExponeaManager.CauseOfResourcesSpend.diamond_store, ExponeaManager.CauseOfResourcesSpend.diamond_store, ExponeaManager.CauseOfResourcesSpend.diamond_store, ExponeaManager.CauseOfResourcesSpend.wellcome_offer, ExponeaManager.CauseOfResourcesSpend.wellcome_offer };
	/// <summary>
	/// Display names passed to the store with each purchase.
	/// </summary>
	[EnumArray ( typeof ( ProductName ) )]
	private string[] inAppItemName = new string[] { "Buy Energy", "Infinite Energy", "Small Diamonds Pack", "Medium Diamonds Pack", "Big Diamonds Pack", "Starter Pack", "Pro Pack" };
	public enum ProductName
	{
		buyEnergy,
		infinityEnergy24h,
		smallDiamondsPack,
		mediumDiamondsPack,
		bigDiamondsPack,
		starterPack,
		proPack
	}
	/// <summary>
	/// Price labels filled by ProductName index. Element i shows the price of product i, so the
	/// order must match the enum.
	/// </summary>
	public UnityEngine.UI.Text[] priceTexts;

	/// <summary>
	/// True from the moment a video is requested until a success, fail or cancel callback, or
	/// FixPMBugWithVideoEvents, clears it. ShowVideo will not start another video while it is set.
	/// </summary>
	private bool waitForVideoOrOfferWallResponse = false;
	private bool adsRemoved = false;
	private bool isInReview = false;
	/// <summary>
	/// Counts calls to ShowGameEndAd that got past the no-ads and readiness checks. It is never
	/// reset, so the interval is measured over the whole session.
	/// </summary>
	private int counterOfAttemptsToShowGameEndAds = 0;
	/// <summary>
	/// Set only by InitInappsSuccessfull. It stops InitializeInapps from starting another init and
	/// lets GetInAppFormattedPrice ask for store prices.
	/// </summary>
	private bool inappsInitialized = false;
	private bool restoringInapps = false;

	[EnumArray ( typeof ( LeaderboardName ) )]
	private string[] leaderboardsNames = new string[] { "HighestLevelPlayers" };
	public enum LeaderboardName
	{
		PlayerLevel
	}

	/// <summary>
	/// These objects are hidden at Start once ads are removed.
	/// </summary>
	public GameObject[] noAdsObjectsToDisableAfterRemovingAds;
	/// <summary>
	/// Hidden at Start. PMIsReady shows them again only when the app is not in review.
	/// </summary>
	public GameObject[] objectToDisableInReview;
	/// <summary>
	/// The label reads "restoring..." while a restore runs, and is set back by both restore
	/// callbacks.
	/// </summary>
	public Text restorePurchaseButtonTxt;
	public bool safeRateMePopup;

	//AB TEST - moved from Remote Params because it's required before PM is ready
	private int endGameAdInterval = 1; //0 - never, 1 - always, 2 - every second try, 3 - every third try 
	/// <summary>
	/// Default used until PMIsReady reads the remote value. The same value is used again when that
	/// value is missing or not an integer.
	/// </summary>
	public int newSessionTriggerInSeconds = 180;
	private int _galmelorDebug = -1; // 1 - true , 0 - false , -1 - not set yet

	/// <summary>
	/// "$URL" is replaced with the app link in ShowShare.
	/// </summary>
	private string pmShareString = "Download this game for free at: $URL";

	/// <summary>
	/// Runs as a coroutine. Everything before the yield happens in the first frame, and in-app
	/// setup starts one frame later.
	/// </summary>
	private IEnumerator Start ()
	{
		// Any nonzero saved value means ads were removed.
		adsRemoved = GameDataManager.GetInt ( GameDataManager.PrefsType.noAds, 0 ) != 0;
		if ( adsRemoved )
		{
			for ( int i = 0; i < noAdsObjectsToDisableAfterRemovingAds.Length; i++ )
			{
				// Turning off disableObjectOnHide keeps the animation from changing the object's
				// active state after it is deactivated here.
				GuiRectAnim guiRectAnim = noAdsObjectsToDisableAfterRemovingAds[i].GetComponent<GuiRectAnim>();
				if ( guiRectAnim != null )
				{
					guiRectAnim.disableObjectOnHide = false;
				}
				noAdsObjectsToDisableAfterRemovingAds[i].SetActive ( false );
			}
			PluginManager.BlockAllAds();
			PluginManager.BlockAdsAfterBuyingInapp();
		}

		// Review-only objects stay hidden until PMIsReady confirms the app is not in review.
		for ( int i = 0; i < objectToDisableInReview.Length; i++ )
		{
			objectToDisableInReview[i].SetActive ( false );
		}

		// This covers a plugin that was already ready before this component started. The
		// subscription below covers readiness that comes later.
		if ( PluginManager.IsPluginManagerReady )
		{
			PMIsReady();
		}
		PluginManager.PluginManagerIsReadyEvent += PMIsReady;
		PluginManager.PurchaseInappSucesfullEvent += PurchaseSuccessful;
		PluginManager.PurchaseInappFailEvent += PurchaseFailed;
		PluginManager.VideoWatchedWithSuccessEvent += VideoWatchedWithSuccess;
		PluginManager.FailWhileWathchingVideoEvent += VideoWatchingFailed;
		PluginManager.VideoWatchingCancelledEvent += VideoWatchingCanceled;
		PluginManager.RestoreInappsFailEvent += HandleRestoreInappsFailEvent;
		PluginManager.RestoreInappsSuccessfullEvent += HandleRestoreInappsSuccessfullEvent;
		LevelManager.Instance.OnLevelLoadStarts += HandleLevelLoadingStart;
		LevelManager.Instance.OnLevelUnload += HandleLevelUnload;
		// InitializeInapps runs once now and again 3 seconds later. The second run does nothing if
		// the first one set inappsInitialized.
		yield return 0;
		InitializeInapps();
		Invoke ( "InitializeInapps", 3f );
	}

	/// <summary>
	/// Each level load reports gameplay state to the plugin, and each unload reports main menu.
	/// Neither is reported before the plugin is ready.
	/// </summary>
	private void HandleLevelLoadingStart ( int levelID )
	{
		if ( PluginManager.IsPluginManagerReady )
		{
			PluginManager.SetGameState ( PMGameState.gameplay );
		}
	}

	private void HandleLevelUnload ()
	{
		if ( PluginManager.IsPluginManagerReady )
		{
			PluginManager.SetGameState ( PMGameState.main_menu );
		}
	}

	/// <summary>
	/// Applies remote parameters after the plugin becomes ready. Each value falls back to its
	/// default when the parameter is missing or fails to parse. For example, a non-integer interval
	/// gives endGameAdInterval = 1.
	/// </summary>
	private void PMIsReady ()
	{
		// Ads are blocked again here in case the plugin did not keep the block applied at Start.
		if ( adsRemoved )
		{
			PluginManager.BlockAllAds();
		}

		if ( !int.TryParse ( PluginManager.GetRemoteParameter ( "_GAME_END_GAME_AD_INTERVAL" ), out endGameAdInterval ) )
		{
			endGameAdInterval = 1;
		}

		if ( !bool.TryParse ( PluginManager.GetRemoteParameter ( "_GAME_SAFE_RATE_ME_POPUP_ENABLED" ), out safeRateMePopup ) )
		{
			safeRateMePopup = true;
		}

		if ( !int.TryParse ( PluginManager.GetRemoteParameter ( "_GAME_NEW_SESSION_TRIGGER_IN_SECONDS" ), out newSessionTriggerInSeconds ) )
		{
			newSessionTriggerInSeconds = 180;
		}

		string json = PluginManager.GetRemoteParameter ( "LOOT_CRATE_PARAMS" );
		if ( !string.IsNullOrEmpty ( json ) )
		{
			// A parsed object with an empty ashTicketType counts as unusable, so the shop gets the
			// default parameters, just as it does when the JSON is empty.
			Shop.LootCrateParams newParams = JsonUtility.FromJson<Shop.LootCrateParams> ( json );
			Shop.Instance.UpdateLootCrateParams ( !string.IsNullOrEmpty ( newParams.ashTicketType ) ? newParams : Shop.DefaultLootCrateParams );
		}
		else
		{
			Shop.Instance.UpdateLootCrateParams ( Shop.DefaultLootCrateParams );
		}


		// IsInReview returns true while the plugin is not ready, so these objects become visible
		// only after readiness and a negative review check.
		if ( !IsInReview () )
		{
			for ( int i = 0; i < objectToDisableInReview.Length; i++ )
			{
				objectToDisableInReview[i].SetActive ( true );
			}
		}

		StartCoroutine ( CacheVideoAdOnStart() );
	}

	/// <summary>
	/// Parameterless form, needed both for the plugin event and for the name-based Invoke in the
	/// editor path of ShowVideo.
	/// </summary>
	private void VideoWatchedWithSuccess ()
	{
		VideoWatchedWithSuccess ( 0 );
	}

	/// <summary>
	/// Grants the bonus chosen by the last ShowVideo call. It then clears the shared video state,
	/// so a repeated callback with bonusType none grants nothing.
	/// </summary>
	private void VideoWatchedWithSuccess ( int val )
	{
		Debug.Log ( "VideoWatchedWithSuccess " + bonusType );
		// Audio is turned back up here because ShowVideo muted it before playing.
		AudioListener.volume = 1f;
		switch ( bonusType )
		{
			case BonusType.temporaryUnlockLevel:
			{
				LevelSelectBoardController.Instance.TemporaryUnlockCurrentLevel();

				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_watched, ExponeaManager.VideoAdSource.unlock_level, string.Empty, LevelSelectBoardController.Instance.GetTemporaryUnlockLevelName() );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.temp_unlock_level, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.succes_show, true );
				break;
			}
			case BonusType.refillEnergy:
			{
				EventManager.TrackGAEvent ( EventManager.GAEventType.ScrEnergy_Video_Watched );
				EnergyManager.Instance.AddEnergyVideoBuy();

				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_watched, ExponeaManager.VideoAdSource.get_lives, string.Empty, string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.get_free_hp, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.succes_show, true );
				break;
			}
			case BonusType.unlockMission:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_watched, ExponeaManager.VideoAdSource.skip_mission, MissionsManager.Instance.GetMissionToUnlockByVideoAdName(), string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.skip_mission, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.succes_show, true );
				MissionsManager.Instance.UnlockMissionByVideoAd();
				break;
			}
			case BonusType.addDiamonds:
			{
				MissionsManager.Instance.AddDiamondsForVideo();
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_watched, ExponeaManager.VideoAdSource.add_diamonds, string.Empty, string.Empty );
				break;
			}
			case BonusType.checkpoint:
			{
				ContinueFromCheckpointController.Instance.VideoWatchedSuccess();
				break;
			}
		}

		// Asks the plugin about both video variants again after a video has been used. The results
		// are discarded.
		PluginManager.IsAnyVideoAdAvaileable ( "GAME" );
		PluginManager.IsAnyVideoAdAvaileable ( "MENU" );

		bonusType = BonusType.none;
		waitForVideoOrOfferWallResponse = false;
		// ShowVideo unlocks all ads to play the video, so the block is restored for players who
		// removed ads.
		if ( adsRemoved )
		{
			PluginManager.BlockAllAds();
		}
	}

	/// <summary>
	/// Handles a video that failed to play. It records the failure for the pending bonus, and only
	/// checkpoint changes game state, through VideoWatchFailOrCancel. It then shows a popup and
	/// resets the same shared state as the success path.
	/// </summary>
	private void VideoWatchingFailed ()
	{
		AudioListener.volume = 1f;
		switch ( bonusType )
		{
			case BonusType.temporaryUnlockLevel:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_failed, ExponeaManager.VideoAdSource.unlock_level, string.Empty, LevelSelectBoardController.Instance.GetTemporaryUnlockLevelName() );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.temp_unlock_level, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.refillEnergy:
			{
				EventManager.TrackGAEvent ( EventManager.GAEventType.ScrEnergy_Video_Watched );
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_failed, ExponeaManager.VideoAdSource.get_lives, string.Empty, string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.get_free_hp, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.unlockMission:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_failed, ExponeaManager.VideoAdSource.skip_mission, MissionsManager.Instance.GetMissionToUnlockByVideoAdName(), string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.skip_mission, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.addDiamonds:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_failed, ExponeaManager.VideoAdSource.add_diamonds, string.Empty, string.Empty );
				break;
			}
			case BonusType.checkpoint:
			{
				ContinueFromCheckpointController.Instance.VideoWatchFailOrCancel();
				break;
			}
		}
		bonusType = BonusType.none;
		PluginManager.ShowPopup ( "Sorry", "No video available\nat the moment.", "Ok" );

		PluginManager.IsAnyVideoAdAvaileable ( "GAME" );
		PluginManager.IsAnyVideoAdAvaileable ( "MENU" );

		waitForVideoOrOfferWallResponse = false;
		if ( adsRemoved )
		{
			PluginManager.BlockAllAds();
		}
	}

	/// <summary>
	/// Handles a video that was cancelled. It records the skip for the pending bonus, and only
	/// checkpoint notifies its controller. It then tells the player the whole video is needed and
	/// resets the shared video state.
	/// </summary>
	private void VideoWatchingCanceled ()
	{
		AudioListener.volume = 1f;
		switch ( bonusType )
		{
			case BonusType.temporaryUnlockLevel:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_skipped, ExponeaManager.VideoAdSource.unlock_level, string.Empty, LevelSelectBoardController.Instance.GetTemporaryUnlockLevelName() );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.temp_unlock_level, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.refillEnergy:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_skipped, ExponeaManager.VideoAdSource.get_lives, string.Empty, string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.get_free_hp, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.unlockMission:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_skipped, ExponeaManager.VideoAdSource.skip_mission, MissionsManager.Instance.GetMissionToUnlockByVideoAdName(), string.Empty );
				CMPInfocCalls.Ads ( CMPInfocCalls.AdsScene.skip_mission, CMPInfocCalls.AdsType.empty, CMPInfocCalls.AdsAction.fail_show, true );
				break;
			}
			case BonusType.addDiamonds:
			{
				ExponeaManager.Instance.TrackVideoAdEvents ( ExponeaManager.Event.ad_skipped, ExponeaManager.VideoAdSource.add_diamonds, string.Empty, string.Empty );
				break;
			}
			case BonusType.checkpoint:
			{
				ContinueFromCheckpointController.Instance.VideoWatchFailOrCancel();
				break;
			}
		}
		bonusType = BonusType.none;
		PluginManager.ShowPopup ( "Sorry", "You need to watch\nthe whole video to\nget a bonus!", "Ok" );

		PluginManager.IsAnyVideoAdAvaileable ( "GAME" );
		PluginManager.IsAnyVideoAdAvaileable ( "MENU" );

		waitForVideoOrOfferWallResponse = false;
		if ( adsRemoved )
		{
			PluginManager.BlockAllAds();
		}
	}

	/// <summary>
	/// Finds the product by a linear search over inAppId. An id not in the array grants nothing,
	/// but the waiting screen is still hidden.
	/// </summary>
	private void PurchaseSuccessful ( string obj, bool isRestored )
	{
		for ( int i = 0; i < inAppId.Length; i++ )
		{
			if ( obj.Equals ( inAppId[i] ) )
			{
				SuccessfulBuyProduct ( (ProductName)i );
				break;
			}
		}

		HideWaitingScreen();
	}

	/// <summary>
	/// Grants the purchased goods and records analytics. The save after the switch runs for every
	/// product, including the default case.
	/// </summary>
	private void SuccessfulBuyProduct ( ProductName product, bool logEvent = true )
	{
		switch ( product )
		{
			case ProductName.buyEnergy:
			{
				EnergyManager.Instance.AddEnergyIAppBuy();
				EventManager.TrackGAEvent ( EventManager.GAEventType.ScrEnergy_Buy_Purchased );
				CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.lives_50, CMPInfocCalls.PurchaseAction.success );
				break;
			}
			case ProductName.infinityEnergy24h:
			{
				EnergyManager.Instance.InfiniteEnergy24h();
				EventManager.TrackGAEvent ( EventManager.GAEventType.ScrEnergy_Infinite_Purchased );
				CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.lives_inf, CMPInfocCalls.PurchaseAction.success );
				break;
			}
			case ProductName.smallDiamondsPack:
			{
				// Each diamond or pack purchase also turns off the lottery tutorial.
				GameManager.Instance.shopTutorialController.NeverShowLotteryTutorial();
				MissionsManager.Instance.AddSmallDiamondsPack();
				CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.small_diamond_pack, CMPInfocCalls.PurchaseAction.success );
				break;
			}
			case ProductName.mediumDiamondsPack:
			{
				GameManager.Instance.shopTutorialController.NeverShowLotteryTutorial();
				MissionsManager.Instance.AddMediumDiamondsPack();
				CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.medium_diamond_pack, CMPInfocCalls.PurchaseAction.success );
				break;
			}
			case ProductName.bigDiamondsPack:
			{
				GameManager.Instance.shopTutorialController.NeverShowLotteryTutorial();
				MissionsManager.Instance.AddBigDiamondsPack();
				CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.large_diamond_pack, CMPInfocCalls.PurchaseAction.success );
				break;
			}
			case ProductName.starterPack:
			{
				GameManager.Instance.shopTutorialController.NeverShowLotteryTutorial();
				MissionsManager.Instance.AddStarterPack();
				break;
			}
			case ProductName.proPack:
			{
				GameManager.Instance.shopTutorialController.NeverShowLotteryTutorial();
				MissionsManager.Instance.AddProPack();
				break;
			}
			default:
			{
				break;
			}
		}

		GameDataManager.Instance.Save();
	}

	/// <summary>
	/// The popup appears for every failure, including ids not in inAppId, and is shown before the
	/// product lookup.
	/// </summary>
	private void PurchaseFailed ( string obj )
	{
		PluginManager.ShowPopup ( "Purchase Failed", "You can try again later", "Ok" );
		for ( int i = 0; i < inAppId.Length; i++ )
		{
			if ( obj.Equals ( inAppId[i] ) )
			{
				FailedBuyProduct ( (ProductName)i );
				break;
			}
		}

		HideWaitingScreen();
	}

	/// <summary>
	/// Only the energy and diamond products report a failed purchase. Starter and pro packs are not
	/// tracked.
	/// </summary>
	private void FailedBuyProduct ( ProductName product )
	{
		switch ( product )
		{
			case ProductName.buyEnergy: CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.lives_50, CMPInfocCalls.PurchaseAction.fail ); break;
			case ProductName.infinityEnergy24h: CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.lives_inf, CMPInfocCalls.PurchaseAction.fail ); break;
			case ProductName.smallDiamondsPack: CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.small_diamond_pack, CMPInfocCalls.PurchaseAction.fail ); break;
			case ProductName.mediumDiamondsPack: CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.medium_diamond_pack, CMPInfocCalls.PurchaseAction.fail ); break;
			case ProductName.bigDiamondsPack: CMPInfocCalls.Purchase ( CMPInfocCalls.PurchaseItem.large_diamond_pack, CMPInfocCalls.PurchaseAction.fail ); break;
			case ProductName.starterPack:
			case ProductName.proPack:
			default:
			break;
		}
	}

	/// <summary>
	/// Both restore callbacks put back the button label set by RestoreInapps, show a result popup
	/// and leave the waiting screen.
	/// </summary>
	private void HandleRestoreInappsSuccessfullEvent ()
	{
		restorePurchaseButtonTxt.text = "restore purchases";
		PluginManager.ShowPopup ( "Restore purchase", "Restore purchase successful", "OK" );
		HideWaitingScreen();
	}

	private void HandleRestoreInappsFailEvent ()
	{
		restorePurchaseButtonTxt.text = "restore purchases";
		PluginManager.ShowPopup ( "Restore purchase", "Restore purchase failed", "OK" );
		HideWaitingScreen();
	}

	/// <summary>
	/// Both init handlers are removed here and in InitInappsFailed. This keeps a later
	/// InitializeInapps call from stacking handlers that fire twice.
	/// </summary>
	void InitInappsSuccessfull ()
	{
		inappsInitialized = true;
		PluginManager.InitInappsSuccessfullEvent -= InitInappsSuccessfull;
		PluginManager.InitInappsFailEvent -= InitInappsFailed;
		// The price label index is cast to ProductName. With more labels than products, the extra
		// ones get "-" on device and an empty string in the editor.
		for ( int i = 0; i < priceTexts.Length; i++ )
		{
			priceTexts[i].text = GetInAppFormattedPrice ( (ProductName)i );
		}
		if ( WellcomeOfferController.Instance != null )
		{
			WellcomeOfferController.Instance.UpdatePrices();
		}
	}

	void InitInappsFailed ()
	{
		PluginManager.InitInappsSuccessfullEvent -= InitInappsSuccessfull;
		PluginManager.InitInappsFailEvent -= InitInappsFailed;
	}

	/// <summary>
	/// Refills prices only when the first label is still empty, for example when prices were asked
	/// for before in-app init finished. An empty priceTexts array does nothing.
	/// </summary>
	public void UpdatePricesForEmpty ()
	{
		if ( priceTexts.Length > 0 && priceTexts[0].text == string.Empty )
		{
			for ( int i = 0; i < priceTexts.Length; i++ )
			{
				priceTexts[i].text = GetInAppFormattedPrice ( (ProductName)i );
			}
		}
	}

	//"is in review check" for APPS  
	public bool IsInReview ()
	{
		if ( PluginManager.IsPluginManagerReady )
		{
			return PluginManager.IsInReview();
		}
		else
		{
			// An unready plugin is treated as in review. Review-only content therefore stays
			// hidden until readiness is known.
			return true;
		}
	}

	/// <summary>
	/// Maps the bonus to its ad variant through videoVariants. For example, checkpoint checks
	/// "GAME".
	/// </summary>
	public bool IsVideoAvailable ( BonusType bonus )
	{
		return IsAnyVideoAdAvaileable ( videoVariants[(int)bonus] );
	}

	/// <summary>
	/// Drops the request if a delayed show is already scheduled or a video response is pending.
	/// Only one video flow runs at a time.
	/// </summary>
	public void ShowVideo ( BonusType bonus, float delay )
	{
		if ( showVideoCorIsRunning || waitForVideoOrOfferWallResponse )
		{
			return;
		}
		showVideoCorIsRunning = true;
		StartCoroutine ( ShowVideoCor ( bonus, delay ) );
	}

	bool showVideoCorIsRunning = false;

	/// <summary>
	/// WaitForSecondsRealtime keeps the delay going even when Time.timeScale is zero, such as on a
	/// paused screen.
	/// </summary>
	IEnumerator ShowVideoCor ( BonusType bonus, float delay )
	{
		yield return new WaitForSecondsRealtime ( delay );
		ShowVideo ( bonus );
		showVideoCorIsRunning = false;
	}

	/// <summary>
	/// Stores the bonus before any early return, so a later callback knows what to grant.
	/// </summary>
	private void ShowVideo ( BonusType bonus )
	{
		Debug.Log ( "ShowVideo " + bonus );
		bonusType = bonus;

		string variant = videoVariants[(int)bonus];
		// In the editor no plugin is used. Audio is muted and a successful watch is simulated
		// after 0.5 seconds.
		if ( Application.isEditor )
		{
			AudioListener.volume = 0f;
			Invoke ( "VideoWatchedWithSuccess", 0.5f );
			return;
		}
		if ( !PluginManager.IsPluginManagerReady ) { return; }
		if ( !waitForVideoOrOfferWallResponse )
		{
			PluginManager.UnlockAllAds();
			AudioListener.volume = 0f;
			waitForVideoOrOfferWallResponse = true;
			// The video is requested while the plugin's game state reads main_menu, and the
			// earlier state is put back right after the call.
			PMGameState gameState = PluginManager.GetGameState();
			PluginManager.SetGameState ( PMGameState.main_menu );
			PluginManager.ShowVideoForCoin ( variant, true );
			PluginManager.SetGameState ( gameState );
		}
	}

	/// <summary>
	/// Clears a pending video request as a response would, but grants no bonus and records no
	/// analytics. It does nothing when no response is pending.
	/// </summary>
	public void FixPMBugWithVideoEvents ()
	{
		if ( waitForVideoOrOfferWallResponse )
		{
			Debug.LogError ( "[GalmeLor] FixPMBugWithVideoEvents" );
			waitForVideoOrOfferWallResponse = false;
			AudioListener.volume = 1f;
			bonusType = BonusType.none;
			waitForVideoOrOfferWallResponse = false;
			if ( adsRemoved )
			{
				PluginManager.BlockAllAds();
			}
		}
	}

	public void RegisterPush ()
	{
		PluginManager.RegisterPush();
	}

	/// <summary>
	/// Schedules a notification timeFromNowInSeconds from the current local time. When
	/// clearPrevious is true, older notifications are cleared first. This also happens for delays
	/// of 1 second or less, which schedule nothing, so SetLocalNotification(0, msg) only clears.
	/// </summary>
	public void SetLocalNotification ( float timeFromNowInSeconds, string message, bool clearPrevious = true )
	{
		if ( galmelorDebug )
		{
			Debug.Log ( "[GalmeLor] .....PluginManager.ScheduleGameNotification: timeFromNowInSeconds = " + timeFromNowInSeconds + ", System.DateTime.Now.AddSeconds( timeFromNowInSeconds ) " + System.DateTime.Now.AddSeconds ( timeFromNowInSeconds ).ToLocalTime() + ", message = " + message + ", PM is ready: " + PluginManager.IsPluginManagerReady );
		}

		if ( PluginManager.IsPluginManagerReady )
		{
			if ( clearPrevious )
			{
				PluginManager.ClearGameNotifications();
			}
			if ( timeFromNowInSeconds > 1f )
			{
				if ( galmelorDebug )
				{
					Debug.Log ( "[GalmeLor] <!>" );
				}
				PluginManager.ScheduleGameNotification ( message, System.DateTime.Now.AddSeconds ( timeFromNowInSeconds ) );
			}
		}
	}

	public void ClearLocalNotification ()
	{
		if ( galmelorDebug )
		{
			Debug.Log ( "[GalmeLor] .....ClearLocalNotification" );
		}

		if ( PluginManager.IsPluginManagerReady )
		{
			PluginManager.ClearGameNotifications();
		}
	}

	/// <summary>
	/// Returns true in the editor. On device it returns false until the plugin is ready, and it
	/// wraps the query in the same temporary main_menu state as ShowVideo.
	/// </summary>
	public bool IsAnyVideoAdAvaileable ( string variant = "GAME" )
	{
		if ( Application.isEditor )
		{
			return true;
		}
		bool result = false;
		PMGameState gameState = PluginManager.GetGameState();
		PluginManager.SetGameState ( PMGameState.main_menu );
		result = PluginManager.IsPluginManagerReady ? PluginManager.IsAnyVideoAdAvaileable ( variant ) : false;
		PluginManager.SetGameState ( gameState );
		return result;
	}

	/// <summary>
	/// The first attempt shows an ad only when the interval is 1. Later attempts show one when the
	/// counter divides evenly by the interval. Interval 2 shows on attempts 2, 4, 6, interval 3 on
	/// 3, 6, 9, and 0 or a negative value never shows one.
	/// </summary>
	public void ShowGameEndAd ( float delay = 0.5f )
	{
		if ( adsRemoved ) { return; }
		if ( !PluginManager.IsPluginManagerReady ) { return; }
		counterOfAttemptsToShowGameEndAds++;
		bool show = false;
		if ( counterOfAttemptsToShowGameEndAds == 1 && endGameAdInterval == 1 )
		{
			show = true;
		}
		else if ( counterOfAttemptsToShowGameEndAds != 1 && endGameAdInterval > 0 && ( counterOfAttemptsToShowGameEndAds % endGameAdInterval == 0 ) )
		{
			show = true;
		}
		Debug.Log ( "ShowGameEndAd: " + show + ", delay = " + delay );
		if ( show )
		{
			// The ad is cached now and shown after the delay. CancelInvoke keeps only one show
			// pending when calls follow each other within the delay.
			PluginManager.CacheAdWithVariant ( "GAMEOVER_AD" );
			CancelInvoke ( "ShowCachedEndGameAd" );
			Invoke ( "ShowCachedEndGameAd", delay );
		}
	}

	/// <summary>
	/// Shows the waiting board until a purchase callback hides it. The three arrays are indexed by
	/// the same product value.
	/// </summary>
	public void BuyProduct ( ProductName product )
	{
		ShowWaitingScreen ();
		PluginManager.BuyInapp ( inAppId[(int)product], inAppSource[(int)product].ToString(), inAppItemName[(int)product] );
	}

	/// <summary>
	/// The waiting board and the "restoring..." label stay until a restore callback resets them.
	/// </summary>
	public void RestoreInapps ()
	{
		ShowWaitingScreen ();
		restorePurchaseButtonTxt.text = "restoring...";
		restoringInapps = true;
		Invoke ( "DisableRestoringInapps", 1f );
		PluginManager.RestoreInapps();
		ShowWaitingScreen ();
	}

	public void ShowLeaderboard ( LeaderboardName leaderboard = LeaderboardName.PlayerLevel )
	{
		if ( galmelorDebug )
		{
			Debug.Log ( "[GalmeLor] ShowLeaderboard" );
		}
		// Leaderboard ids come from leaderboardsNames by LeaderboardName index, with an all-time
		// scope.
		PluginManager.ShowLeaderboard ( leaderboardsNames[(int)leaderboard], LeaderboardTimeScope.all );
	}

	public void ReportScore ( int score, LeaderboardName leaderboard )
	{
		PluginManager.ReportScore ( score, leaderboardsNames[(int)leaderboard] );
	}

	public void ShowAchievements ()
	{
		PluginManager.ShowAchievements();
	}

	public bool GameCenterIsSignedIn ()
	{
		return PluginManager.GameCenterIsSignedIn();
	}

	public void GameCenterLogIn ()
	{
		PluginManager.GameCenterLogIn();
	}

	public void GameCenterLogOut ()
	{
		PluginManager.GameCenterLogOut();
	}

	/// <summary>
	/// The share items are the current screenshot path and the share text with "$URL" replaced by
	/// the app link.
	/// </summary>
	public void ShowShare ()
	{
		string[] shareItems = new string[] { ScreenshotController.Instance.ScreenshotPath, pmShareString.Replace ( "$URL", PluginManager.GetAppLink() ) };
		Debug.Log ( "PluginManager.OpenSharePanel: shareItems[0] = " + shareItems[0] + ", shareItems[1] = " + shareItems[1] );
		PluginManager.OpenSharePanel ( shareItems );
		ScreenshotController.Instance.BackFromShareBoardSilent();
	}

	/// <summary>
	/// Polls availability of "GAME", then of "MENU", every half second. Counter values 5 to 1 allow
	/// five checks, and the sixth wait breaks out, so each variant is polled for at most about
	/// three seconds.
	/// </summary>
	private IEnumerator CacheVideoAdOnStart ()
	{
		int counter = 5;
		do
		{
			yield return new WaitForSeconds ( .5f );
			if ( counter-- <= 0 )
			{
				break;
			}
		} while ( !IsAnyVideoAdAvaileable ( "GAME" ) );
		counter = 5;
		do
		{
			yield return new WaitForSeconds ( .5f );
			if ( counter-- <= 0 )
			{
				break;
			}
		} while ( !IsAnyVideoAdAvaileable ( "MENU" ) );
	}

	private void ShowCachedEndGameAd ()
	{
		PluginManager.ShowCachedAdWithVariant ( "GAMEOVER_AD" );
	}

	/// <summary>
	/// Subscribes both handlers before starting init so neither result is missed. Does nothing once
	/// init has succeeded.
	/// </summary>
	void InitializeInapps ()
	{
		if ( !inappsInitialized )
		{
			PluginManager.InitInappsSuccessfullEvent += InitInappsSuccessfull;
			PluginManager.InitInappsFailEvent += InitInappsFailed;
			PluginManager.InitInapps ( inAppId );
		}
	}

	void DisableRestoringInapps ()
	{
		restoringInapps = false;
	}

	/// <summary>
	/// In the editor this returns the debug price, or an empty string for an index beyond that
	/// array. On device it returns an empty string until the plugin is ready and in-app init has
	/// succeeded. An index beyond inAppId gives "-".
	/// </summary>
	public string GetInAppFormattedPrice ( ProductName product )
	{
		string result = string.Empty;
		if ( Application.isEditor )
		{
			if ( (int)product < debugPricesForEditor.Length )
			{
				result = debugPricesForEditor[(int)product];
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
		if ( PluginManager.IsPluginManagerReady && inappsInitialized )
		{
			if ( (int)product < inAppId.Length )
			{
				result = PluginManager.GetInappFormattedPrice ( inAppId[(int)product] );
			}
			else
			{
				result = "-";
			}
		}
		Debug.Log ( "GetInAppFormattedPrice: product = " + product + ", price = " + result + ", inappsInitialized = " + inappsInitialized );
		return result;
	}

	private void ShowWaitingScreen ()
	{
		BoardManager.Instance.SwitchBoard ( BoardManager.Board.waitingForIAP );
	}


	/// <summary>
	/// Goes back only when the waiting board is current, so a late or repeated callback does not
	/// close some other board.
	/// </summary>
	private void HideWaitingScreen ()
	{
		if ( BoardManager.Instance.currentBoard == BoardManager.Board.waitingForIAP )
		{
			BoardManager.Instance.BackBoard();
		}
	}

	/// <summary>
	/// Worked out on first read by checking SystemInfo.deviceName for a fixed substring. The 0 or 1
	/// result is cached for later reads.
	/// </summary>
	public bool galmelorDebug
	{
		get
		{
			if ( _galmelorDebug == -1 )
			{
				if ( SystemInfo.deviceName.Contains ( "GalmeLor" ) )
				{
					_galmelorDebug = 1;
				}
				else
				{
					_galmelorDebug = 0;
				}
			}
			return _galmelorDebug == 1;
		}
	}
}
