using Framework;
using UnityEngine;
using Xunit;

public class SettingsTests : EngineTest
{
	enum Detail { Low, Medium, High }

	[Fact]
	public void SettingsSurviveARestart()
	{
		new GameSettingInt("sensitivity", 30).Set(45);
		new GameSettingString("name", "Player").Set("Ada");
		new GameSettingEnum<Detail>("detail", Detail.Medium).Set(Detail.High);

		// Reset stands in for a restart. New settings with the same keys read the stored values,
		// not their defaults.
		EngineHost.Reset();

		Assert.Equal(45, (int)new GameSettingInt("sensitivity", 30));
		Assert.Equal("Ada", (string)new GameSettingString("name", "Player"));
		Assert.Equal(Detail.High, (Detail)new GameSettingEnum<Detail>("detail", Detail.Medium));
		// A key that was never set reads as its default.
		Assert.True(new GameSettingBool("fresh", true));
	}
}
