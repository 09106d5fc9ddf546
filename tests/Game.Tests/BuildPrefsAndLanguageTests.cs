/*
 * Checks that BuildPrefs returns the build's values for known keys and the caller's default for
 * absent ones. It also checks that Language returns the text for a key, or the key itself when it
 * has none, and that MultiplayerPrefabList loads from resources.
 */
using UnityEngine;
using Xunit;

public class BuildPrefsAndLanguageTests : EngineTest
{
	[Fact]
	public void BuildSettingsComeFromTheBuildAndUnsetKeysTakeTheCallersDefault()
	{
		Assert.Equal("127.0.0.1", BuildPrefs.GetString("masterServerAddress", string.Empty));
		Assert.Equal(23466, BuildPrefs.GetInt("masterServerPort", 0));
		Assert.False(BuildPrefs.GetBool("isUsingAds", true));
		Assert.True(BuildPrefs.GetBool("useUnityNetworkForAutomatch", false));

		Assert.False(BuildPrefs.HasKey("flurryKey"));
		Assert.Equal("fallback", BuildPrefs.GetString("flurryKey", "fallback"));
		Assert.Equal(7, BuildPrefs.GetInt("noSuchKey", 7));
	}

	[Fact]
	public void LanguageGivesTheTextForAKeyAndTheKeyWhenItHasNone()
	{
		// Filling UI_SLOT's placeholders with slot 2, the hard-difficulty text, episode 1 and
		// level 3 gives two lines once [br] becomes a newline.
		Assert.Equal("Slot 2 Hard\n1-3", Language.Get("UI_SLOT").Replace("[br]", "\n").Replace("<NUM>", "2")
			.Replace("<DIFFICULTY>", Language.Get("UI_DIFFICULTY_HARD_DESC")).Replace("<EPISODE>", "1").Replace("<LEVEL>", "3"));
		Assert.Equal("NO_SUCH_KEY", Language.Get("NO_SUCH_KEY"));
		Assert.Equal(LanguageCode.EN, Language.GetLanguageEnum(Language.GetLanguages()[0]));
	}

	[Fact]
	public void ASettingsAssetLoadsFromResources()
	{
		// The asset lists no prefabs, as none exist here; a missing asset would leave the list null.
		Assert.Empty(MultiplayerPrefabList.instance.prefabs);
		// A prefab that is not in the list gives index -1.
		Assert.Equal(-1, MultiplayerPrefabList.instance.GetPrefabIndex(EngineHost.NewPrefab("Rocket")));
	}
}
