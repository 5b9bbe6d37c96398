/*
 * Holds the process-wide translation table and the current language. The static constructor parses
 * a JSON resource into a ResourceMap, picks a language and applies it through SetLanguage.
 * SetLanguage also writes the language into GlobalObjects.topSettings and raises languageChanged.
 * TranslateKey and TranslateIconName then look up strings in whichever language is current.
 */
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib;
using GlobalSharedDataLib.Net.Encryption;
using Newtonsoft.Json;
using NameSpaceSynopticEditor;
using System;
using System.Collections.Generic;
using System.Text;

static class Localization
{
    #region Vars
    internal static ResourceMap Translations = new ResourceMap();
    /// <summary>
    /// Environment.NewLine is also the value the constructor stores when no matching system
    /// language is found.
    /// </summary>
    static string currentLanguage = Environment.NewLine;
    static event Action<string> languageChanged;
    #endregion

    #region Main

    static Localization()
    {
        string json = Encoding.UTF8.GetString(LocalizedResources.GetBytesResource2());
        // If the JSON doesn't deserialize into the nested dictionary type, Translations keeps the
        // empty map from its declaration.
        if (JsonConvert.DeserializeObject(json, typeof(Dictionary<string, Dictionary<string, string>>)) is Dictionary<string, Dictionary<string, string>> tables)
        {
            Translations = new ResourceMap(tables);
        }
        if (GlobalObjects.topSettings.LanguageSelection == string.Empty)
        {
            string languageCode = Environment.NewLine;
            bool found = false;
            try
            {
                languageCode = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                List<string> languages = Translations.FirstTableKeys();
                // The OS UI language is kept only if it matches one of FirstTableKeys. Any
                // exception while reading it leaves found false, so the fallback is stored.
                found = languages.Exists((language) => language == languageCode);
            }
            catch { }
            GlobalObjects.topSettings.LanguageSelection = found ? languageCode : Environment.NewLine;
        }
        // This runs inside the static constructor, which the first use of any member triggers.
        // Listeners added through AddLanguageListener therefore never receive this initial call.
        SetLanguage(GlobalObjects.topSettings.LanguageSelection);
        GalmeTo.GlobalObjects.utils?.LogInstanceMessage($"{ResourceStrings.Text2} {currentLanguage}");
    }
    #endregion

    #region Internal
    internal static void AddLanguageListener(Action<string> listener)
    {
        languageChanged += listener;
    }
    internal static void RemoveLanguageListener(Action<string> listener)
    {
        languageChanged -= listener;
    }
    internal static void SetLanguage(string language)
    {
        currentLanguage = language;
        GlobalObjects.topSettings.LanguageSelection = currentLanguage;
        languageChanged?.Invoke(language);
    }
    internal static string GetLanguage()
    {
        return currentLanguage;
    }
    internal static string TranslateIconName(ClassIconObject icon)
    {
        if (icon.TagLanguage != string.Empty)
        {
            return TranslateKey(icon.TagLanguage);
        }
        return icon.Name;
    }
    internal static string TranslateKey(string key)
    {
        return Translate(key, currentLanguage);
    }
    static string Translate(string key, string language)
    {
        string s = Translations.Translate(key, language);
        return s;
    }
    #endregion
}
