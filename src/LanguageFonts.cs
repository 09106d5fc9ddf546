using UnityEngine;

public class FontData
{
    public Material material;
    public TextAsset textDefinition;
}

/// <summary>
/// Classes for loading localized fonts.
/// </summary>
public static class LanguageFonts
{
    public const string fontDirectory = "Fonts/";

    /// <summary>
    /// Loads the data for a localized font from the resources into FontData objects.
    /// This includes the material and font definition.
    /// </summary>
    /// <param name="fontName">Name of the font to load (without a language code appended to the end).</param>
    /// <param name="langCode">Code of the language, i.e. "EN"</param>
    public static FontData LoadFontDataFromResources(string fontName, LanguageCode langCode)
    {        
        TextAsset textDefinition = null;
        
        // Builds "Fonts/<fontName> <langCode>"; for fontName "Title" and EN this is "Fonts/Title
        // EN".
        var materialName = fontDirectory + fontName + " " + langCode.ToString();
        Material material = Resources.Load(materialName, typeof(Material)) as Material;

        // Returns null when either resource is missing, so a caller never gets a FontData with a
        // null field.
        if (material == null)
        {
            return null;
        }

        // The definition is found by the material's main texture name, not by fontName, so the
        // text asset must share that texture's name.
        var textDefinitionName = LanguageFonts.fontDirectory + material.mainTexture.name;
        textDefinition = Resources.Load(textDefinitionName, typeof(TextAsset)) as TextAsset;
        
        if (textDefinition == null)
        {
            return null;
        }

        FontData fontData = new FontData()
        {
            material = material,
            textDefinition = textDefinition
        };

        return fontData;
    }    
}
