using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static PrefabFields;
using static PlayWorld;

public class SoundTests : EngineTest
{
	/// <summary>
	/// 44100 samples a second in one channel, so the default clip is exactly one second long and
	/// five seconds is 220500 samples.
	/// </summary>
	internal static AudioClip Clip(string name, float seconds = 1f)
	{
		return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false, false);
	}

	/// <summary>The sound prefab a scene holds: the sound manager and the sound controller with one
	/// library of the given banks, kept across loads by EnforceUnique.</summary>
	static void SoundRig(params AudioClip[] clips)
	{
		var prefab = EngineHost.NewPrefab("Sound");
		prefab.AddComponent<TastySoundManager>();
		Set(prefab.AddComponent<SoundController>(), "_libraryCollection", new[] { Library(clips) });
		prefab.AddComponent<MusicManager>();
		var root = EngineHost.NewPrefab("Audio");
		Set(root.AddComponent<EnforceUnique>(), "_dontDestroyOnLoad", true);
		Set(root.GetComponent<EnforceUnique>(), "_prefabsToLoad", new[] { prefab });
		// Only the root is instantiated. The sound prefab comes in through EnforceUnique's
		// _prefabsToLoad, which is what fills the sound singletons.
		Object.Instantiate(root);
	}

	/// <summary>A library of one bank a clip, named after it: a blank clip stands for the missing art.</summary>
	internal static SoundLibrary Library(params AudioClip[] clips)
	{
		var library = EngineHost.NewPrefab("Library").AddComponent<SoundLibrary>();
		var banks = new List<SoundBank>();
		foreach (AudioClip clip in clips)
		{
			banks.Add(new SoundBank { name = clip.name, _sounds = new[] { clip } });
		}
		Set(library, "_soundBanks", banks);
		return library;
	}

	static AudioSource Source(int id)
	{
		return SoundController.GetAudioChannel(id).m_source;
	}

	static AudioSource Playing(string clipName)
	{
		foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
		{
			if (source.isPlaying && source.clip.name == clipName) return source;
		}
		return null;
	}

	[Fact]
	public void FireEventPlaysLoopsAndStopsSoundsByName()
	{
		var alarm = Clip("Alarm_Loop");
		SoundRig(alarm);
		TastySoundManager.instance.SoundLevel = 0.5f;

		// The "_Start" suffix starts the bank named without it as a loop. The return value is the
		// channel id that the stop event and GetAudioChannel take.
		int loop = SoundController.FireEvent("Alarm_Loop_Start");
		AudioSource source = Source(loop);
		Assert.Same(alarm, source.clip);
		Assert.True(source.loop && source.isPlaying);
		// The channel volume here is the SoundLevel itself.
		Assert.Equal(0.5f, source.volume);

		// 120 frames is two seconds, twice the clip's length, so still playing means it looped.
		Frames(120);
		Assert.True(source.isPlaying);
		// Stopping returns -1 and frees the channel.
		Assert.Equal(-1, SoundController.FireEvent("Alarm_Loop_Stop", loop));
		Assert.False(source.isPlaying);
		Assert.Null(SoundController.GetAudioChannel(loop));

		// A sound that no bank holds plays nothing; merged in later, it plays once and is let go
		// when it ends.
		Assert.Equal(-1, SoundController.FireEvent("Found_Secret"));
		SoundController.instance.AddLibraries(Library(Clip("Found_Secret")));
		int secret = SoundController.FireEvent("Found_Secret");
		// Ids only grow, so the freed loop id is not handed out again.
		Assert.True(secret > loop);
		source = Source(secret);
		Assert.Equal("Found_Secret", source.clip.name);
		Assert.False(source.loop);
		// 70 frames is just over the clip's one second.
		Frames(70);
		Assert.Null(SoundController.GetAudioChannel(secret));
		Assert.False(source.isPlaying);

		// An event no bank answers gives back the id it was passed, unchanged.
		Assert.Equal(7, SoundController.FireEvent("No_Such_Event", 7));
	}

	[Fact]
	public void MusicManagerStartsFadesAndStopsMusicAcrossMenuAndLevel()
	{
		SoundRig(Clip("Music_MainMenu"), Clip("Music_Level"), Clip("Music_Level_End"));
		TastySoundManager.instance.MusicLevel = 0.5f;

		MusicManager.instance.StartMenuMusic();
		AudioSource menu = Playing("Music_MainMenu");
		Assert.True(menu.loop);
		// Menu music fades in from silence.
		Assert.Equal(0f, menu.volume);
		// 61 frames is just past one second.
		Frames(61);
		Assert.Equal(0.5f, menu.volume, 3);

		Application.LoadLevel("Level1");
		// One frame lets the load finish before the level music starts.
		Frames(1);
		MusicManager.instance.StartLevelMusic();
		AudioSource level = Playing("Music_Level");
		Frames(61);
		// The menu music fades out while the level music fades in.
		Assert.False(menu.isPlaying);
		Assert.Equal(0.5f, level.volume, 3);

		// A pause menu stops game time; music fades on in real time.
		Time.timeScale = 0f;
		MusicManager.instance.FadeMusicIntoMenu();
		Frames(31);
		// 0.15 is 0.3 of the 0.5 MusicLevel.
		Assert.Equal(0.15f, level.volume, 3);
		MusicManager.instance.FadeMusicOutOfMenu();
		Frames(31);
		Assert.Equal(0.5f, level.volume, 3);

		MusicManager.instance.StopLevelMusic();
		MusicManager.instance.StartLevelEndMusic();
		AudioSource end = Playing("Music_Level_End");
		Assert.False(end.loop);
		// The level end music neither fades in nor loops.
		Assert.Equal(0.5f, end.volume);
		Frames(61);
		// The stopped level music has faded out within these frames.
		Assert.False(level.isPlaying);
	}

	[Fact]
	public void SplitScreenSoundsPlayBesideTheNearestListenerAndAMenuMutesThem()
	{
		SoundRig();
		var manager = TastySoundManager.instance.gameObject.AddComponent<MultiAudioManager>();
		// This object stands in for the real listener, so sounds are placed relative to (100, 0,
		// 0).
		manager.transform.position = new Vector3(100, 0, 0);
		TastySoundManager.instance.SoundLevel = 0.5f;
		new GameObject("Player1 camera").AddComponent<MultiAudioListener>();
		var second = new GameObject("Player2 camera").AddComponent<MultiAudioListener>();
		second.transform.position = new Vector3(50, 0, 0);
		second.transform.rotation = Quaternion.Euler(0, 90, 0);
		var hum = new GameObject("Generator");
		hum.transform.position = new Vector3(51, 0, 0);
		var source = hum.AddComponent<MultiAudioSource>();
		Set(source, "_clip", Clip("Hum"));
		Set(source, "_loop", true);
		Set(source, "_volume", 0.8f);
		Frames(1);

		source.Play();
		AudioSource played = Playing("Hum");
		Assert.True(played.loop);
		// 0.4 is the source's 0.8 times the SoundLevel of 0.5.
		Assert.Equal(0.4f, played.volume, 3);
		// One unit ahead of player 2, who faces +x, is one unit ahead of the real listener.
		Assert.True(played.transform.localPosition == new Vector3(0, 0, 1));
		Assert.True(played.transform.position == new Vector3(100, 0, 1));

		// A one-shot's position is taken relative to the manager: 100 - 2 gives x = 98.
		manager.PlayOneShot(Clip("Shot"), new Vector3(-2, 0, 0), 1f);
		Assert.True(Playing("Shot").transform.position == new Vector3(98, 0, 0));

		// The pause menu of a standalone menu manager opens at its Start and closes on Show(null).
		new GameObject("GameSession").AddComponent<GameSession>();
		var menus = new GameObject("MenuManager");
		menus.SetActive(false);
		var menuManager = menus.AddComponent<MenuManager>();
		Set(menuManager, "_menuCamera", menus.AddComponent<Camera>());
		Set(menuManager, "_captureEffect", Child<CaptureBlurredShot>(menus, "Capture"));
		Set(menuManager, "_captureEffectSprite", Child<MeshRenderer>(menus, "Blur").gameObject.AddComponent<Sprite>());
		menuManager.logoElement = Child<MenuHeading>(menus, "Heading");
		Set(menuManager.logoElement, "_logoElement", Child<MenuElementBase>(menuManager.logoElement.gameObject, "Logo"));
		Set(menuManager.logoElement, "_headingElement", Child<MenuElement>(menuManager.logoElement.gameObject, "Title"));
		menuManager.pauseMenu = Child<Menu>(menus, "Pause");
		menus.SetActive(true);
		Assert.True(EngineHost.RunUntil(() => menuManager.currentMenu == menuManager.pauseMenu, 60));
		Assert.Equal(0f, played.volume);
		// Playing again during the pause does not lift the mute.
		source.Play();
		Assert.Equal(0f, played.volume);

		menuManager.Show(null, MenuManager.MenuChangeOption.DoNotFadeOutBlur);
		Frames(1);
		// Closing the menu brings back the 0.8 × 0.5 volume.
		Assert.Equal(0.4f, played.volume, 3);
	}

	[Fact]
	public void SavedLevelsAreAppliedToPlayingMusicAndExternalSources()
	{
		new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
		Frames(1);
		SaveGameManager.instance.globalSaveData[0].musicVolume = 0.25f;
		SaveGameManager.instance.globalSaveData[0].soundVolume = 0.5f;
		// Saved, then reset, so the next SaveGameManager reads these levels from storage.
		SaveGameManager.instance.SaveGlobalData();
		EngineHost.Reset();

		new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
		SoundRig(Clip("Music_Level"));
		Frames(1);
		MusicManager.instance.StartMusic("Music_Level_Start");
		var machine = new GameObject("Machine");
		machine.transform.position = new Vector3(1, 2, 3);
		machine.AddComponent<AudioSource>().volume = 0.8f;
		machine.AddComponent<ExternalSoundSource>();
		var whirr = machine.AddComponent<SoundOnStart>();
		// Five seconds keeps it playing past the 61 frames below.
		whirr.clip = Clip("Whirr", 5f);
		whirr.volume = 0.6f;
		// The level's flow is held still: only the levels that GameController.Start applies count here.
		new GameObject("GameController").AddComponent<GameController>().stateMachine.enabled = false;
		Frames(61);

		Assert.Equal(0.25f, Playing("Music_Level").volume, 3);
		// ExternalSoundSource scales the AudioSource's own 0.8 by the saved 0.5 sound level.
		Assert.Equal(0.4f, machine.audio.volume, 3);
		AudioSource played = Playing("Whirr");
		// 0.6 × 0.5; the clip plays at the machine's position.
		Assert.Equal(0.3f, played.volume, 3);
		Assert.True(played.transform.position == new Vector3(1, 2, 3));

		Object.Destroy(machine.GetComponent<ExternalSoundSource>());
		Frames(1);
		// Removing the ExternalSoundSource gives the AudioSource its own volume back.
		Assert.Equal(0.8f, machine.audio.volume, 3);
	}

	[Fact]
	public void AMergedLibraryHidesSoundsOfTheSameNameUntilItIsTakenOutAgain()
	{
		var levelSecret = Clip("Found_Secret");
		SoundRig(levelSecret, Clip("Alarm_Loop"));
		var uiSecret = Clip("Found_Secret");
		var uiAlarm = Clip("Alarm_Loop");
		var ui = Library(uiSecret, uiAlarm);

		SoundController.instance.AddLibraries(ui);
		// A merged library's bank wins over a bank of the same name in the rig's library.
		Assert.Same(uiSecret, Source(SoundController.FireEvent("Found_Secret")).clip);
		Assert.Same(uiAlarm, Source(SoundController.FireEvent("Alarm_Loop_Start")).clip);

		SoundController.instance.RemoveLibrary(ui);
		// Once it is removed, the rig's own clip answers again.
		Assert.Same(levelSecret, Source(SoundController.FireEvent("Found_Secret")).clip);
	}
}
