/*
 * Shows the rate-me popup at most once per player. ShowIfNeeded checks the config flag, the saved
 * shown flag, the review state and whether at least four levels are completed. It then stores the
 * shown flag and calls Show. Show picks the safe or unsafe object set from PluginsBinding and
 * switches to the rateMe board. Both buttons log an analytics event for the active variant and
 * return via BackButton; Yes also opens the store page for the local appId parameter.
 */
using UnityEngine;

public class RateMeController : MonoBehaviour
{
    public GuiRectAnim	myAnim;
    public GameObject[] safeObjects, unsafeObjects;
    
    public void ShowIfNeeded()
    {
	    if (!ParametersFromConfig.SHOW_RATE_ME_POPUP)
		    return;
	    // A missing key reads as -1, so only a stored 1 blocks the popup.
	    if (GameDataManager.GetInt(GameDataManager.PrefsType.ShowRateMePopupWasShown, -1) == 1)
		    return;
	    if (PluginManager.IsInReview())
		    return;
	    if (GameDataManager.Instance.GetCompletedLevelsCount() >= 4)
	    {
		    // The flag is stored before showing, so the popup is not offered again however the
		    // player closes it.
		    GameDataManager.SetInt(GameDataManager.PrefsType.ShowRateMePopupWasShown, 1);
		    Show();
	    }
    }
    
    void Show()
    {
	    foreach(var o in safeObjects)
		    o.SetActive(PluginsBinding.Instance.safeRateMePopup);
	    foreach(var o in unsafeObjects)
		    o.SetActive(!PluginsBinding.Instance.safeRateMePopup);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.rateMe);
    }

    public void NoButton()
    {
	    if (PluginsBinding.Instance.safeRateMePopup)
		    EventManager.TrackGAEvent(EventManager.GAEventType.ScrRateMe_Safe_No);
	    else
			EventManager.TrackGAEvent(EventManager.GAEventType.ScrRateMe_Unsafe_No);
        GameManager.Instance.BackButton();
    }

    public void YesButton()
    {
	    if (PluginsBinding.Instance.safeRateMePopup)
		    EventManager.TrackGAEvent(EventManager.GAEventType.ScrRateMe_Safe_Yes);
	    else
			EventManager.TrackGAEvent(EventManager.GAEventType.ScrRateMe_Unsafe_Yes);
		PluginManager.DisplayAppInStore(PluginManager.GetLocalParameter("appId"));
        GameManager.Instance.BackButton();
    }
}
