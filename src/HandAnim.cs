/*
 * Shows and hides a hand hint: slides its own GuiRectAnim and extra animations, blinks its Images
 * in a coroutine, recolors them when GameColorManager raises OnColorChanged, and on some shows
 * displays a rotating tip. Init runs once, from Start or from the first Show, and starts the
 * extras and tip hidden.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HandAnim : MonoBehaviour 
{
    private Image[] myImages;
    GuiRectAnim myAnim = null;

    public GuiRectAnim[] otherAnimsToShow;
    public Image[] otherImagesToColorChangeToGUIColor;

    public GuiImageAnim tipsBgAnim;
    public GuiRectAnim tipsTxtAnim;
    public GuiAnim[] tipsParticleImage;

	public Text tipsTxt;

    private int tipID;
    private bool initialized;

    string[] tipTxtsKeys = { "UseHeadphonesForTheBestExperience", "PayAttentionToTheMusic", "PlayWithTheMusicOn", "ThisGameIsMadeToBePlayedWithTheMusicOn", "ForBetterExperienceSetUpTheRightvolume" };
    /// <summary>
    /// Index into tipsParticleImage for the tip at the same position in tipTxtsKeys; both arrays
    /// must keep the same length.
    /// </summary>
    int[] tipIconID = { 0, 1, 2, 1, 2 };
    
    void Start()
    {
        if (!initialized)
            Init();
    }

    void ShowTip()
    {
        tipsBgAnim.Show();
        tipsTxtAnim.Show();

        tipsParticleImage[tipIconID[tipID]].Show();

        tipsTxt.text = Translator.GetValidatedString(tipTxtsKeys[tipID]);

        // Advances and wraps, so the five tips cycle across shows; tipID lives only in this
        // instance, so each new instance starts again at the first tip.
        tipID++;

        if (tipID >= tipTxtsKeys.Length)
            tipID = 0;
    }

    void HideTip()
    {
        tipsBgAnim.Hide();
        tipsTxtAnim.Hide();

        for (int i = 0; i < tipsParticleImage.Length; i++)
            tipsParticleImage[i].Hide();

		tipsTxt.text = string.Empty;
    }

    void Init()
    {
        initialized = true;
        myAnim = GetComponent<GuiRectAnim>();
		// Includes this object's own Image if it has one; this order decides which image Animatuj
		// treats as index 0.
		myImages = transform.GetComponentsInChildren<Image>();
        GameColorManager.Instance.OnColorChanged += HandleColorChange;

        for (int i = 0; i < otherAnimsToShow.Length; i++)
        {
            otherAnimsToShow[i].Hide();
        }
        HideTip();
    }

    void HandleColorChange()
    {
        for (int i = 0; i < myImages.Length; i++)
        {
            myImages[i].color = GameColorManager.Instance.GetGUIColor();
        }
        for (int i = 0; i < otherImagesToColorChangeToGUIColor.Length; i++)
        {
            otherImagesToColorChangeToGUIColor[i].color = GameColorManager.Instance.GetGUIColor();
        }
    }

	public void Show()
	{
        if (!initialized)
            Init();
        gameObject.SetActive(true);
		myAnim.Show();//update

        // Stopping by name first keeps a second copy of the loop from starting when Show is called
        // while already shown.
        StopCoroutine("Animatuj");
        StartCoroutine("Animatuj");

        for (int i = 0; i < otherAnimsToShow.Length; i++)
        {
            otherAnimsToShow[i].Show();
        }

        if (CanShowTip())
        {
            ShowTip();
        }
    }
	
	public void Hide()
	{
        myAnim.Hide();//update
		
		StopCoroutine("Animatuj");

        for (int i = 0; i < otherAnimsToShow.Length; i++)
        {
            otherAnimsToShow[i].Hide();
        }

        HideTip();
    }
	
	/// <summary>
	/// Alternates every 0.66 s between showing only the first image and showing all the others,
	/// until Hide stops it; WaitForSeconds uses scaled time.
	/// </summary>
	IEnumerator Animatuj()
	{
        while (true) 
		{
            for (int i = 0; i < myImages.Length; i++)
            {
                myImages[i].enabled = (i == 0);
            }

            yield return new WaitForSeconds(0.66f);

            for (int i = 0; i < myImages.Length; i++)
            {
                myImages[i].enabled = (i != 0);
            }

            yield return new WaitForSeconds(0.66f);
        }
	}

    /// <summary>
    /// Reads and increments a stored counter on every call, so it returns true for counter values
    /// 0, 1 and 2, then for every fifth value: 7, 12, 17, since (7 - 2) % 5 == 0.
    /// </summary>
    bool CanShowTip()
    {
        int tipsCounter = GameDataManager.PlayerPrefsGetInt("tipsCounter", 0, true, true);

        GameDataManager.PlayerPrefsSetInt("tipsCounter", tipsCounter + 1, true);

        if (tipsCounter < 3)
            return true;

        if ((tipsCounter - 2) % 5 == 0)
            return true;

        return false;
    }
}
