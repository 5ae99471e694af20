/*
 * Provides the editor implementation of the platform plugin layer. Initialize loads settings from
 * a plist text resource into base-class fields (log level, debug flag, orientation, XML update
 * interval and URL) and then runs the base initialization. Purchases are simulated by storing a
 * flag in PlayerPrefs under a hash of the product key, which IsInappBought reads back. Most
 * social, ad, store and mail calls only log or return defaults, but world rank, restore, update
 * popup and in-app init call their base success callbacks so that callers waiting on them still
 * continue.
 */
using System.Collections;
using System.Collections.Generic;
using PM.Utils;
using UnityEngine;

public class EditorPluginManager : PlatformPluginManager
{
    protected Ad actualAd;
    protected Ad actualBanner;
    
    private bool promptActive;
    private bool alertActive;
    private string title;
    private string message;
    private string[] buttons;
    private string[] placeholders;
    public override bool IsSocialGamingSignedIn() {
        return true;
    }

    /// <summary>
    /// Parameters are loaded first, so the parsed fields and localParameters are set before
    /// base.Initialize runs.
    /// </summary>
    public override void Initialize(){
        if (PMLogger.DEBUG) {
            PMLogger.Log("initialize editor");
        }
        InitParams();
        // The handler is attached before base.Initialize, so it is in place whenever the ready
        // event is raised, and it turns doubleAdsOn off for the editor.
        PluginManager.PluginManagerIsReadyEvent += () => {
            doubleAdsOn = false;
        };

        base.Initialize();
    }

    public override void BlockAllAds() {
        base.BlockAllAds();
    }

    public override void UnlockAllAds() {
        base.UnlockAllAds();
    }

    protected override void PrepareUpdatePopup(string actualVersionOnAppstore) {
    }

    /// <summary>
    /// No ad can be shown here, so callers always get false.
    /// </summary>
    protected override bool TryShowAd(Ad ad) {
        return false;
    }
    
    public override void ShowLeaderboard(string leaderboardId, LeaderboardTimeScope timeScope){
        UnityEngine.Debug.LogWarning("NOT IMPLEMENTED FOR EDITOR");
    }

    public override void ShowLeaderboards(LeaderboardTimeScope timeScope){
        if (PMLogger.DEBUG) {
            PMLogger.Log("ShowLeaderboards NOT IMPLEMENTED FOR EDITOR");
        }
    }

    public override bool IsAchievementReached(string achievementId) {
        if (PMLogger.DEBUG) {
            PMLogger.Log("IsAchievementReached NOT IMPLEMENTED FOR EDITOR");
        }

        return false;
    }

    public override void ReportAchievement(string achevemenetId, float percent){
        if (PMLogger.DEBUG) {
            PMLogger.Log("ShowLeaderboards NOT IMPLEMENTED FOR ANDROID");
        }
    }

    public override void ResetAchievements() {
        if (PMLogger.DEBUG) {
            PMLogger.Log("ResetAchievements NOT IMPLEMENTED FOR ANDROID");
        }
    }

    public override void ShowAchievements(){
        if (PMLogger.DEBUG) {
            PMLogger.Log("ShowAchievements NOT IMPLEMENTED FOR ANDROID");
        }
    }

    /// <summary>
    /// OnBackFromBackground runs on every pause change, pausing and resuming alike, and it runs
    /// before the base handling.
    /// </summary>
    public override void OnApplicationPause(bool pause){
        PMLogger.Log("OVERRIDED ON APPLICATION PAUSE");
        OnBackFromBackground();
        base.OnApplicationPause(pause);
    }

    public override void ReportScore(int score, string leaderboardId){
        UnityEngine.Debug.LogWarning("NOT IMPLEMENTED FOR EDITOR");
    }

    public override void GetWorldRank(string leaderboard){
        UnityEngine.Debug.LogWarning("GetWorldRank NOT IMPLEMENTED FOR EDITOR");
        // The success callback fires at once with a fixed rank of "100".
        OnGetWorldRankSucesfull("100");
    }

