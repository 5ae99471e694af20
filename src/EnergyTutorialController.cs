/*
 * One-time energy tutorial. Show runs only while a stored flag allows it, then clears the flag,
 * copies the current energy counter into every label and opens the tutorial board. OkButton
 * refills energy and returns to gameplay.
 */
using UnityEngine.UI;

using UnityEngine;

public class EnergyTutorialController : MonoBehaviour
{
    public Text[] energyTxt;
    /// <summary>
    /// The stored value reads as 1 by default, meaning the tutorial can show. Setting false stores
    /// 2, and setting true stores nothing, so once cleared the flag never turns back on here.
    /// </summary>
    bool CanShowEnergyTutorial
    {
        set
        {
            if (!value)
                GameDataManager.PlayerPrefsSetInt("canShowEnergyTutorial", 2);
        }
        get
        {
            return GameDataManager.PlayerPrefsGetInt("canShowEnergyTutorial", 1) == 1;
        }
    }

    public void DontShowNeverEnergyTutorial()
    {
        CanShowEnergyTutorial = false;
    }

    public bool CanShow()
    {
       return CanShowEnergyTutorial;
    }

    public void Show()
    {
        if (!CanShowEnergyTutorial) return;

        CanShowEnergyTutorial = false;

        for (int i = 0; i < energyTxt.Length; i++)
        {
            energyTxt[i].text = EnergyManager.Instance.GetCurrentEnerdyCounterString();
        }

        BoardManager.Instance.SwitchBoard(BoardManager.Board.energyTutorial);
    }

    public void OkButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown, false);
        EnergyManager.Instance.Refill();
        BoardManager.Instance.SwitchBoard(BoardManager.Board.gameplay);
    }
}
