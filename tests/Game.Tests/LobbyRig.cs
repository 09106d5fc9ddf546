using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the title scene holds for multiplayer (the session and the voting system with their views,
/// save, sound, the Multiplayer object and the Unity backend) and the MenuManager prefab with the
/// multiplayer, voting, LAN join and dialog menus wired as the prefab wires them.
/// </summary>
public class LobbyRig
{
	public const int SessionViewID = 10, VotingViewID = 11;
	public readonly GameObject prefab = EngineHost.NewPrefab("MenuManager");
	public readonly UnityMultiplayerBackend backend;
	public MenuManager manager;

	public LobbyRig()
	{
		// A free port for this run's LAN searches, so runs side by side do not meet.
		using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			UnityLANMatchmaker.broadcastPort = ((IPEndPoint)probe.LocalEndPoint).Port;
		}
		backend = Net.Backend();
		backend.matchmakerServerGameType = "NEON_SHADOW_1.1";
		Viewed<GameSession>("Session", SessionViewID, typeof(SaveGameManager));
		Viewed<MultiplayerVotingSystem>("Voting", VotingViewID);
		var sound = new GameObject("Sound");
		Net.Set(sound.AddComponent<SoundController>(), "_libraryCollection", new SoundLibrary[0]);
		sound.AddComponent<TastySoundManager>();
		sound.AddComponent<MultiAudioManager>();
		sound.AddComponent<MusicManager>();

		var camera = prefab.AddComponent<Camera>();
		var starter = prefab.AddComponent<GameStarter>();
		var mm = prefab.AddComponent<MenuManager>();
		Net.Set(mm, "_menuCamera", camera);
		Net.Set(mm, "_gameStarter", starter);
		var capture = Child(prefab, "Capture").AddComponent<CaptureBlurredShot>();
		Net.Set(mm, "_captureEffect", capture);
		var shot = Child(capture.gameObject, "Shot");
		shot.AddComponent<MeshRenderer>();
		Net.Set(mm, "_captureEffectSprite", shot.AddComponent<Sprite>());
		var logo = Child(prefab, "Logo");
		var heading = mm.logoElement = logo.AddComponent<MenuHeading>();
		Net.Set(heading, "_logoElement", Element<MenuElementBase>(logo.transform, "LogoImage"));
		var headingElement = Element<MenuElement>(logo.transform, "Heading");
		Element<SpriteText>(headingElement, "Text");
		Net.Set(heading, "_headingElement", headingElement);
		mm.loadingMenu = NewMenu("Loading");
		mm.loadingMenu.doNotRecordInLinkHistories = true;
		mm.pauseMenu = NewMenu("Pause");
		mm.buyNowMenu = NewMenu("Buy");

		var dialogMenu = NewMenu("Dialog");
		dialogMenu.doNotRecordInLinkHistories = true;
		var dialog = mm.dialogController = dialogMenu.gameObject.AddComponent<DialogController>();
		Net.Set(dialog, "_dialogMenu", dialogMenu);
		Net.Set(dialog, "_okButton", Button(dialogMenu, "OK", dialog, "OkPressed"));
		Net.Set(dialog, "_backButton", Button(dialogMenu, "Back", dialog, "BackPressed"));
		foreach (string text in new[] { "_okText", "_backText", "_dialogText" })
		{
			var sprite = Element<SpriteText>(dialogMenu, text);
			sprite.localized = true;
			Net.Set(dialog, text, sprite);
		}

		var votingMenu = mm.votingMenu = NewMenu("VotingMenu");
		var voting = mm.votingMenuController = votingMenu.gameObject.AddComponent<VotingMenuController>();
		Net.Set(voting, "_menuManager", mm);
		Net.Set(voting, "playerAvatars", Many(4, i => Renderer(votingMenu, "Avatar" + i)));
		Net.Set(voting, "_playerNames", Many(4, i => Element<SpriteText>(votingMenu, "Name" + i)));
		Net.Set(voting, "_status", Element<SpriteText>(votingMenu, "Status"));
		Net.Set(voting, "_mapImages", Many(3, i => Renderer(votingMenu, "MapImage" + i)));
		Net.Set(voting, "_mapNames", Many(3, i => { var t = Element<SpriteText>(votingMenu, "MapName" + i); t.gameObject.AddComponent<MeshRenderer>(); return t; }));
		Net.Set(voting, "_tickTransformsOnMap", Many(3, i => Child(votingMenu.gameObject, "Ticks" + i).transform));
		Net.Set(voting, "_playerTickPrefab", EngineHost.NewPrefab("MyTick"));
		Net.Set(voting, "_tickPrefab", EngineHost.NewPrefab("Tick"));
		Net.Set(voting, "_leftLockIcon", Renderer(votingMenu, "LeftLock"));
		Net.Set(voting, "_rightLockIcon", Renderer(votingMenu, "RightLock"));
		for (int i = 0; i < 3; i++)
		{
			Button(votingMenu, "Map" + i, voting, "Map" + i + "Selected");
		}

		var mp = mm.multiplayerMenuController = Child(prefab, "Multiplay").AddComponent<MultiplayMenuController>();
		Menu multiplayer = NewMenu("Multiplayer");
		foreach (string row in new[] { "_gameModeElement", "difficultyElement", "_numberOfPlayers", "_fragLimit", "_mapSelect" })
		{
			Net.Set(mp, row, Value(multiplayer, row, 0, 20));
		}
		Net.Set(mp, "_coopMenu", Element<MenuListLayout>(multiplayer, "Coop"));
		Net.Set(mp, "_deathmatchMenu", Element<MenuListLayout>(multiplayer, "Deathmatch"));
		Net.Set(mp, "_numberOfPlayersContainer", Element<MenuElementBase>(multiplayer, "PlayersRow"));
		Net.Set(mp, "_gameStarter", starter);
		Net.Set(mp, "buyGameMenu", mm.buyNowMenu);
		Net.Set(mp, "_googlePlaySignInDialog", dialog);
		Nested(mp, "_multiplayerMenu", multiplayer, "lanButton", "onlineButton", "splitScreenButton");
		Nested(mp, "_onlineDeathmatchMenu", NewMenu("Online"), "inviteFriends", "viewInvitesElement", "automatch");
		Menu lan = Nested(mp, "_lanDeathmatchMenu", NewMenu("Lan"), "hostGameButton", "joinGameButton");
		Button(lan, "Host", mp, "HostGame");
		Nested(mp, "_splitScreenMenu", NewMenu("SplitScreen"), "newCoopButton", "loadCoopButton");
		Nested(mp, "_botmatchModeMenu", NewMenu("BotmatchMode"));
		Menu customize = Nested(mp, "_customizeMenu", NewMenu("Customize"), "primarySliderElement", "secondarySliderElement", "illuminationSliderElement");
		Net.Set(mp.GetType().GetField("_customizeMenu", Any).GetValue(mp), "characterNameTextField", Element<UITextField>(customize, "Name"));
		var proxy = customize.gameObject.AddComponent<MenuControllerProxy>();
		Net.Set(proxy, "_thisMenu", customize);
		Net.Set(proxy, "_menuController", mp);
		foreach (string field in new[] { "_splitscreenDeathmatchMenu", "_botmatchMapMenu" })
		{
			Menu menu = Nested(mp, field, NewMenu(field), "numberOfPlayersElement");
			object group = mp.GetType().GetField(field, Any).GetValue(mp);
			Net.Set(group, "numberOfPlayers", Value(menu, field + "Players", 1, 4));
			Net.Set(group, "selectedMap", Value(menu, field + "Map", 0, 2));
			Button(menu, field + "Start", mp, field == "_botmatchMapMenu" ? "StartBotmatch" : "StartSplitScreenMultiplayer");
		}

		Menu joinLan = NewMenu("JoinLan");
		var join = joinLan.gameObject.AddComponent<JoinLanMenuController>();
		Net.Set(join, "_menuManager", mm);
		Net.Set(join, "_gameScrollList", Element<UIScrollList>(joinLan, "Games"));
		var game = Element<UIListItemContainer>(joinLan, "Game");
		Element<SpriteText>(game, "Ip");
		Element<SpriteText>(game, "Players");
		Net.Set(join, "_buttonPrefab", game.gameObject);
		GameObject byIp = EngineHost.NewPrefab("JoinByIp");
		byIp.AddComponent<UIListItemContainer>();
		var joinButton = Element<UIButton>(byIp.transform, "Join");
		joinButton.methodToInvoke = "JoinByIP";
		Element<UITextField>(byIp.transform, "Address");
		Net.Set(join, "_joinByIpPrefab", byIp);
		Net.Set(join, "_loadingIcon", Element<MenuListLayout>(joinLan, "Loading"));
		Net.Set(join, "_refreshElement", Button(joinLan, "Refresh", join, "RefreshList"));
	}

	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>A scene object with its MultiplayerView, the view's id and observed script set as the scene sets them.</summary>
	static T Viewed<T>(string name, int viewID, params Type[] others) where T : MonoBehaviour
	{
		var go = new GameObject(name);
		go.SetActive(false);
		var view = go.AddComponent<MultiplayerView>();
		T script = go.AddComponent<T>();
		foreach (Type other in others)
		{
			go.AddComponent(other);
		}
		Net.Set(view, "_viewID", viewID);
		view.observed = script;
		go.SetActive(true);
		return script;
	}

	/// <summary>One of the controller's serialized menu groups: its menu and a MenuElement for each named row.</summary>
	Menu Nested(MonoBehaviour owner, string field, Menu menu, params string[] rows)
	{
		FieldInfo f = owner.GetType().GetField(field, Any);
		object group = Activator.CreateInstance(f.FieldType, true);
		Net.Set(group, "menu", menu);
		foreach (string row in rows)
		{
			Net.Set(group, row, Element<MenuElement>(menu, row));
		}
		f.SetValue(owner, group);
		return menu;
	}

	static T[] Many<T>(int count, Func<int, T> make)
	{
		var items = new T[count];
		for (int i = 0; i < count; i++) items[i] = make(i);
		return items;
	}

	static MeshRenderer Renderer(Component parent, string name)
	{
		var renderer = Element<MeshRenderer>(parent, name);
		renderer.sharedMaterial = new Material((Shader)null);
		return renderer;
	}

	static MenuElement Value(Menu menu, string name, int min, int max)
	{
		var element = Element<MenuElement>(menu, name);
		Net.Set(element, "_type", MenuElement.Type.Ranged);
		Net.Set(element, "_minValue", min);
		Net.Set(element, "_maxValue", max);
		return element;
	}

	public MenuManager Start()
	{
		var factory = new GameObject("MenuManagerFactory");
		factory.SetActive(false);
		Net.Set(factory.AddComponent<MenuManagerFactory>(), "_menuManagerPrefab", prefab.GetComponent<MenuManager>());
		factory.SetActive(true);
		EngineHost.Frame();
		EngineHost.Frame();
		return manager = MenuManagerFactory.instance.GetMenuManager(0);
	}

	public Menu NewMenu(string name)
	{
		return Child(prefab, name).AddComponent<Menu>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	public static T Element<T>(Component parent, string name) where T : Component
	{
		return Child(parent.gameObject, name).AddComponent<T>();
	}

	public static MenuElement Button(Component parent, string name, MonoBehaviour controller, string method)
	{
		var go = Child(parent.gameObject, name);
		var button = go.AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = controller;
		button.methodToInvoke = method;
		return go.AddComponent<MenuElement>();
	}

	/// <summary>The live copy of a prefab object, by name.</summary>
	public T Live<T>(string name) where T : Component
	{
		foreach (T found in manager.GetComponentsInChildren<T>(true))
		{
			if (found.name == name) return found;
		}
		return null;
	}

	public bool Await(string menu)
	{
		bool shown = EngineHost.RunUntil(() => manager.currentMenu != null && manager.currentMenu.name == menu && !manager.currentMenu.isTransitioning, 120);
		EngineHost.Frame();
		return shown;
	}

	public bool Show(string menu)
	{
		manager.Show(Live<Menu>(menu));
		return Await(menu);
	}

	public void Tap(string button)
	{
		Live<UIButton>(button).Tap();
	}

	/// <summary>The text the dialog shows.</summary>
	public string dialogText { get { return Live<SpriteText>("_dialogText").Text; } }
}
