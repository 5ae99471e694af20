/*
 * StartPluginManager has to run first, because most calls forward to the platform object it
 * creates, and that object is null until then. The platform side reports back through the internal
 * On… methods. These store the remote parameters or raise the matching public events, so callers
 * subscribe to events instead of waiting on return values. A purchase first goes through
 * PM.AppStore.Pay, and the platform is asked to buy only if that succeeds.
 */
using System.Collections.Generic;
using PM.Utils;
using UnityEngine;

// The game's door to the maker's plugin: static calls carried out by the platform manager, the plugin's
// parameters, and the events raised by the platform's callbacks.
public static class PluginManager {
    /// <summary>
    /// Set by StartPluginManager; every forwarding method assumes it is there.
    /// </summary>
    private static PlatformPluginManager platform;
    /// <summary>
    /// Null until the first non-null load, so GetRemoteParameter returns null for every key before
    /// then.
    /// </summary>
    private static Dictionary<string, string> remoteParameters;

    /// <summary>
    /// Turns true on the first OnRemoteParametersLoaded and never turns back.
    /// </summary>
    public static bool IsPluginManagerReady { get; private set; }

    /// <summary>
    /// Raised only once, when IsPluginManagerReady turns true. A listener added later will not hear
    /// it and should check the property instead.
    /// </summary>
    public static event AdAction PluginManagerIsReadyEvent;
    public static event AdAction InitInappsSuccessfullEvent;
    public static event AdAction InitInappsFailEvent;
    public static event System.Action<string, bool> PurchaseInappSucesfullEvent;
    public static event System.Action<string> PurchaseInappFailEvent;
    public static event AdAction RestoreInappsSuccessfullEvent;
    public static event AdAction RestoreInappsFailEvent;
    public static event AdAction VideoWatchedWithSuccessEvent;
    public static event AdAction FailWhileWathchingVideoEvent;
    public static event AdAction VideoWatchingCancelledEvent;
    public static event AdAction LoginInGCSuccessfullEvent;
    public static event AdAction LoginInGCFailEvent;
    public static event System.Action<string> PopupButtonClickEvent;

    // creates the platform's manager (the editor's in the editor's play mode) on an object of its own;
    // it is ready once the remote parameters have been asked for
    public static void StartPluginManager() {
        var managerObject = new GameObject("PluginManager");
        // Keeps the manager alive across scene loads, so its state and callbacks survive level
        // changes.
        Object.DontDestroyOnLoad(managerObject);
        // The component added is an EditorPluginManager, and Initialize is called on it at once.
        platform = managerObject.AddComponent<EditorPluginManager>();
        platform.Initialize();
    }

    #region parameters

    /// <summary>
    /// Asks the platform, unlike GetRemoteParameter, which reads the dictionary kept here.
    /// </summary>
    public static string GetLocalParameter(string key) {
        return platform.GetLocalParameter(key);
    }

    // null when the parameter server did not name the key, so that the caller's default applies
    public static string GetRemoteParameter(string key) {
        string value;
        return remoteParameters != null && remoteParameters.TryGetValue(key, out value) ? value : null;
    }

    internal static void OnRemoteParametersLoaded(Dictionary<string, string> parameters) {
        // A null parameter set keeps the previous parameters. Later loads replace the whole
        // dictionary and do not raise the ready event again.
        if (parameters != null) {
            remoteParameters = parameters;
        }
        if (!IsPluginManagerReady) {
            IsPluginManagerReady = true;
            PMLogger.Log("PluginManager is ready", PMLogLevel.HIGH, null);
            PluginManagerIsReadyEvent?.Invoke();
        }
    }

    public static bool IsInReview() {
        return platform.IsInReview();
    }

    /// <summary>
    /// Does not go through the platform, so it works even before StartPluginManager.
    /// </summary>
    public static bool IsGoodDevice(bool log) {
        return PMDeviceInfo.IsGoodDevice(log);
    }

    #endregion

    #region ads

    public static void BlockAllAds() {
        platform.BlockAllAds();
    }

    public static void UnlockAllAds() {
        platform.UnlockAllAds();
    }

    public static void BlockAdsAfterBuyingInapp() {
        platform.BlockAdsAfterBuyingInapp();
    }

    public static void SetGameState(PMGameState state) {
        // The state is kept by the platform, and GetGameState reads it back from there.
        platform.SetGameState(state);
    }

