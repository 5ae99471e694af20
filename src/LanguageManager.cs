/*
 * Shows a language selection board and keeps its highlight in step with the translator. Awake
 * subscribes to language changes, labels each child button with the native name at its index and
 * highlights the current language. A button press passes the English name at its index to the
 * translator, whose change event then updates the highlight. Both name arrays and the button
 * children share one index order.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageManager : MonoBehaviour
{
    /// <summary>
    /// Must be in same order as in BoardIn2Ds!
    /// </summary>
    private string[] languageNames = new string[]
    {
        "Arabic",
        "Chinese Simplified",
        "Chinese Traditional",
        "Danish",
        "Dutch",
        "English",
        "Finnish",
        "French",
        "German",
        "Hindi (India)",
        "Indonesian",
        "Italian",
        "Japanese",
        "Korean",
        "Malay",
        "Norwegian",
        "Polish",
        "Portuguese (Brazil)",
        "Russian",
        "Spanish",
        "Swedish",
        "Thai",
        "Turkish",
        "Vietnamese"
    };

    /// <summary>
    /// Must be in same order as in BoardIn2Ds!
    /// </summary>
    private string[] languageNativeNames = new string[]
    {
        "اللغة العربية",
        "简体中文",
        "繁体中文",
        "Dansk",
        "Nederlands",
        "English",
        "Suomi",
        "Français",
        "Deutsch",
        "हिन्दी",
        "Bahasa Indonesia",
        "Italiano",
        "日本語",
        "조선말",
        "Bahasa Melayu",
        "Norsk",
        "Polski",
        "Português",
        "Русский",
        "Español",
        "Svenska",
        "ภาษาไทย",
        "Türkçe",
        "Tiếng Việt Nam"
    };

    /// <summary>
    /// One highlight image per child of buttonsParent, in child order.
    /// </summary>
    private Image[] buttonEnabled;
    public Transform buttonsParent;
    public string currentLanguage;

    /// <summary>
    /// Linear search for the exact English name; -1 when none matches, which leaves no button
    /// highlighted in UpdateBoard.
    /// </summary>
    private int GetLangIndex(string langName)
    {
        for (int i = 0; i < languageNames.Length; i++)
        {
            if (languageNames[i] == langName)
            {
                return i;
            }
        }
        return -1;
    }

    private void Awake()
    {
        Translator.LanguageChanged += HandleLanguageChanged;

        // Each child needs LangEnabled and TxtDescription objects, and there can be no more
        // children than native names, or the lookup or index throws.
        buttonEnabled = new Image[buttonsParent.childCount];
        for (int i = 0; i < buttonsParent.childCount; i++)
        {
            Transform child = buttonsParent.GetChild(i);
            buttonEnabled[i] = child.Find("LangEnabled").GetComponent<Image>();
            
            Text descriptionText = child.Find("TxtDescription").GetComponent<Text>();
            descriptionText.text = languageNativeNames[i];
        }

        currentLanguage = Translator.usedLanguage;
        UpdateBoard();
    }

    private void HandleLanguageChanged(string newLangName)
    {
        currentLanguage = newLangName;
        UpdateBoard();
    }

    private void UpdateBoard()
    {
        int langIndex = GetLangIndex(currentLanguage);

        for (int i = 0; i < buttonEnabled.Length; i++)
        {
            buttonEnabled[i].enabled = i == langIndex;
        }
    }

    /// <summary>
    /// langID is the button's index into languageNames; an index outside the array throws.
    /// </summary>
    public void ButtonsChangeLanguage(int langID)
    {
        Translator.UseLanguage(languageNames[langID]);
        Debug.Log("Translator.UseLanguage " + languageNames[langID]);
    }
}
