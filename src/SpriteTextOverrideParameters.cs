using System;
using UnityEngine;

/// <summary>
/// Holds the font key and override settings that represent paramters that can be overridden
/// for different fonts and languages.
/// </summary>
[Serializable]
public class SpriteTextOverrideParameters
{
    /// <summary>
    /// Each entry ties these parameters to a single language and override type.
    /// </summary>
    public LanguageCode targetLanguage;
    public OverrideType overrideType;
    public SpriteTextParameters spriteTextParameters;
}