    public override string GetGameCenterPlayerName(){
        UnityEngine.Debug.LogWarning("GetGameCenterPlayerName NOT IMPLEMENTED FOR ANDROID");
        return string.Empty;
    }
    
    /// <summary>
    /// The keys are ignored, and success is reported only after the short delay in
    /// WaitBeforeInitInapps.
    /// </summary>
    public override void InitInapps(string[] keys){
        StartCoroutine(WaitBeforeInitInapps());
    }
    
    private IEnumerator WaitBeforeInitInapps() {
        var startTime = Time.realtimeSinceStartup;
        // This waits for at least 0.5 s of real time, which Time.timeScale does not affect, and
        // checks once per frame end. At 60 fps that is about 30 frames.
        while (Time.realtimeSinceStartup - startTime < 0.5f) {
            yield return new WaitForEndOfFrame();
        }

        OnInitInappsSuccessfull();
    }
    
    /// <summary>
    /// The purchase always succeeds: 1 is written to PlayerPrefs under the hashed key, so it
    /// persists across play sessions, and the success callback then runs.
    /// </summary>
    public override void BuyInapp(string key){
        PlayerPrefs.SetInt(FastHash.GenerateFastUniqueHash(key), 1);
        OnPurchaseSucesfull(key, false);
    }

    public override void UnlockInapp(string key){
        PlayerPrefs.SetInt(FastHash.GenerateFastUniqueHash(key), 1);
        OnPurchaseSucesfull(key, false);
        base.UnlockInapp(key);
    }

    public override bool IsInappBought(string key){
        // A missing key reads as 0, so a product counts as bought only after BuyInapp or
        // UnlockInapp has stored 1 for it.
        return PlayerPrefs.GetInt(FastHash.GenerateFastUniqueHash(key), 0) > 0 ? true : false;
    }

    public override void DisplayAppInStore(string appId){
        if (PMLogger.DEBUG) {
            PMLogger.Log("DisplayAppInStore NOT IMPLEMENTED FOR EDITOR");
        }
    }
    
    public override void DisplayAppInStore(string appId, string campaignId, string affiliateId){
        if (PMLogger.DEBUG) {
            PMLogger.Log("DisplayAppInStore NOT IMPLEMENTED FOR EDITOR");
        }
    }

    public override void RestoreInapps(){
        UnityEngine.Debug.LogWarning("NOT IMPLEMENTED FOR EDITOR");
        // Nothing is restored; the success callback simply runs right away.
        OnRestoreInappsSuccesssfull();
    }

    public override void ShowPopup(string title, string message, string[] buttons) {
        UnityEngine.Debug.Log("CAN'T SHOW POPUP! OnGUI disabled!!! Add define: PM_USE_ON_GUI");
    }

    public override void ShowPrompt(string title, string message, string[] placeHolders, bool autocomplete) {
        UnityEngine.Debug.Log("CAN'T SHOW PROMPT! OnGUI disabled!!! Add define: PM_USE_ON_GUI");
    }

    public override void ShowUpdatePopup() {
        // The finished callback runs immediately, so flows waiting on the update popup go on
        // without any UI.
        OnUpdatePopupFinnished();
        if (PMLogger.DEBUG) {
            PMLogger.Log("UPDATE POPUP FOR EDITOR IS NOT IMPLEMENTED");
        }
    }

    public override bool ShowMailComposer(string toAddress, string subject, string text, bool isHTML) {
        UnityEngine.Debug.LogWarning("ShowMailComposer IS NOT IMPLEMENTED FOR EDITOR");
        return false;
    }

