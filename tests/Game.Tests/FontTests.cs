/*
 * Checks LocalizedFontSettings for English: its default language, the absence of a global modifier
 * and the absence of replacement font data. It then checks that SpriteTextParameters applies a
 * modifier to a SpriteText, and that parameters captured beforehand put the text back.
 */
using UnityEngine;
using Xunit;

public class FontTests : EngineTest
{
	[Fact]
	public void AnEnglishTextKeepsItsFontAndHasNoGlobalModifier()
	{
		LocalizedFontSettings settings = LocalizedFontSettings.instance;
		Assert.Equal(LanguageCode.EN, settings.defaultLanguage);
		Assert.Null(settings.GetGlobalModifier(LanguageCode.EN));

		// Already in English, and a font whose English art is not shipped: both keep their material.
		Assert.Null(settings.FindLocalizedFontData(PrefabFields.Blank("Title EN"), LanguageCode.EN));
		Assert.Null(settings.FindLocalizedFontData(PrefabFields.Blank("Title XX"), LanguageCode.EN));
		Assert.Null(LanguageFonts.LoadFontDataFromResources("Title", LanguageCode.EN));
	}

	[Fact]
	public void AModifierCombinesWithTheTextAndTheCapturedValuesPutItBack()
	{
		var text = new GameObject("Heading").AddComponent<SpriteText>();
		text.maxWidth = 200f;
		text.alignment = SpriteText.Alignment_Type.Center;
		// Captures the text's state before the modifier, for restoring at the end.
		var original = new SpriteTextParameters(text);

		new SpriteTextParameters
		{
			maxWidthComposeType = SpriteTextParameters.ComposeType.Additive,
			maxWidth = -20f,
			characterSize = 1.5f,
			localPosition = new Vector3(0f, 2f, 0f),
			positionOffsetScale = SpriteTextParameters.OffsetScale.CharacterSize,
			alignment = SpriteTextParameters.AlignmentType.Right,
		}.ModifySpriteText(text);
		// An additive width adds -20 to 200, giving 180.
		Assert.Equal(180f, text.maxWidth);
		Assert.Equal(1.5f, text.characterSize);
		// The offset scale is the character size, so the 2-unit offset becomes 2 × 1.5 = 3 on y.
		Assert.Equal(new Vector3(0f, 3f, 0f), text.transform.localPosition);
		Assert.Equal(SpriteText.Alignment_Type.Right, text.alignment);

		// Restoring resets the width, size, position and alignment to the values captured before
		// the change.
		original.SetSpriteText(text);
		Assert.Equal(200f, text.maxWidth);
		Assert.Equal(1f, text.characterSize);
		Assert.Equal(Vector3.zero, text.transform.localPosition);
		Assert.Equal(SpriteText.Alignment_Type.Center, text.alignment);
	}
}
