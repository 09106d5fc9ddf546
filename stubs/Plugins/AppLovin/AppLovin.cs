// Stand-in for the AppLovin ads plug-in: AppLovin. No ad is ever loaded: a preload fails and tells
// the listener object (onAppLovinEventReceived "LOADINTERFAILED"), nothing is preloaded, and a show
// request shows nothing.
using UnityEngine;

public static class AppLovin
{
	static string s_ListenerName;
	static bool s_Initialized;

	public static void InitializeSdk()
	{
		s_Initialized = true;
	}

	public static void SetUnityAdListener(string gameObjectName)
	{
		s_ListenerName = gameObjectName;
	}

	public static void PreloadInterstitial()
	{
		GameObject listener = s_ListenerName == null ? null : GameObject.Find(s_ListenerName);
		if (s_Initialized && listener != null)
		{
			listener.SendMessage("onAppLovinEventReceived", "LOADINTERFAILED", SendMessageOptions.DontRequireReceiver);
		}
	}

	public static bool HasPreloadedInterstitial()
	{
		return false;
	}

	public static void ShowInterstitial()
	{
		Debug.Log("AppLovin: no interstitial loaded");
	}

	public static bool IsInterstitialShowing()
	{
		return false;
	}
}
