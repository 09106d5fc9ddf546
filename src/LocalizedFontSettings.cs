using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Poses questions to the asset database about the localized fonts.
/// </summary>
public class LocalizedFontSettings : ScriptableObjectSingleton<LocalizedFontSettings>
{
    /// <summary>
    /// Locale-specific parameters that control how sprite text is rendered. 
    /// </summary>
    [Serializable]
    public class TargetedSpriteTextParameters
    {
        public LanguageCode langCode;
        public SpriteTextParameters modifier;
    }

    public bool useEditorSystemLanguageInEditor = false;
    public SystemLanguage editorSystemLanguage;

    public LanguageCode defaultLanguage = LanguageCode.EN;

    /// <summary>
    /// Cache of localized fonts so that we only pull in the resource when needed
    /// </summary>
    private Dictionary<LanguageCode, Dictionary<string, FontData>> localizedFontDataDictionary = new Dictionary<LanguageCode, Dictionary<string, FontData>>();

    /// <summary>
    /// A set of overrides for SpriteText properties to be applied when sprite text renders
    /// itself as a global function.
    /// </summary>
    public List<TargetedSpriteTextParameters> globalModifiers = new List<TargetedSpriteTextParameters>();

    /// <summary>
    /// Gets the system language.
    /// </summary>
    public SystemLanguage GetSystemLanguage
    {
        get
        {
            return Application.systemLanguage;
        }
    }

    /// <summary>
    /// Get the global SpriteTextParameter modifier that's applied in all cases to SpriteText.
    /// </summary>
    /// <param name="targetLanguage">The current language</param>
    /// <returns>The modifier to apply, if any. May be null.</returns>
    public SpriteTextParameters GetGlobalModifier(LanguageCode targetLanguage)
    {
        // The first entry for a language wins; later entries with the same langCode are never
        // returned.
        foreach (var textParam in globalModifiers)
        {
            if (textParam.langCode == targetLanguage)
            {
                return textParam.modifier;
            }
        }
        return null;
    }

    /// <summary>
    /// Drops the last three characters, meaning the space and the two-letter code: "Title EN"
    /// becomes "Title".
    /// </summary>
    private static string ToFontName(Material originalMaterial)
    {
        return originalMaterial.name.Substring(0, originalMaterial.name.Length - 3);
    }

    private static bool IsLocalizedFontMaterial(Material originalMaterial)
    {
        // Accepts names of at least three characters whose third-to-last character is a space, as
        // in "Title EN".
        var langStart = originalMaterial.name.Length - 2;
        if (langStart < 1 || originalMaterial.name[langStart - 1] != ' ')
        {
            return false;
        }
        var suffix = originalMaterial.name.Substring(originalMaterial.name.Length - 2);
        // The suffix must equal one of Language.GetLanguages() exactly, case included.
        return Array.FindIndex(Language.GetLanguages(), langCode => langCode == suffix) != -1;
    }

    private static LanguageCode ToFontLanguage(Material originalMaterial)
    {
        return Language.GetLanguageEnum(originalMaterial.name.Substring(originalMaterial.name.Length - 2));
    }

    /// <summary>
    /// Finds the localized version of a font's data for the given langauge
    /// </summary>
    /// <param name="originalMaterial">Font's material that is being localized.</param>
    /// <param name="targetLanguage">Language to use.</param>
    /// <returns>FontData including the new texture, and the definition.</returns>
    public FontData FindLocalizedFontData(Material originalMaterial, LanguageCode targetLanguage)
    {
        // The && ensures ToFontLanguage only parses names already shown to carry a known suffix.
        // Callers get null both here and when loading fails below, so null means "keep the current
        // material".
        if (LocalizedFontSettings.IsLocalizedFontMaterial(originalMaterial) && LocalizedFontSettings.ToFontLanguage(originalMaterial) == targetLanguage)
        {
            // Already the source material is the version of the loc'ed font data being requested
            return null;
        }

        var fontName = LocalizedFontSettings.ToFontName(originalMaterial);
        if (this.localizedFontDataDictionary.ContainsKey(targetLanguage) && this.localizedFontDataDictionary[targetLanguage].ContainsKey(fontName))
        {
            // requested font data is already in the cache
            return this.localizedFontDataDictionary[targetLanguage][fontName];
        }
        else
        {
            // Attempt to load the localized version of the font...
            var fontData = LanguageFonts.LoadFontDataFromResources(fontName, targetLanguage);

            // Null results are cached as well, so a missing font is looked up in Resources only
            // once per language and font name.
            if (!this.localizedFontDataDictionary.ContainsKey(targetLanguage))
            {
                this.localizedFontDataDictionary[targetLanguage] = new Dictionary<string, FontData>();
            }

            // add it to the language-specific cache
            this.localizedFontDataDictionary[targetLanguage][fontName] = fontData;

            return fontData;
        }
    }
}
