/*
 * Runs a time-limited offer whose end time is set on the first Start to now plus
 * offerDurationInHours, then kept in PlayerPrefs through GameDataManager. At most once per
 * real-time second, Update checks whether time remains and the offer has not been bought. If so,
 * it shows the registered objects and writes the time left into the registered texts. If not, it
 * hides the objects and disables the component. WellcomeOfferSuccess marks the purchase and
 * enables the component again, so the objects are hidden on its next Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WellcomeOfferController : MonoBehaviour
{
    private static WellcomeOfferController instance;
    public static WellcomeOfferController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(WellcomeOfferController)) as WellcomeOfferController;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    // filled by the WellcomeOfferButtons
    public List<GameObject> objectsOfWellcomeOffer = new List<GameObject>();
    public List<Text> timeOfWellcomeOffer = new List<Text>();

    public Text starterPackPriceTxt;
    public Text proPackPriceTxt;

    public int offerDurationInHours = 48;

    private int offerEndTime;
    private float nextUpdateTime;

    private void Start()
    {
        offerEndTime = GameDataManager.PlayerPrefsGetInt("wellcomeOfferEndTime", 0);
        if (offerEndTime == 0)
        {
            offerEndTime = GameManager.Instance.GetNowSeconds() + offerDurationInHours * 3600;
            GameDataManager.PlayerPrefsSetInt("wellcomeOfferEndTime", offerEndTime);
        }

        UpdatePrices();
    }

    private void Update()
    {
        if (Time.realtimeSinceStartup < nextUpdateTime)
        {
            return;
        }
        nextUpdateTime = Time.realtimeSinceStartup + 1f;

        int sec = offerEndTime - GameManager.Instance.GetNowSeconds();
        bool available = sec > 0 && GameDataManager.PlayerPrefsGetInt("wellcomeOfferBought", 0) == 0;

        for (int i = 0; i < objectsOfWellcomeOffer.Count; i++)
        {
            objectsOfWellcomeOffer[i].SetActive(available);
        }

        if (!available)
        {
            enabled = false;
            return;
        }

        // For sec = 3725 this gives 3725/3600 = 1, (3725/60)%60 = 2 and 3725%60 = 5, so the text
        // is 01:02:05. Hours are not wrapped at 24, so a 48-hour offer starts at 48:00:00.
        string timeString = string.Format("{0:00}:{1:00}:{2:00}", sec / 3600, (sec / 60) % 60, sec % 60);
        for (int i = 0; i < timeOfWellcomeOffer.Count; i++)
        {
            timeOfWellcomeOffer[i].text = timeString;
        }
    }

    public void UpdatePrices()
    {
        starterPackPriceTxt.text = PluginsBinding.Instance.GetInAppFormattedPrice(PluginsBinding.ProductName.starterPack);
        proPackPriceTxt.text = PluginsBinding.Instance.GetInAppFormattedPrice(PluginsBinding.ProductName.proPack);
    }

    public void WellcomeOfferSuccess()
    {
        GameDataManager.PlayerPrefsSetInt("wellcomeOfferBought", 1);
        // Clearing the throttle time makes the next Update run its check at once instead of
        // waiting up to a second.
        nextUpdateTime = 0f;
        enabled = true;
    }
}
