/*
 * Builds the multiplayer title scene and the MenuManager prefab that lobby tests start through the
 * inherited Start. The constructor releases the broadcast port, takes a backend from Net and
 * creates the session and voting objects through Viewed. It then calls NewManager and NewDialog
 * before wiring the voting, multiplayer and LAN join controllers, because the multiplayer
 * controller's game starter and sign-in dialog fields take what those two calls return. Private
 * fields are filled by name with PrefabFields.Set, and Nested creates each serialized menu group
 * by reflection on the controller's field type.
 */
using System;
using System.Reflection;
using UnityEngine;
using static PrefabFields;

/// <summary>
/// What the title scene holds for multiplayer (the session and the voting system with their views,
/// save, sound, the Multiplayer object and the Unity backend) and the MenuManager prefab with the
/// multiplayer, voting, LAN join and dialog menus wired as the prefab wires them.
/// </summary>
public class LobbyRig : MenuManagerRig
{
	/// <summary>
	/// View ids that Viewed writes into the MultiplayerView of the session and of the voting
	/// system; they are public so tests can refer to the same ids.
	/// </summary>
	public const int SessionViewID = 10, VotingViewID = 11;
	/// <summary>
	/// Kept so tests can reach the backend that Net.Backend returned; its matchmaker game type is
	/// set on the next line but one.
	/// </summary>
	public readonly UnityMultiplayerBackend backend;

	public LobbyRig()
	{
		Net.FreeBroadcastPort();
		backend = Net.Backend();
		backend.matchmakerServerGameType = "NEON_SHADOW_1.1";
		// The session object also gets a SaveGameManager inside Viewed's inactive window, so both
		// scripts are present when the object first activates.
		Viewed<GameSession>("Session", SessionViewID, typeof(SaveGameManager));
		Viewed<MultiplayerVotingSystem>("Voting", VotingViewID);
		// The sound objects, camera, game starter, capture effect, logo and loading menu; the
		// starter is handed to the multiplayer controller below.
		var mm = NewManager(out var starter);
		mm.pauseMenu = NewMenu("Pause");
		mm.buyNowMenu = NewMenu("Buy");

		// Made here because the multiplayer controller's Google Play sign-in dialog field is set
		// to this controller further down.
		var dialog = NewDialog(mm);

		var votingMenu = mm.votingMenu = NewMenu("VotingMenu");
		var voting = mm.votingMenuController = votingMenu.gameObject.AddComponent<VotingMenuController>();
		Set(voting, "_menuManager", mm);
		// The four avatars and four names are indexed by player, 0 to 3. The map images, map names
		// and tick holders are indexed by map slot, 0 to 2.
		Set(voting, "playerAvatars", Many(4, i => Renderer(votingMenu, "Avatar" + i)));
		Set(voting, "_playerNames", Many(4, i => Element<SpriteText>(votingMenu, "Name" + i)));
		Set(voting, "_status", Element<SpriteText>(votingMenu, "Status"));
		Set(voting, "_mapImages", Many(3, i => Renderer(votingMenu, "MapImage" + i)));
		// Unlike the other SpriteText rows here, each map name also gets a MeshRenderer on its own
		// object.
		Set(voting, "_mapNames", Many(3, i => { var t = Element<SpriteText>(votingMenu, "MapName" + i); t.gameObject.AddComponent<MeshRenderer>(); return t; }));
		Set(voting, "_tickTransformsOnMap", Many(3, i => Child(votingMenu.gameObject, "Ticks" + i).transform));
		Set(voting, "_playerTickPrefab", EngineHost.NewPrefab("MyTick"));
		Set(voting, "_tickPrefab", EngineHost.NewPrefab("Tick"));
		Set(voting, "_leftLockIcon", Renderer(votingMenu, "LeftLock"));
		Set(voting, "_rightLockIcon", Renderer(votingMenu, "RightLock"));
		// Map0Selected, Map1Selected and Map2Selected on the voting controller, one for each of
		// the three map slots above.
		for (int i = 0; i < 3; i++)
		{
			Button(votingMenu, "Map" + i, voting, "Map" + i + "Selected");
		}

		// This controller sits on its own child of the prefab rather than on one of its menus.
		var mp = mm.multiplayerMenuController = Child(prefab, "Multiplay").AddComponent<MultiplayMenuController>();
		Menu multiplayer = NewMenu("Multiplayer");
		// Each of these five rows is a ranged MenuElement from 0 to 20. Only the type and the
		// bounds are set.
		foreach (string row in new[] { "_gameModeElement", "difficultyElement", "_numberOfPlayers", "_fragLimit", "_mapSelect" })
		{
			Set(mp, row, Value(multiplayer, row, 0, 20));
		}
		Set(mp, "_coopMenu", Element<MenuListLayout>(multiplayer, "Coop"));
		Set(mp, "_deathmatchMenu", Element<MenuListLayout>(multiplayer, "Deathmatch"));
		Set(mp, "_numberOfPlayersContainer", Element<MenuElementBase>(multiplayer, "PlayersRow"));
		Set(mp, "_gameStarter", starter);
		Set(mp, "buyGameMenu", mm.buyNowMenu);
		Set(mp, "_googlePlaySignInDialog", dialog);
		// Nested creates the group object, sets its menu, gives it one MenuElement for each listed
		// row field and stores it in the controller.
		Nested(mp, "_multiplayerMenu", multiplayer, "lanButton", "onlineButton", "splitScreenButton");
		Menu online = Nested(mp, "_onlineDeathmatchMenu", NewMenu("Online"), "inviteFriends", "viewInvitesElement", "automatch");
		Menu lan = Nested(mp, "_lanDeathmatchMenu", NewMenu("Lan"), "hostGameButton", "joinGameButton");
		Button(lan, "Host", mp, "HostGame");
		Nested(mp, "_splitScreenMenu", NewMenu("SplitScreen"), "newCoopButton", "loadCoopButton");
		Nested(mp, "_botmatchModeMenu", NewMenu("BotmatchMode"));
		Menu customize = Nested(mp, "_customizeMenu", NewMenu("Customize"), "primarySliderElement", "secondarySliderElement", "illuminationSliderElement");
		// Reads back the group that Nested stored so its text field can be set. Nested only makes
		// MenuElement rows, so it does not fill this field.
		Set(mp.GetType().GetField("_customizeMenu", Any).GetValue(mp), "characterNameTextField", Element<UITextField>(customize, "Name"));
		// The online and customize menus pass their menu events to the multiplayer controller
		// through a MenuControllerProxy.
		foreach (Menu proxied in new[] { online, customize })
		{
			var proxy = proxied.gameObject.AddComponent<MenuControllerProxy>();
			Set(proxy, "_thisMenu", proxied);
			Set(proxy, "_menuController", mp);
		}
		// Each of these two groups gets a player row ranged 1 to 4, a map row ranged 0 to 2 and a
		// start button. The botmatch group's button calls StartBotmatch and the other calls
		// StartSplitScreenMultiplayer. Row names are prefixed with the field name, so Live can
		// tell the two menus' copies apart by name.
		foreach (string field in new[] { "_splitscreenDeathmatchMenu", "_botmatchMapMenu" })
		{
			Menu menu = Nested(mp, field, NewMenu(field), "numberOfPlayersElement");
			object group = mp.GetType().GetField(field, Any).GetValue(mp);
			Set(group, "numberOfPlayers", Value(menu, field + "Players", 1, 4));
			Set(group, "selectedMap", Value(menu, field + "Map", 0, 2));
			Button(menu, field + "Start", mp, field == "_botmatchMapMenu" ? "StartBotmatch" : "StartSplitScreenMultiplayer");
		}

		// The item template, with its Ip and Players texts, becomes the button prefab. The
		// join-by-IP prefab carries a Join button that calls JoinByIP, and Refresh calls
		// RefreshList.
		Menu joinLan = NewMenu("JoinLan");
		var join = joinLan.gameObject.AddComponent<JoinLanMenuController>();
		Set(join, "_menuManager", mm);
		Set(join, "_gameScrollList", Element<UIScrollList>(joinLan, "Games"));
		var game = Element<UIListItemContainer>(joinLan, "Game");
		Element<SpriteText>(game, "Ip");
		Element<SpriteText>(game, "Players");
		Set(join, "_buttonPrefab", game.gameObject);
		GameObject byIp = EngineHost.NewPrefab("JoinByIp");
		byIp.AddComponent<UIListItemContainer>();
		var joinButton = Element<UIButton>(byIp.transform, "Join");
		joinButton.methodToInvoke = "JoinByIP";
		Element<UITextField>(byIp.transform, "Address");
		Set(join, "_joinByIpPrefab", byIp);
		Set(join, "_loadingIcon", Element<MenuListLayout>(joinLan, "Loading"));
		Set(join, "_refreshElement", Button(joinLan, "Refresh", join, "RefreshList"));
	}

