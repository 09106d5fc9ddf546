using System;
using UnityEngine;

/// <summary>
/// A serializible class that defines various properties that can be overridden 
/// as needed to handle per-locale cases.
/// </summary>
[Serializable]
public class SpriteTextParameters
{
    /// <summary>
    /// Used to describe how the localizer wants SpriteText alignment to work.
    /// "None" means not dictating how to align.
    /// </summary>
    public enum AlignmentType
    {
        /// <summary>
        /// Every value other than None is SpriteText.Alignment_Type plus one: type value 0 maps to
        /// Left here. The conversions in the constructor, SetSpriteText and ModifySpriteText depend
        /// on both enums keeping the same order.
        /// </summary>
        None = 0,
        Left = 1,
        Center = 2,
        Right = 3,
    }

    /// <summary>
    /// Scales the localLocation, how we describe it.
    /// </summary>
    public enum OffsetScale
    {
        /// <summary>
        /// With CharacterSize, localPosition is multiplied by this object's characterSize modifier.
        /// For example, offset (0, 2, 0) with characterSize 1.5 becomes (0, 3, 0).
        /// </summary>
        Unit = 0,
        CharacterSize = 1,
    }

    /// <summary>
    /// Defines how each SpriteText attribute/property is modified when compared with
    /// the base value.
    /// </summary>
    public enum ComposeType
    {
        /// <summary>
        /// The base value is multiplied by the modifier.
        /// </summary>
        Muliplicative,

        /// <summary>
        /// The modifier is added to the base value.
        /// </summary>
        Additive,
    }

    public OffsetScale positionOffsetScale;

    /// <summary>
    /// maxWidth is the only field with a selectable compose rule. The others are fixed in
    /// ModifySpriteText.
    /// </summary>
    public ComposeType maxWidthComposeType;

    public AlignmentType alignment;

    /// <summary>
    /// Scales the maximum width of a sprite text.
    /// </summary>
    public float maxWidth = 1;

    /// <summary>
    /// Scales the character size of a sprite text.
    /// </summary>
    public float characterSize = 1;

    /// <summary>
    /// Offsets the position of the Sprite Text in local space.
    /// </summary>
    public Vector3 localPosition = Vector3.zero;

    /// <summary>
    /// Scales the line spacing of mutliline sprite text.
    /// </summary>
    public float lineSpacing = 1;

    /// <summary>
    /// Sets the spacing between each character.
    /// </summary>
    public float characterSpacing = 1;

    public SpriteTextParameters()
    {
    }

    /// <summary>
    /// Captures a text's current values. Alignment is never None here, so SetSpriteText restores
    /// the alignment too.
    /// </summary>
    public SpriteTextParameters(SpriteText spriteText)
    {
        maxWidth = spriteText.maxWidth;
        characterSize = spriteText.characterSize;
        lineSpacing = spriteText.lineSpacing;
        characterSpacing = spriteText.characterSpacing;
        localPosition = spriteText.transform.localPosition;
        alignment = (AlignmentType)(1 + (int)spriteText.alignment);
    }

    /// <summary>
    /// Sets (overrides) the essential sprite text properties.
    /// </summary>
    /// <param name="spriteText">Sprite text to be overridden.</param>
    public void SetSpriteText(SpriteText spriteText)
    {
        // Assigns absolute values, unlike ModifySpriteText, which combines with the text's current
        // ones.
        spriteText.maxWidth = maxWidth;
        spriteText.characterSize = characterSize;
        spriteText.lineSpacing = lineSpacing;
        spriteText.characterSpacing = characterSpacing;
        spriteText.transform.localPosition = localPosition;
        if (alignment != AlignmentType.None)
        {
            spriteText.alignment = (SpriteText.Alignment_Type)(alignment - 1);
        }
    }

    /// <summary>
    /// Modifies the SpriteText's parameters based on the defined properties.
    /// </summary>
    /// <param name="spriteText">Sprite text to modify.</param>
    public void ModifySpriteText(SpriteText spriteText)
    {
        // Exactly one of these branches runs. For example, width 200 with 0.9 multiplicative gives
        // 180, and with -20 additive also gives 180.
        if (maxWidthComposeType == ComposeType.Muliplicative)
        {
            spriteText.maxWidth *= maxWidth;
        }
        if (maxWidthComposeType == ComposeType.Additive)
        {
            spriteText.maxWidth += maxWidth;
        }

        // These compound with the current values, so applying the same modifier twice scales the
        // text twice.
        spriteText.characterSize *= characterSize;
        spriteText.lineSpacing *= lineSpacing;
        // Assigned rather than multiplied, so the default of 1 replaces the text's own spacing.
        spriteText.characterSpacing = characterSpacing;

        var positionOffset = localPosition;
        if (this.positionOffsetScale == OffsetScale.CharacterSize)
        {
            positionOffset *= this.characterSize;
        }
        // Added to the current position, so each call moves the text again.
        spriteText.transform.localPosition = spriteText.transform.localPosition + positionOffset;

        if (alignment != AlignmentType.None)
        {
            spriteText.alignment = (SpriteText.Alignment_Type)(alignment - 1);
        }
    }
}
