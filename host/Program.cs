using System;
using UnityEngine;

/// <summary>
/// Does what the engine does at launch and no more: builds the first scene's objects, runs frames
/// until Starter has loaded the main menu, and says which scene loaded.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		new GameObject("Starter").AddComponent<Starter>();
		new GameObject("FrameworkObject").AddComponent<FrameworkObject>();

		if (!EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu"))
		{
			Console.WriteLine("MainMenu did not load");
			return 1;
		}

		Console.WriteLine("Loaded scene: " + Application.loadedLevelName);
		return 0;
	}
}
