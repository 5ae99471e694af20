using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts of the game in the player's language.
/// Translations come from Resources/Translations: tab separated, the first line "key, language names...",
/// then one line per key. A key without a text in the used language falls back to English.
/// The used language is kept in PlayerPrefs.
/// </summary>
public static class Translator
{
    public enum TextFormatting
    {
        None
    }

    private const string TranslationsPath = "Translations";
    private const string DefaultLanguage = "English";
    private const string UsedLanguagePrefsKey = "usedLanguage";

    // language -> key -> text
    private static Dictionary<string, Dictionary<string, string>> translations;

    public static event Action<string> LanguageChanged;

    public static string usedLanguage
    {
        get { return PlayerPrefs.GetString(UsedLanguagePrefsKey, DefaultLanguage); }
    }

    public static void UseLanguage(string languageName)
    {
        PlayerPrefs.SetString(UsedLanguagePrefsKey, languageName);
        PlayerPrefs.Save();

        if (LanguageChanged != null)
        {
            LanguageChanged(languageName);
        }
    }

    /// <summary>
    /// Text of the key; the key itself when no language has it.
    /// </summary>
    public static string GetString(string key, TextFormatting formatting = TextFormatting.None)
    {
        var text = GetValidatedString(key);
        return string.IsNullOrEmpty(text) ? key : text;
    }

    /// <summary>
    /// Text of the key; empty when no language has it.
    /// </summary>
    public static string GetValidatedString(string key)
    {
        string text;
        if (GetTexts(usedLanguage).TryGetValue(key, out text) || GetTexts(DefaultLanguage).TryGetValue(key, out text))
        {
            return text;
        }
        return string.Empty;
    }

    private static Dictionary<string, string> GetTexts(string languageName)
    {
        if (translations == null)
        {
            LoadTranslations();
        }

        Dictionary<string, string> texts;
        return translations.TryGetValue(languageName, out texts) ? texts : new Dictionary<string, string>();
    }

    private static void LoadTranslations()
    {
        translations = new Dictionary<string, Dictionary<string, string>>();

        var lines = Resources.Load<TextAsset>(TranslationsPath).text.Split('\n');
        var languages = lines[0].TrimEnd('\r').Split('\t');

        for (int i = 1; i < languages.Length; i++)
        {
            translations[languages[i]] = new Dictionary<string, string>();
        }

        for (int l = 1; l < lines.Length; l++)
        {
            var cells = lines[l].TrimEnd('\r').Split('\t');

            for (int i = 1; i < cells.Length && i < languages.Length; i++)
            {
                if (cells[i].Length > 0)
                {
                    translations[languages[i]][cells[0]] = cells[i];
                }
            }
        }
    }
}
