using UnityEngine;
using static PrefabFields;

/// <summary>
/// The MenuManager prefab of a menu scene and what every menu scene builds the same way around it
/// (the sound objects, the manager's camera, game starter, capture effect and logo, the dialog
/// menu), and the driving of the manager's live copy.
/// </summary>
public abstract class MenuManagerRig
{
	public readonly GameObject prefab = EngineHost.NewPrefab("MenuManager");
	public MenuManager manager;

	/// <summary>
	/// The scene's sound objects, and the prefab's MenuManager with its camera, game starter,
	/// capture effect, logo and loading menu.
	/// </summary>
	protected MenuManager NewManager(out GameStarter starter)
	{
		var sound = new GameObject("Sound");
		sound.SetActive(false);
		Set(sound.AddComponent<SoundController>(), "_libraryCollection", new[] { SoundTests.Library(SoundTests.Clip("Music_MainMenu")) });
		sound.AddComponent<TastySoundManager>();
		sound.AddComponent<MultiAudioManager>();
		sound.AddComponent<MusicManager>();
		sound.SetActive(true);

		var camera = prefab.AddComponent<Camera>();
		starter = prefab.AddComponent<GameStarter>();
		var mm = prefab.AddComponent<MenuManager>();
		Set(mm, "_menuCamera", camera);
		Set(mm, "_gameStarter", starter);
		var capture = Child(prefab, "Capture").AddComponent<CaptureBlurredShot>();
		Set(mm, "_captureEffect", capture);
		var shot = Child(capture.gameObject, "Shot");
		shot.AddComponent<MeshRenderer>().sharedMaterial = new Material("Capture");
		Set(mm, "_captureEffectSprite", shot.AddComponent<Sprite>());

		var logo = Child(prefab, "Logo");
		var heading = logo.AddComponent<MenuHeading>();
		Set(heading, "_logoElement", Child(logo, "LogoImage").AddComponent<MenuElementBase>());
		var headingElement = Child(logo, "Heading");
		Child(headingElement, "Text").AddComponent<SpriteText>();
		Set(heading, "_headingElement", headingElement.AddComponent<MenuElement>());
		mm.logoElement = heading;
		mm.loadingMenu = NewMenu("Loading");
		mm.loadingMenu.doNotRecordInLinkHistories = true;
		return mm;
	}

	/// <summary>
	/// The dialog menu and its controller: OK and Back buttons and the localized texts.
	/// </summary>
	protected DialogController NewDialog(MenuManager mm)
	{
		var dialogMenu = NewMenu("Dialog");
		dialogMenu.doNotRecordInLinkHistories = true;
		var dialog = mm.dialogController = dialogMenu.gameObject.AddComponent<DialogController>();
		Set(dialog, "_dialogMenu", dialogMenu);
		Set(dialog, "_okButton", Button(dialogMenu, "OK", dialog, "OkPressed"));
		Set(dialog, "_backButton", Button(dialogMenu, "Back", dialog, "BackPressed"));
		foreach (string text in new[] { "_okText", "_backText", "_dialogText" })
		{
			var sprite = Element<SpriteText>(dialogMenu, text);
			sprite.localized = true;
			Set(dialog, text, sprite);
		}
		return dialog;
	}

	/// <summary>
	/// Makes the scene's MenuManagerFactory from the prefab and runs frames until its manager starts.
	/// </summary>
	public MenuManager Start()
	{
		var factory = new GameObject("MenuManagerFactory");
		factory.SetActive(false);
		Set(factory.AddComponent<MenuManagerFactory>(), "_menuManagerPrefab", prefab.GetComponent<MenuManager>());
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
		return PlayWorld.Node(parent, name);
	}

	public static T Element<T>(Component parent, string name) where T : Component
	{
		return Child(parent.gameObject, name).AddComponent<T>();
	}

	/// <summary>
	/// A menu button: a UIButton naming its controller's method, the MenuElement and, if given,
	/// the menu it links to.
	/// </summary>
	public static MenuElement Button(Component parent, string name, MonoBehaviour controller, string method, Menu link = null)
	{
		var go = Child(parent.gameObject, name);
		var button = go.AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = controller;
		button.methodToInvoke = method;
		var element = go.AddComponent<MenuElement>();
		Set(element, "_linkToMenu", link);
		return element;
	}

	/// <summary>
	/// The live copy of a prefab object, by name.
	/// </summary>
	public T Live<T>(string name) where T : Component
	{
		foreach (T found in manager.GetComponentsInChildren<T>(true))
		{
			if (found.name == name)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs frames until the manager's current menu is the named one and has come in.
	/// </summary>
	public bool Await(string menu)
	{
		// One frame more, as a tap comes in a later frame than the one that brought the menu in.
		bool shown = EngineHost.RunUntil(() => manager.currentMenu != null && manager.currentMenu.name == menu && !manager.currentMenu.isTransitioning, 120);
		EngineHost.Frame();
		return shown;
	}

	public bool Show(string menu)
	{
		manager.Show(Live<Menu>(menu));
		return Await(menu);
	}

	/// <summary>
	/// Taps a live button, as the UI manager hands it a finger pressed and lifted.
	/// </summary>
	public void Tap(string button)
	{
		Live<UIButton>(button).Tap();
	}

	/// <summary>The text the dialog shows.</summary>
	public string dialogText { get { return Live<SpriteText>("_dialogText").Text; } }
}
