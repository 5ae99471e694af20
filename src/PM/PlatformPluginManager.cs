/*
 * Splits the plugin's work: a concrete subclass starts its providers and supplies the abstract
 * store, social, popup and mail calls. This base keeps ad blocking, game state and the cached ad,
 * fetches the remote parameter plist, and passes results to PluginManager's static handlers.
 * Initialize must run first, because it starts the first download and stamps lastXmlDownloadTime,
 * which OnApplicationPause(false) compares against xmlUpdateIntervalHours. Purchase, restore and
 * log-in answers are delayed by one frame through coroutines, so callers get them only after their
 * own call has returned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PM.Utils;
using UnityEngine;

// The platform half of the maker's plugin: PluginManager's static calls land here. Each platform's manager
// (EditorPluginManager in the editor) says what its native side does; this base keeps the state they share,
// loads the remote parameters and turns the platform's callbacks into PluginManager's events.
public abstract class PlatformPluginManager : MonoBehaviour {
    // read from the platform's plist by the platform manager
    protected Dictionary<string, string> localParameters = new Dictionary<string, string>();
    /// <summary>
    /// IsInReview compares this exact string with the remote IN_REVIEW_VERSION.
    /// </summary>
    protected string actualVersion;
    protected int[] actualVersionParts;
    protected bool isLandscape;
    /// <summary>
    /// The interval is in hours. A zero interval makes every return from the background download
    /// the parameters again.
    /// </summary>
    protected float xmlUpdateIntervalHours;
    /// <summary>
    /// Must be set before Initialize, because the download calls Contains on it.
    /// </summary>
    protected string xmlUrl;
    protected bool doubleAdsOn;

    /// <summary>
    /// adsBlocked can be switched back on and off; adsBlockedAfterInapp is never cleared here and
    /// is checked only for cached interstitials.
    /// </summary>
    private bool adsBlocked;
    private bool adsBlockedAfterInapp;
    /// <summary>
    /// Only one ad is cached at a time; caching again replaces it.
    /// </summary>
    private Ad cachedAd;
    private PMGameState gameState = PMGameState.main_menu;
    /// <summary>
    /// Stamped when a download starts, not when it ends.
    /// </summary>
    private float lastXmlDownloadTime;

    /// <summary>
    /// Providers are started before the first parameter download.
    /// </summary>
    public virtual void Initialize() {
        InitUtilityProviders();
        InitAdProviders();
        StartCoroutine(DownloadRemoteParameters());
    }

    protected abstract void InitUtilityProviders();

    protected abstract void InitAdProviders();

    #region parameters

    public string GetLocalParameter(string key) {
        string value;
        // Returns null for a missing key.
        return localParameters.TryGetValue(key, out value) ? value : null;
    }

    // the maker's parameter server: a plist of key/value pairs at xmlUrl (a path without a scheme is relative to the game's data folder)
    private IEnumerator DownloadRemoteParameters() {
        lastXmlDownloadTime = Time.realtimeSinceStartup;
        string url = xmlUrl.Contains("://") ? xmlUrl : "file://" + Application.dataPath + "/" + xmlUrl;
        WWW www = new WWW(url);
        yield return www;

        Dictionary<string, string> parameters = null;
        // On error, parameters stays null, and PluginManager is still called with that null, so it
        // hears back either way.
        if (string.IsNullOrEmpty(www.error)) {
            parameters = PlistSimpleReader.LoadPlist(www.text);
            PMLogger.Log("Remote parameters loaded: " + parameters.Count, PMLogLevel.HIGH, this);
        } else {
            PMLogger.LogWarning("Remote parameters not loaded from " + url + ": " + www.error, this);
        }
        // The request is disposed before the callback, once its text has been parsed.
        www.Dispose();
        PluginManager.OnRemoteParametersLoaded(parameters);
    }

    protected void OnBackFromBackground() {
        // For example, an interval of 6 hours is 21600 s; coming back 5 hours after the last start
        // does not download again.
        if (Time.realtimeSinceStartup - lastXmlDownloadTime >= xmlUpdateIntervalHours * 3600f) {
            StartCoroutine(DownloadRemoteParameters());
        }
    }

    public virtual void OnApplicationPause(bool pause) {
        if (!pause) {
            OnBackFromBackground();
        }
    }

    public abstract void BlockBackFromBackground();

    // the store's review team gets the version that the remote parameters name: no rate-me and the like for it
    public bool IsInReview() {
        return actualVersion == PluginManager.GetRemoteParameter("IN_REVIEW_VERSION");
    }

    protected static int[] ParseVersion(string version) {
        string[] parts = version.Split('.');
        int[] numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++) {
            // Parts that do not parse stay 0. For example, "1.2.b" gives [1, 2, 0].
            int.TryParse(parts[i], out numbers[i]);
        }
        return numbers;
    }

    protected static bool TryGetString(Dictionary<string, string> plist, string key, out string value) {
        return plist.TryGetValue(key, out value);
    }

    protected static bool TryParseBool(Dictionary<string, string> plist, string key, out bool value) {
        string text;
        value = false;
        // A missing key or unparsable text returns false with value false.
        return TryGetString(plist, key, out text) && bool.TryParse(text, out value);
    }

    protected static bool TryParseFloat(Dictionary<string, string> plist, string key, out float value) {
        string text;
        value = 0f;
        // The invariant culture makes "1.5" parse the same on any device locale.
        return TryGetString(plist, key, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    protected static bool TryParseEnum<T>(Dictionary<string, string> plist, string key, out T value) where T : struct {
        string text;
        value = default(T);
        // A missing key or an unknown name leaves default(T) and returns false.
        return TryGetString(plist, key, out text) && System.Enum.TryParse(text, out value);
    }

    #endregion

    #region ads

    public virtual void BlockAllAds() {
        adsBlocked = true;
    }

    public virtual void UnlockAllAds() {
        adsBlocked = false;
    }

    // interstitials stay off for good once the player paid; rewarded videos are still offered
    public void BlockAdsAfterBuyingInapp() {
        adsBlockedAfterInapp = true;
    }

    public void SetGameState(PMGameState state) {
        gameState = state;
    }

    public PMGameState GetGameState() {
        return gameState;
    }

    private bool CanShowAds() {
        // Ads are allowed in the main menu and the store, never in gameplay or while blocked.
        return !adsBlocked && gameState != PMGameState.gameplay;
    }

    public void CacheAdWithVariant(string variant) {
        cachedAd = new Ad(variant);
    }

    public void ShowCachedAdWithVariant(string variant) {
        // The cached ad is shown only if its name matches the variant. It is cleared only when
        // TryShowAd succeeds, so a failed show keeps it for a later call.
        if (CanShowAds() && !adsBlockedAfterInapp && cachedAd != null && cachedAd.Name == variant && TryShowAd(cachedAd)) {
            cachedAd = null;
        }
    }

    // videos come from the ad providers that InitAdProviders starts: a platform without them has none
    public virtual bool IsAnyVideoAdAvaileable(string variant) {
        return false;
    }

    public void ShowVideoForCoin(string variant, bool offerWallIfNoVideo) {
        // The failure callback fires when ads are blocked, during gameplay, or when the subclass
        // cannot show the video.
        if (!CanShowAds() || !TryShowAd(new Ad(variant))) {
            PluginManager.OnFailWhileWathchingVideo();
        }
    }

    protected abstract bool TryShowAd(Ad ad);

    #endregion

    #region in-apps

    public abstract void InitInapps(string[] keys);

    public abstract void BuyInapp(string key);

    public virtual void UnlockInapp(string key) {
        PMLogger.Log("Inapp unlocked: " + key, this);
    }

    public abstract bool IsInappBought(string key);

    public abstract void RestoreInapps();

    public abstract string GetInappPrice(string key, bool getFormattedPrice, out string priceSymbol);

    protected void OnInitInappsSuccessfull() {
        PluginManager.OnInitInappsSuccessfull();
    }

    // the store answers on a later frame, as the native store does
    protected void OnPurchaseSucesfull(string key, bool isRestored) {
        // The key and isRestored flag are captured and delivered one frame later.
        StartCoroutine(NextFrame(() => PluginManager.OnPurchaseSucesfull(key, isRestored)));
    }

    protected void OnRestoreInappsSuccesssfull() {
        StartCoroutine(NextFrame(PluginManager.OnRestoreInappsSuccessfull));
    }

    private IEnumerator NextFrame(System.Action answer) {
        // Waiting for null skips exactly one frame.
        yield return null;
        answer();
    }

    #endregion

    #region social

    public abstract bool IsSocialGamingSignedIn();

    public abstract string GetGameCenterPlayerName();

    // the log-in answers on a later frame, as the native one does
    public void GameCenterLogIn() {
        StartCoroutine(GameCenterLogInCor());
    }

    private IEnumerator GameCenterLogInCor() {
        yield return null;
        // The sign-in state is read after that frame, not at the time of the call.
        PluginManager.OnLoginInGC(IsSocialGamingSignedIn());
    }

    public void GameCenterLogOut() {
        PMLogger.Log("GameCenterLogOut: the player signs out in the system's settings", this);
    }

    public abstract void ShowLeaderboard(string leaderboardId, LeaderboardTimeScope timeScope);

    public abstract void ShowLeaderboards(LeaderboardTimeScope timeScope);

    public abstract void ReportScore(int score, string leaderboardId);

    public abstract void GetWorldRank(string leaderboard);

    protected void OnGetWorldRankSucesfull(string rank) {
        PMLogger.Log("World rank: " + rank, this);
    }

    public abstract bool IsAchievementReached(string achievementId);

    public abstract void ReportAchievement(string achievementId, float percent);

    public abstract void ResetAchievements();

    public abstract void ShowAchievements();

    public void OpenSharePanel(string[] shareItems) {
        PMLogger.Log("OpenSharePanel: " + string.Join(" | ", shareItems), this);
    }

    #endregion

    #region popups, mail, store, notifications

    public abstract void ShowPopup(string title, string message, string[] buttons);

    public abstract void ShowPrompt(string title, string message, string[] placeHolders, bool autocomplete);

    // the native popup calls this with the title of the button that the player pressed
    public void OnPopupButtonClicked(string button) {
        // The popup's button title is passed unchanged, so handlers match on the exact title.
        PluginManager.OnPopupButtonClick(button);
    }

    protected abstract void PrepareUpdatePopup(string actualVersionOnAppstore);

    public abstract void ShowUpdatePopup();

    protected void OnUpdatePopupFinnished() {
        PMLogger.Log("Update popup finished", this);
    }

    public abstract bool ShowMailComposer(string toAddress, string subject, string text, bool isHTML);

    public abstract bool ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML);

    public abstract void DisplayAppInStore(string appId);

    public abstract void DisplayAppInStore(string appId, string campaignId, string affiliateId);

    public abstract string GetAppLink();

    public void RegisterPush() {
        PMLogger.Log("RegisterPush", this);
    }

    public void ScheduleGameNotification(string message, System.DateTime fireDate) {
        // The invariant format keeps the logged time independent of the device locale.
        PMLogger.Log("ScheduleGameNotification at " + fireDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ": " + message, this);
    }

    public void ClearGameNotifications() {
        PMLogger.Log("ClearGameNotifications", this);
    }

    // the console's GUI takes the screen's touches from the game and gives them back (native side only)
    public static void EnableTouchesforPMTesterGUI() {
        PMLogger.Log("Touches given back to the game");
    }

    public static void DisableTouchesforPMTesterGUI() {
        PMLogger.Log("Touches taken by the tester GUI");
    }

    #endregion
}
