using UnityEngine;
using Xunit;

public class AdsTests : EngineTest
{
	[Fact]
	public void AnAdWithNoneLoadedReturnsAtOnceAndAClosedAdTellsTheGame()
	{
		new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
		var ads = new GameObject("AdsObject").AddComponent<Ads>();
		Frames(1);

		ads.ShowAd();
		Assert.False(ads.isAdShowing);

		// The ads plug-in finds its listener by the name Start gave it.
		bool hidden = false;
		ads.onHideAd = () => hidden = true;
		GameObject.Find("Ads").SendMessage("onAppLovinEventReceived", "HIDDENINTER");
		Assert.True(hidden);
	}
}
