/*
 * Shows AppLovin interstitial ads, but only when the build flags and the first player's saved
 * shouldShowAds setting allow it. Start sets up the SDK and preloads one ad. ShowAd only shows an
 * ad that is already preloaded. When an ad is hidden, the next one is preloaded and onHideAd is
 * raised.
 */
using System;
using UnityEngine;

public class Ads : SingletonBehaviour<Ads>
{
	public Action onHideAd;

	public bool isAdShowing
	{
		get { return AppLovin.IsInterstitialShowing(); }
	}

	void Start()
	{
		name = "Ads";
		if (BuildPrefs.GetBool("isUsingAppLovinAds", false))
		{
			AppLovin.InitializeSdk();
			AppLovin.PreloadInterstitial();
			// Passes the GameObject name set just above, so the rename must come first.
			AppLovin.SetUnityAdListener(name);
		}
	}

	public void ShowAd()
	{
		Debug.Log("try to show ad");
		if (BuildPrefs.GetBool("isUsingAds", false) && SaveGameManager.hasInstance && SaveGameManager.instance.globalSaveData != null && SaveGameManager.instance.globalSaveData[0].shouldShowAds)
		{
			Debug.Log("show ad");
			if (AppLovin.HasPreloadedInterstitial())
			{
				AppLovin.ShowInterstitial();
			}
		}
	}

	void onAppLovinEventReceived(string eventName)
	{
		Debug.Log("Recieved AppLovin Event: " + eventName);
		if (eventName == "HIDDENINTER")
		{
			AppLovin.PreloadInterstitial();
			if (onHideAd != null)
			{
				onHideAd();
			}
		}
	}
}
