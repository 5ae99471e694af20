/*
 * Registers its object and timer text with the welcome-offer controller and opens the offer board
 * when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class WellcomeOfferButton : MonoBehaviour {
    [SerializeField] Text timerText;

    void Awake()
    {
        // Needs the controller's instance and lists to exist before this Awake runs.
        WellcomeOfferController.Instance.objectsOfWellcomeOffer.Add(gameObject);
        WellcomeOfferController.Instance.timeOfWellcomeOffer.Add(timerText);
    }

    public void OnButtonOfferPressed()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        BoardManager.Instance.SwitchBoard(BoardManager.Board.wellcomeOffer);
    }
}