    public override bool ShowMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML) {
        UnityEngine.Debug.LogWarning("ShowMailComposerWithAttachment IS NOT IMPLEMENTED FOR EDITOR");
        return false;
    }

    public override string GetInappPrice(string key, bool getFormattedPrice, out string priceSymbol) {
        // The out symbol is always empty and the price is always "0".
        priceSymbol = string.Empty;
        UnityEngine.Debug.LogWarning("GetInappPrice IS NOT IMPLEMENTED FOR EDITOR");
        return "0";
    }

    public override string GetAppLink() {
        UnityEngine.Debug.LogWarning("GetAppLink IS NOT IMPLEMENTED FOR EDITOR");
        return string.Empty;
    }

    public override void BlockBackFromBackground() {
        UnityEngine.Debug.Log("BlockBackFromBackground IS NOT IMPLEMENTED FOR EDITOR");
    }

    protected override void InitUtilityProviders() {
    }

    protected override void InitAdProviders() {
    }

    private void InitParams(){
        TextAsset configParameters = null;
        // A missing resource makes the method return early, before ParsePlist runs. The parsed
        // fields then keep their earlier values, and localParameters is not replaced.
        configParameters = (TextAsset)Resources.Load("PluginManager/Editor/editorConfig");
        if(configParameters == null){
            Debug.Log("LOL not exists");
            return;
        }
        Dictionary<string, string> plist = PlistSimpleReader.LoadPlist(configParameters.text);
        if (!ParsePlist(plist)) {
            UnityEngine.Debug.LogError("ERROR WHILE PARSING PLIST : " + PMNativeUtils.GetBundleIdentifier() + ".plist , check this plist, you must add this to xcode manualy, but this is in xcode catalog");
            // Application.Quit is ignored in the Unity Editor, so execution goes on and the plist
            // is still assigned below.
            Application.Quit();
        }
        if (PMLogger.DEBUG) {
            PMLogger.Log("Initialization params from plist");
        }
        
        localParameters = plist;

        // The default is added only when the config lacks the key, so a configured value takes
        // precedence.
        if (!localParameters.ContainsKey("TEST_INAPP")) {
            localParameters.Add("TEST_INAPP" , "RAZ_DWA_TRZY_JESTEM_INAPPEM_JAK TY");
        }
    }

    /// <summary>
    /// Keys are read in a fixed order. The log level is optional and applied only if it parses. The
    /// version comes from PMNativeUtils, not the plist. debug, isLandscape, xmlUpdateInterval_hours
    /// and xmlUrl are required. The first one that is missing or fails to parse returns false, and
    /// any keys read before it stay assigned.
    /// </summary>
    private bool ParsePlist(Dictionary<string, string> plist) {
        PMLogger.Log("PARSE PLIST PARSE PLIST", PMLogLevel.HIGHEST, this);
        PMLogLevel logLevel;
        if (TryParseEnum(plist, "PM_LOG_LEVEL", out logLevel)) {
            PMLogger.LogLevel = logLevel;
        }
        PMLogger.Log("LogLevel is: " + PMLogger.LogLevel, PMLogLevel.HIGHEST, this);

        actualVersion = string.Empty + PMNativeUtils.GetAppVersion();
        
        actualVersionParts = ParseVersion(actualVersion);

        // This check uses the DEBUG value from before the plist, because debug is parsed only
        // below.
        if (PMLogger.DEBUG) {
            PMLogger.Log("ACTUAL VERSION IS " + actualVersion);
        }
      
        // The result goes straight into PMLogger.DEBUG, so it switches logging for everything that
        // follows.
        if (!TryParseBool(plist, "debug", out PMLogger.DEBUG)) {
            return false;
        }

        if (!TryParseBool(plist, "isLandscape", out isLandscape)) {
            return false;
        }

        if (!TryParseFloat(plist, "xmlUpdateInterval_hours", out xmlUpdateIntervalHours)) {
            return false;
        }
        
        string testXMLUrl = string.Empty;
        TryGetString(plist, "xmlUrl", out testXMLUrl);

        // xmlUrl is the last required key; reaching the end means every required value was read.
        if (!TryGetString(plist, "xmlUrl", out xmlUrl)) {
            return false;
        }

        return true;
    }
}
