/*
 * Drives the ticket purchase buttons and an ash progress slider. UpdateParams takes the crate
 * parameters, turns saved dust into free tickets and picks whether free tickets apply to gold or
 * silver. It then refreshes the slider through UpdateDustAmount and the price and free labels
 * through UpdateButtons. Those two read ashesForTicket, which stays at 10 until UpdateParams sets
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TicketButtons : MonoBehaviour
{
    public Text goldPriceText;
    public Text silverPriceText;
    [SerializeField] private Text goldFreeText;
    [SerializeField] private Text silverFreeText;
    [SerializeField] private Text sliderText;
    [SerializeField] private Slider slider;
    [SerializeField] private GameObject silverTicketIcon;
    [SerializeField] private GameObject goldTicketIcon;
    [SerializeField] private Image sliderFill;

    private bool goldFromAsh;
    private int ashesForTicket = 10;

    public void UpdateParams(Shop.LootCrateParams newParams)
    {
        var shop = Shop.Instance;
        ashesForTicket = newParams.ashesForTicket;
        slider.maxValue = ashesForTicket;

        // Each full ashesForTicket of dust becomes one free ticket; with 25 dust and 10 per
        // ticket, this leaves 5 dust and adds 2 tickets.
        while (shop.Dust >= ashesForTicket)
        {
            shop.Dust -= ashesForTicket;
            ++shop.FreeTickets;
        }

        goldFromAsh = newParams.ashTicketType == "gold";

        var trans = slider.GetComponent<RectTransform>();
        if (goldFromAsh)
        {
            goldTicketIcon.SetActive(true);
            silverTicketIcon.SetActive(false);
            sliderFill.color = new Color(0.92f, 0.61f, 0.12f);
            // The slider sits 210 units left of whichever ticket icon is active.
            trans.anchoredPosition = goldTicketIcon.GetComponent<RectTransform>().anchoredPosition - new Vector2(210f, 0);
        }
        else
        {
            goldTicketIcon.SetActive(false);
            silverTicketIcon.SetActive(true);
            sliderFill.color = new Color(0, 0.82f, 1);
            trans.anchoredPosition = silverTicketIcon.GetComponent<RectTransform>().anchoredPosition - new Vector2(210f, 0);
        }

        UpdateDustAmount();
        UpdateButtons();
    }

    public void UpdateDustAmount()
    {
        var dust = Shop.Instance.Dust;

        sliderText.text = string.Format("{0}/{1}", dust.ToString(), ashesForTicket.ToString());
        slider.value = dust;
    }

    public void UpdateButtons()
    {
        var freeTickets = Shop.Instance.FreeTickets;

        if (freeTickets > 0)
        {
            (goldFromAsh ? goldFreeText : silverFreeText).text = string.Format("Free [{0}]", freeTickets.ToString());
        }

        // The ash ticket type shows its free label while tickets remain and its price otherwise,
        // and the other type always shows its price; with gold and 3 tickets, gold reads "Free
        // [3]" and silver shows its price.
        goldPriceText.gameObject.SetActive(!goldFromAsh || freeTickets == 0);
        goldFreeText.gameObject.SetActive(goldFromAsh && freeTickets > 0);
        silverPriceText.gameObject.SetActive(goldFromAsh || freeTickets == 0);
        silverFreeText.gameObject.SetActive(!goldFromAsh && freeTickets > 0);
    }

    public void Show()
    {
        GetComponent<GuiRectAnim>().Show(null);
    }

    public void Hide()
    {
        GetComponent<GuiRectAnim>().Hide(null);
    }
}