	/// <summary>
	/// Instance fields of any visibility, so that the private menu-group fields can be found by
	/// name.
	/// </summary>
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>A scene object with its MultiplayerView, the view's id and observed script set as the scene sets them.</summary>
	static T Viewed<T>(string name, int viewID, params Type[] others) where T : MonoBehaviour
	{
		var go = new GameObject(name);
		// While the object is inactive its Awake and OnEnable do not run. They run once, when it
		// is activated, after the view id and the observed script are set.
		go.SetActive(false);
		var view = go.AddComponent<MultiplayerView>();
		T script = go.AddComponent<T>();
		foreach (Type other in others)
		{
			go.AddComponent(other);
		}
		Set(view, "_viewID", viewID);
		view.observed = script;
		go.SetActive(true);
		return script;
	}

	/// <summary>One of the controller's serialized menu groups: its menu and a MenuElement for each named row.</summary>
	Menu Nested(MonoBehaviour owner, string field, Menu menu, params string[] rows)
	{
		FieldInfo f = owner.GetType().GetField(field, Any);
		// Passing true lets Activator use a non-public parameterless constructor. A fresh group
		// replaces whatever the field held.
		object group = Activator.CreateInstance(f.FieldType, true);
		Set(group, "menu", menu);
		foreach (string row in rows)
		{
			Set(group, row, Element<MenuElement>(menu, row));
		}
		f.SetValue(owner, group);
		return menu;
	}

	/// <summary>
	/// Calls make with each index from 0 to count-1 in turn. For example, Many(3, f) returns {
	/// f(0), f(1), f(2) }.
	/// </summary>
	static T[] Many<T>(int count, Func<int, T> make)
	{
		var items = new T[count];
		for (int i = 0; i < count; i++) items[i] = make(i);
		return items;
	}

	/// <summary>
	/// A named child MeshRenderer that gets its own material made from a null shader, so its
	/// sharedMaterial is not null.
	/// </summary>
	static MeshRenderer Renderer(Component parent, string name)
	{
		var renderer = Element<MeshRenderer>(parent, name);
		renderer.sharedMaterial = new Material((Shader)null);
		return renderer;
	}

	/// <summary>
	/// A ranged row bounded by min and max. Unlike MenuRig.Value, it adds no value display child.
	/// </summary>
	static MenuElement Value(Menu menu, string name, int min, int max)
	{
		var element = Element<MenuElement>(menu, name);
		Set(element, "_type", MenuElement.Type.Ranged);
		Set(element, "_minValue", min);
		Set(element, "_maxValue", max);
		return element;
	}
}