    public static PMGameState GetGameState() {
        return platform.GetGameState();
    }

    public static void CacheAdWithVariant(string variant) {
        platform.CacheAdWithVariant(variant);
    }

    public static void ShowCachedAdWithVariant(string variant) {
        platform.ShowCachedAdWithVariant(variant);
    }

    public static bool IsAnyVideoAdAvaileable(string variant) {
        return platform.IsAnyVideoAdAvaileable(variant);
    }

    public static void ShowVideoForCoin(string variant, bool offerWallIfNoVideo) {
        platform.ShowVideoForCoin(variant, offerWallIfNoVideo);
    }

    internal static void OnFailWhileWathchingVideo() {
        // Every event here is raised with ?.Invoke, so having no subscribers is fine.
        FailWhileWathchingVideoEvent?.Invoke();
    }

    #endregion

    #region in-apps

    public static void InitInapps(string[] keys) {
        platform.InitInapps(keys);
    }

    public static void BuyInapp(string key, string source, string itemName) {
        PMLogger.Log("BuyInapp " + key + " (" + itemName + ") from " + source, PMLogLevel.HIGH, null);
        // When Pay refuses, the fail event carries the product key and the platform is never asked
        // to buy.
        if (!PM.AppStore.Pay(key)) {
            PurchaseInappFailEvent?.Invoke(key);
            return;
        }
        platform.BuyInapp(key);
    }

    public static void RestoreInapps() {
        platform.RestoreInapps();
    }

    public static string GetInappFormattedPrice(string key) {
        string priceSymbol;
        // Asks for the formatted price and drops the symbol the platform also returns.
        return platform.GetInappPrice(key, true, out priceSymbol);
    }

    internal static void OnInitInappsSuccessfull() {
        InitInappsSuccessfullEvent?.Invoke();
    }

    internal static void OnPurchaseSucesfull(string key, bool isRestored) {
        PurchaseInappSucesfullEvent?.Invoke(key, isRestored);
    }

    internal static void OnRestoreInappsSuccessfull() {
        RestoreInappsSuccessfullEvent?.Invoke();
    }

    #endregion

    #region social

    public static bool GameCenterIsSignedIn() {
        return platform.IsSocialGamingSignedIn();
    }

    public static void GameCenterLogIn() {
        platform.GameCenterLogIn();
    }

    public static void GameCenterLogOut() {
        platform.GameCenterLogOut();
    }

    internal static void OnLoginInGC(bool success) {
        // A single login callback is split into a success event and a fail event.
        if (success) {
            LoginInGCSuccessfullEvent?.Invoke();
        } else {
            LoginInGCFailEvent?.Invoke();
        }
    }

    public static void ShowLeaderboard(string leaderboardId, LeaderboardTimeScope timeScope) {
        platform.ShowLeaderboard(leaderboardId, timeScope);
    }

    public static void ReportScore(int score, string leaderboardId) {
        platform.ReportScore(score, leaderboardId);
    }

    public static void ShowAchievements() {
        platform.ShowAchievements();
    }

    public static string GetAppLink() {
        return platform.GetAppLink();
    }

    public static void OpenSharePanel(string[] shareItems) {
        platform.OpenSharePanel(shareItems);
    }

    #endregion

    #region popups, mail, store, notifications

    public static void ShowPopup(string title, string message, params string[] buttons) {
        // The params array lets callers list button labels directly; a click reaches listeners
        // through OnPopupButtonClick and PopupButtonClickEvent.
        platform.ShowPopup(title, message, buttons);
    }

    internal static void OnPopupButtonClick(string button) {
        PopupButtonClickEvent?.Invoke(button);
    }

    public static bool ShowMailComposer(string toAddress, string subject, string text, bool isHTML) {
        return platform.ShowMailComposer(toAddress, subject, text, isHTML);
    }

    public static bool ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML) {
        return platform.ShowMailComposerWithAttachment(filePathToAttachment, attachmentMimeType, attachmentFilename, toAddress, subject, body, isHTML);
    }

    public static void DisplayAppInStore(string appId) {
        platform.DisplayAppInStore(appId);
    }

    public static void RegisterPush() {
        platform.RegisterPush();
    }

    public static void ScheduleGameNotification(string message, System.DateTime fireDate) {
        platform.ScheduleGameNotification(message, fireDate);
    }

    public static void ClearGameNotifications() {
        platform.ClearGameNotifications();
    }

    #endregion
}
