/*
 * Decides whether the one-time lottery tutorial may be shown in the shop, and shows it. The flag
 * lives in player prefs: missing or 1 means showable, and clearing it writes 2. Showing the
 * tutorial clears the flag, so it appears only once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTutorialController : MonoBehaviour
{
    public GameObject lotteryObj;
    public Text shopCounterNotificationTxt;

    /// <summary>
    /// Only false is acted on; setting true does nothing, and any stored value other than 1 reads
    /// as false.
    /// </summary>
    private bool CanShowLotteryTutorial
    {
        get { return GameDataManager.PlayerPrefsGetInt("canShowLotteryTutorial", 1) == 1; }
        set
        {
            if (!value)
            {
                GameDataManager.PlayerPrefsSetInt("canShowLotteryTutorial", 2);
            }
        }
    }

    public void NeverShowLotteryTutorial()
    {
        CanShowLotteryTutorial = false;
    }

    public bool CanShow()
    {
        return CanShowLotteryTutorial && Shop.Instance.CanBuyTicket();
    }

    public void Show()
    {
        lotteryObj.SetActive(true);
        CanShowLotteryTutorial = false;
        BoardManager.Instance.SwitchBoard(BoardManager.Board.shopTutorial);
    }
    
    public void OkButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.levelSelect);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.shop);
    }
}
