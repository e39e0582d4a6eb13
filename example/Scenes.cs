// The host's part: builds the game's scenes in code, wired as their scene files would be.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each builder creates a scene's objects in code and sets the components' fields and listeners.
/// EngineHost keeps them by name, so loading a scene by that name runs the matching method.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Register has to run before any scene is loaded by name, which is why Program calls it before
	/// loading Startup.
	/// </summary>
	public static void Register() {
		EngineHost.RegisterScene("Startup", Startup);
		EngineHost.RegisterScene("Manager", Manager);
		EngineHost.RegisterScene("Title", Title);
		EngineHost.RegisterScene("GameMain", GameMain);
	}

	// ===== helpers =====

	static GameObject Make(string name, Transform parent, float w = 0, float h = 0, float x = 0, float y = 0) {
		// The cast below needs each object made here to have a RectTransform. The w and h values
		// become sizeDelta and x, y become anchoredPosition inside the parent. A null parent makes
		// a root object.
		var g = new GameObject(name);
		g.transform.SetParent(parent);
		var rt = (RectTransform)g.transform;
		rt.sizeDelta = new Vector2(w, h);
		rt.anchoredPosition = new Vector2(x, y);
		return g;
	}

	/// <summary>
	/// Returns the added component rather than the GameObject, so callers reach the object through
	/// its gameObject or transform.
	/// </summary>
	static T Make<T>(string name, Transform parent, float w = 0, float h = 0, float x = 0, float y = 0) where T : Component {
		return Make(name, parent, w, h, x, y).AddComponent<T>();
	}

	/// <summary>
	/// A label defaults to 600 by 40, and callers pass a narrower or taller size where rows must
	/// fit.
	/// </summary>
	static Text Label(string name, Transform parent, string text, float x = 0, float y = 0, float w = 600, float h = 40) {
		var t = Make<Text>(name, parent, w, h, x, y);
		t.text = text;
		return t;
	}

	/// A button showing its name, which is also its label.
	static Button Btn(string name, Transform parent, float x, float y, UnityAction onClick) {
		// The Text is the button's target graphic, so the label object itself takes the clicks. A
		// null onClick adds no listener, and the choice buttons below are built that way.
		var t = Label(name, parent, name, x, y, 200, 60);
		var b = t.gameObject.AddComponent<Button>();
		b.targetGraphic = t;
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	/// <summary>
	/// Only the transform is returned, for use as a scroll content rect.
	/// </summary>
	static RectTransform Rect(string name, Transform parent, float w, float h) {
		return (RectTransform)Make(name, parent, w, h).transform;
	}

	/// <summary>
	/// A null sprite name skips ResourceManager and leaves the image empty, for images filled in
	/// later. Background and AnimationObject call SetNativeSize on theirs.
	/// </summary>
	static Image Img(string name, Transform parent, string sprite, float w = 0, float h = 0, float x = 0, float y = 0) {
		var image = Make<Image>(name, parent, w, h, x, y);
		image.sprite = sprite == null ? null : ResourceManager.LoadSprite(sprite);
		return image;
	}

	/// A full-screen group, shown or hidden as Utility.Show/Hide leave it.
	static CanvasGroup Group(string name, Transform parent, bool shown) {
		// A hidden group has alpha 0 and neither blocks raycasts nor is interactable, so it lets
		// taps through to what lies beneath.
		var g = Make<CanvasGroup>(name, parent, 1280, 720);
		g.alpha = shown ? 1 : 0;
		g.blocksRaycasts = g.interactable = shown;
		return g;
	}

	/// <summary>
	/// EventTrigger callbacks take BaseEventData, so each entry casts to PointerEventData before
	/// calling. This is only fit for pointer event types.
	/// </summary>
	static void Listen(EventTrigger trigger, EventTriggerType id, UnityAction<PointerEventData> call) {
		var entry = new EventTrigger.Entry { eventID = id };
		entry.callback.AddListener(data => call((PointerEventData)data));
		trigger.triggers.Add(entry);
	}

	// ===== scenes =====

	public static void Startup() {
		// The array length and loop count are both 2. The groups start hidden and hold the images
		// logo/logo1 and logo/logo2.
		var startup = Make<StartupController>("Startup", null, 1280, 720);
		startup.fadeLogos = new CanvasGroup[2];
		for (int i = 0; i < 2; i++) {
			startup.fadeLogos[i] = Group("Logo" + (i + 1), startup.transform, false);
			Img("Image", startup.fadeLogos[i].transform, "logo/logo" + (i + 1), 400, 200);
		}
	}

	public static void Manager() {
		// These managers are root objects. The local Sources function makes n AudioSource children
		// named with their index, such as BGM0 and BGM1: two BGM, two BGM intro and four SE
		// channels.
		var sound = Make<SoundManager>("SoundManager", null);
		AudioSource[] Sources(string name, int n) {
			var sources = new AudioSource[n];
			for (int i = 0; i < n; i++) sources[i] = Make<AudioSource>(name + i, sound.transform);
			return sources;
		}
		sound.bgmChannels = Sources("BGM", 2);
		sound.bgmIntroChannels = Sources("BGMIntro", 2);
		sound.seChannels = Sources("SE", 4);
		Make<ResourceManager>("ResourceManager", null);
		Make<SaveDataManager>("SaveDataManager", null);

		// SceneManager here is the game's own component, not UnityEngine.SceneManagement's. It
		// receives the hidden full-screen black group to fade with.
		var fade = Group("Fade", null, false);
		Img("Black", fade.transform, null, 1280, 720).color = Color.black;
		fade.gameObject.AddComponent<SceneManager>().fadeCanvasGroup = fade;

		// The dialog starts hidden, with its message above Yes at x -150 and No at x 150, and the
		// buttons call straight into the Dialog.
		var dialogGroup = Group("Dialog", null, false);
		var dialog = dialogGroup.gameObject.AddComponent<Dialog>();
		dialog.canvasGroup = dialogGroup;
		dialog.messageText = Label("DialogMessage", dialogGroup.transform, "", 0, 60);
		Btn("Yes", dialogGroup.transform, -150, -60, dialog.OnPressYes);
		Btn("No", dialogGroup.transform, 150, -60, dialog.OnPressNo);
	}

	public static void Title() {
		var title = Make<TitleController>("Title", null, 1280, 720);
		var t = title.transform;
		title.titleImage = Img("TitleImage", t, "title/title", 1280, 720);
		Btn("Start", t, 0, -60, title.OnPressStart);
		Btn("Load", t, 0, -120, title.OnPressLoad);
		Btn("Config", t, 0, -180, title.OnPressConfig);
		var gallery = Btn("Gallery", t, -300, -240, title.OnPressGallery);
		var replay = Btn("Replay", t, 0, -240, title.OnPressReplay);
		Btn("How to play", t, 300, -240, title.OnPressHowToPlay);
		Btn("Official site", t, 0, -300, title.OnPressOfficialSite);
		// The Gallery and Replay button objects are handed to the controller as one list.
		title.noClearedHideObjects = new[] { gallery.gameObject, replay.gameObject };

		// Each title window is a hidden full-screen group under Title, with its contents and a
		// Close button at 500, 320.
		title.loadWinddowCanvas = Group("LoadWindow", t, false);
		// The true value makes this list a load list, named LoadList, and sends slot presses to
		// the title's load handlers.
		title.loadWindow = SaveWindow(title.loadWinddowCanvas.transform, true, title.OnPressLoadItem, title.OnLongPressLoadItem);
		Btn("Close", title.loadWinddowCanvas.transform, 500, 320, title.CloseLoadWindow);

		title.configWindowCanvas = Group("ConfigWindow", t, false);
		title.configWindow = Config(title.configWindowCanvas.transform);
		Btn("Close", title.configWindowCanvas.transform, 500, 320, title.CloseConfigWindow);

		title.galleryWindowCanvas = Group("GalleryWindow", t, false);
		var galleryWindow = title.galleryWindowCanvas.gameObject.AddComponent<GalleryWindow>();
		title.galleryWindow = galleryWindow;
		Btn("Close", title.galleryWindowCanvas.transform, 500, 320, title.CloseGalleryWindow);
		// The sprite is loaded once and shared with the replay window below.
		galleryWindow.noFlagSprite = ResourceManager.LoadSprite("ui/noflag");
		galleryWindow.scrollRect = List(title.galleryWindowCanvas.transform);
		// The single item is built inside the scroll content and kept as itemPrototype. A press
		// goes from Button.onClick to GalleryItem.OnPress, then through its onPress event to
		// GalleryWindow.OnPressItem. The event must be created before AddListener.
		var galleryItem = Make<GalleryItem>("GalleryItem", galleryWindow.scrollRect.content, 200, 120);
		galleryItem.thumbnailImage = Img("Thumbnail", galleryItem.transform, null, 200, 120);
		galleryItem.button = galleryItem.gameObject.AddComponent<Button>();
		galleryItem.button.onClick.AddListener(galleryItem.OnPress);
		galleryItem.onPress = new GalleryItem.UnityGalleryItemPressEvent();
		galleryItem.onPress.AddListener(galleryWindow.OnPressItem);
		galleryWindow.itemPrototype = galleryItem;
		// The popup is a hidden group inside the gallery window. The whole group is a Button, so a
		// tap anywhere on it reaches GalleryPopup.OnPress.
		var popupGroup = Group("GalleryPopup", title.galleryWindowCanvas.transform, false);
		var popup = popupGroup.gameObject.AddComponent<GalleryPopup>();
		popup.canvasGroup = popupGroup;
		popup.popupImage = Img("PopupImage", popupGroup.transform, null);
		popup.nextPopupImage = Img("NextPopupImage", popupGroup.transform, null);
		popupGroup.gameObject.AddComponent<Button>().onClick.AddListener(popup.OnPress);
		galleryWindow.popup = popup;

		// The replay window is built the same way as the gallery, with ReplayItem and its own
		// press event.
		title.replayWindowCanvas = Group("ReplayWindow", t, false);
		var replayWindow = title.replayWindowCanvas.gameObject.AddComponent<ReplayWindow>();
		title.replayWindow = replayWindow;
		Btn("Close", title.replayWindowCanvas.transform, 500, 320, title.CloseReplayWindow);
		replayWindow.noFlagSprite = galleryWindow.noFlagSprite;
		replayWindow.scrollRect = List(title.replayWindowCanvas.transform);
		var replayItem = Make<ReplayItem>("ReplayItem", replayWindow.scrollRect.content, 200, 120);
		replayItem.thumbnailImage = Img("Thumbnail", replayItem.transform, null, 200, 120);
		replayItem.button = replayItem.gameObject.AddComponent<Button>();
		replayItem.button.onClick.AddListener(replayItem.OnPress);
		replayItem.onPress = new ReplayItem.UnityReplayItemPressEvent();
		replayItem.onPress.AddListener(replayWindow.OnPressItem);
		replayWindow.itemPrototype = replayItem;

		// The how-to-play window is a hidden full-screen image, and a tap anywhere on it calls
		// HowToPlayWindow.OnPress.
		var howToPlayGroup = Group("HowToPlay", t, false);
		title.howToPlayWindow = howToPlayGroup.gameObject.AddComponent<HowToPlayWindow>();
		title.howToPlayWindow.canvasGroup = howToPlayGroup;
		Img("HowToPlayImage", howToPlayGroup.transform, "ui/howtoplay", 1280, 720);
		howToPlayGroup.gameObject.AddComponent<Button>().onClick.AddListener(title.howToPlayWindow.OnPress);
	}

	/// A scroll view with its content, for the gallery and replay lists.
	static ScrollRect List(Transform parent) {
		// The view sits 40 units below centre, and its content starts the same size as the view.
		var scrollRect = Make<ScrollRect>("List", parent, 1100, 560, 0, -40);
		scrollRect.content = Rect("Content", scrollRect.transform, 1100, 560);
		return scrollRect;
	}

	/// The save or load list: 100 slots in an InfiniteScroll of SaveItems.
	static SaveWindow SaveWindow(Transform parent, bool isLoadWindow, UnityAction<int> onPress, UnityAction<int> onLongPress) {
		var window = Make<SaveWindow>(isLoadWindow ? "LoadList" : "SaveList", parent, 1280, 720);
		window.isLoadWindow = isLoadWindow;
		var scrollRect = Make<ScrollRect>("ScrollView", window.transform, 1100, 500);
		window.viewportRect = (RectTransform)scrollRect.transform;
		// The InfiniteScroll lives on the content object, so one transform serves as scroll,
		// contentRect and scrollRect.content.
		window.scroll = Make<InfiniteScroll>("Content", scrollRect.transform, 1100, 500);
		window.contentRect = scrollRect.content = (RectTransform)window.scroll.transform;
		// Only one SaveItem is built. It becomes the InfiniteScroll's itemPrototype below, with
		// the slot id label as its target graphic and white normal and gray pressed colours.
		var item = Make<SaveItem>("SaveItem", window.contentRect, 1100, 100);
		var it = item.transform;
		item.slotIdText = Label("SlotId", it, "", -480, 0, 100);
		item.dateText = Label("Date", it, "", -300, 20, 250);
		item.sceneNameText = Label("Scene", it, "", -300, -20, 250);
		item.nameText = Label("Name", it, "", 0, 20, 300);
		item.messageText = Label("Message", it, "", 150, -20, 600);
		item.ssImage = Make<RawImage>("Screenshot", it, 160, 90, 450, 0);
		item.targetGraphic = item.slotIdText;
		item.normalColor = Color.white;
		item.pressedColor = Color.gray;
		item.fadeDuration = 0.1f;
		// Both events need instances before listeners are added. The int callbacks passed in are
		// reached only through these events.
		item.onPress = new SaveItem.UnitySaveItemPressEvent();
		item.onPress.AddListener(onPress);
		item.onLongPress = new SaveItem.UnitySaveItemPressEvent();
		item.onLongPress.AddListener(onLongPress);
		// The long-press trigger drives the item: begin press, press, long press, and release
		// mapped to OnCancelPress.
		var trigger = item.gameObject.AddComponent<LongPressEventTrigger>();
		trigger.onBeginPress.AddListener(item.OnBeginPress);
		trigger.onPress.AddListener(item.OnPress);
		trigger.onLongPress.AddListener(item.OnLongPress);
		trigger.onRelease.AddListener(item.OnCancelPress);
		window.scroll.itemPrototype = (RectTransform)it;
		return window;
	}

	/// The config list: a ConfigItem for each setting, the read-colour preview and Initialize.
	static ConfigWindow Config(Transform parent) {
		var window = Make<ConfigWindow>("ConfigList", parent, 1280, 720);
		window.scrollRect = Make<ScrollRect>("ScrollView", window.transform, 1100, 600);
		window.scrollRect.content = Rect("Content", window.scrollRect.transform, 1100, 600);
		// A row's place follows its index, y = -27 - i * 54, so index 0 sits at -27 and index 9 at
		// -513.
		var ids = new[] { "message_speed", "auto_message_speed", "auto_forwarding_speed", "already_color_r", "already_color_g", "already_color_b", "message_window_a", "master_volume", "bgm_volume", "se_volume" };
		for (int i = 0; i < ids.Length; i++) {
			var go = Make(ids[i], window.scrollRect.content, 400, 50, 100, -27 - i * 54);
			var item = go.AddComponent<ConfigItem>();
			item.id = ids[i];
			// The slider runs in whole steps up to 10, while ConfigManager keeps values from 0 to
			// 1.
			item.slider = go.AddComponent<ActiveToggleSlider>();
			item.slider.maxValue = 10;
			item.slider.wholeNumbers = true;
			item.slider.onValueChanged.AddListener(item.OnChangeSliderValue);
			// The three colour sliders get a second listener that refreshes the window's
			// read-colour preview.
			if (ids[i].StartsWith("already_color")) item.slider.onValueChanged.AddListener(value => window.OnChangeAlreadyReadColor());
			// Only master_volume, bgm_volume and se_volume end with "volume", so these three rows
			// get a mute toggle at x 300.
			if (ids[i].EndsWith("volume")) {
				item.toggle = Make<Toggle>(ids[i] + "_mute", go.transform, 80, 50, 300, 0);
				item.toggle.onValueChanged.AddListener(item.OnChangeToggleValue);
			}
		}
		// The preview sits at y -27 - 4 * 54 = -243, the row of index 4. That is the middle of the
		// three colour rows at indices 3 to 5, to the right of the 400-wide slider.
		window.alreadyReadColor = Img("ReadColour", window.scrollRect.content, null, 100, 50, 450, -27 - 4 * 54);
		// At -570 the button sits below the last row at -513.
		Btn("Initialize", window.scrollRect.content, 0, -570, window.OnPressInitialize);
		return window;
	}

	public static void GameMain() {
		var game = Make<GameMainContoller>("GameMain", null, 1280, 720);
		var g = game.transform;
		// Both controllers share the game's object, and ScriptController is given the game and the
		// WaitController.
		game.scriptController = game.gameObject.AddComponent<ScriptController>();
		game.waitController = game.gameObject.AddComponent<WaitController>();
		game.scriptController.game = game;
		game.scriptController.waitController = game.waitController;

		// the stage
		game.spriteCanvas = Make<SpriteCanvas>("SpriteCanvas", g, 1280, 720);
		// The stage variable is moved onto the shake object below. Background, sprites and
		// animations are then all its children and move together when it shakes, while the film is
		// parented to the game and stays still.
		var stage = game.spriteCanvas.transform;
		game.spriteCanvas.canvasGroup = stage.gameObject.AddComponent<CanvasGroup>();
		game.spriteCanvas.shakeObject = Make<ShakeObject>("Shake", stage);
		stage = game.spriteCanvas.shakeObject.transform;
		game.background = Make<Background>("Background", stage, 1280, 720);
		game.background.shakeObject = game.background.gameObject.AddComponent<ShakeObject>();
		game.background.image = Img("BG", game.background.transform, null);
		game.background.nextImage = Img("NextBG", game.background.transform, null);
		// Both background images start clear, so nothing shows until a background is drawn.
		game.background.image.color = game.background.nextImage.color = Color.clear;
		// There are four character slots, each starting at alpha 0. Each has a shake child holding
		// the base image with the decal image added after it.
		game.spriteObjects = new SpriteObject[4];
		for (int i = 0; i < 4; i++) {
			var sprite = game.spriteObjects[i] = Make<SpriteObject>("Sprite" + (i + 1), stage, 400, 600);
			sprite.canvasGroup = sprite.gameObject.AddComponent<CanvasGroup>();
			sprite.canvasGroup.alpha = 0;
			sprite.shakeObject = Make<ShakeObject>("Shake", sprite.transform);
			sprite.baseImage = Img("Base", sprite.shakeObject.transform, null);
			sprite.decalImage = Img("Decal", sprite.shakeObject.transform, null);
		}
		// Two animation slots keep their Image disabled until AnimationObject.Initialize finds
		// frames.
		game.animationObjects = new AnimationObject[2];
		for (int i = 0; i < 2; i++) {
			var animation = game.animationObjects[i] = Make<AnimationObject>("Animation" + (i + 1), stage, 200, 200);
			animation.image = animation.gameObject.AddComponent<Image>();
			animation.image.enabled = false;
		}
		// The film is a full-screen image that starts clear.
		game.film = Make<Film>("Film", g, 1280, 720);
		game.film.image = game.film.gameObject.AddComponent<Image>();
		game.film.image.color = Color.clear;

		// the pages: main window, log, save, load, config
		game.scrollMenu = Make<FixedLoopScrollRect>("Pages", g, 1280, 720);
		// The pages are the children of the scroll menu, starting with the main window that takes
		// the story taps.
		var pages = game.scrollMenu.transform;
		var main = Make("MainWindow", pages, 1280, 720);
		game.mainWindowTransform = (RectTransform)main.transform;
		// A short press advances through OnPressNext, and a long press calls OnLongPress. The
		// EventTrigger below adds drag handling on the same object.
		var press = main.AddComponent<LongPressEventTrigger>();
		press.onBeginPress.AddListener(game.OnBeginPress);
		press.onPress.AddListener(game.OnPressNext);
		press.onLongPress.AddListener(game.OnLongPress);
		var drag = main.AddComponent<EventTrigger>();
		Listen(drag, EventTriggerType.BeginDrag, game.OnBeginDrag);
		Listen(drag, EventTriggerType.Drag, game.OnDrag);
		Listen(drag, EventTriggerType.EndDrag, game.OnEndDrag);

		// The UI group starts hidden inside the main window, and so does the message canvas. The
		// footer is created shown, but it is still inside the hidden UI group.
		game.uiCanvasGroup = Group("UI", main.transform, false);
		var ui = game.uiCanvasGroup.transform;
		game.messageCanvasGroup = Group("MessageCanvas", ui, false);
		game.messageWindow = Make<MessageWindow>("MessageWindow", game.messageCanvasGroup.transform, 1200, 200, 0, -240);
		var mw = game.messageWindow;
		mw.game = game;
		mw.shakeObject = mw.gameObject.AddComponent<ShakeObject>();
		mw.windowImage = mw.gameObject.AddComponent<Image>();
		mw.windowImage.color = Color.black;
		mw.nameText = Label("Name", mw.transform, "", -450, 70, 300);
		mw.messageText = Label("Message", mw.transform, "", 0, -10, 1100, 150);
		game.messageWaitIcon = Label("WaitIcon", mw.transform, "▼", 560, -80, 40).gameObject;

		game.footerMenuCanvasGroup = Group("Footer", ui, true);
		var footer = game.footerMenuCanvasGroup.transform;
		// Each toggle sits on its label's object, so the label is the tap area.
		game.autoToggle = Label("Auto", footer, "Auto", -500, -340, 150, 40).gameObject.AddComponent<Toggle>();
		game.autoToggle.onValueChanged.AddListener(game.OnChangeAuto);
		game.skipToggle = Label("Skip", footer, "Skip", -300, -340, 150, 40).gameObject.AddComponent<Toggle>();
		game.skipToggle.onValueChanged.AddListener(game.OnChangeSkip);
		game.quickSaveButton = Btn("QuickSave", footer, 0, -340, game.OnPressQuickSave);
		// QuickSave also has a long-press trigger. A click saves through onClick, a long press
		// calls OnLongPressQuickSave, and release calls OnEndLongPressQuickSave.
		var quickSaveTrigger = game.quickSaveButton.gameObject.AddComponent<LongPressEventTrigger>();
		quickSaveTrigger.onLongPress.AddListener(game.OnLongPressQuickSave);
		quickSaveTrigger.onRelease.AddListener(game.OnEndLongPressQuickSave);
		game.quickLoadButton = Btn("QuickLoad", footer, 250, -340, game.OnPressQuickLoad);
		var menuButton = Btn("Menu", footer, 500, -340, game.OnPressMenu);
		// The first balloon keeps a fixed message. The second starts empty, and its Text is kept
		// so the game can fill it in.
		game.quickSavePopupBalloon = Balloon("QuickSaveBalloon", footer, "クイックセーブしました").GetComponent<QuickSaveBalloon>();
		var description = Balloon("QuickSaveDescription", footer, "");
		game.quickSaveDescriptionBalloon = description.GetComponent<QuickSaveBalloon>();
		game.quickSaveDescriptionText = description;
		game.autoAnime = Label("AutoAnime", ui, "AUTO", 560, 320, 100).gameObject;
		game.skipAnime = Label("SkipAnime", ui, "SKIP", 560, 280, 100).gameObject;

		// The log page follows the save window's pattern, with an InfiniteScroll on the content
		// and one LogItem prototype.
		var logPage = Group("LogPage", pages, true);
		game.logWindow = logPage.gameObject.AddComponent<LogWindow>();
		var logView = Make<ScrollRect>("ScrollView", logPage.transform, 1100, 500);
		game.logWindow.scroll = Make<InfiniteScroll>("Content", logView.transform, 1100, 500);
		game.logWindow.contentRect = logView.content = (RectTransform)game.logWindow.scroll.transform;
		var logItem = Make<LogItem>("LogItem", logView.content, 1100, 100);
		logItem.nameText = Label("Name", logItem.transform, "", -450, 25, 200);
		logItem.messageText = Label("Message", logItem.transform, "", 100, -10, 900, 80);
		game.logWindow.scroll.itemPrototype = (RectTransform)logItem.transform;

		game.saveWindow = SaveWindow(pages, false, game.OnPressSaveItem, game.OnLongPressSaveItem);
		// The save and load pages share one builder and differ in the isLoadWindow flag and the
		// press handler.
		game.loadWindow = SaveWindow(pages, true, game.OnPressLoadItem, game.OnLongPressSaveItem);
		game.configWindow = Config(pages);
		// Each pass uses headers[0] and then drops it with a range. The four pages get LOG, SAVE,
		// LOAD and CONFIG in order, so both lists must stay the same length and order.
		var headers = new[] { "LOG", "SAVE", "LOAD", "CONFIG" };
		foreach (var page in new Component[] { game.logWindow, game.saveWindow, game.loadWindow, game.configWindow }) {
			Label("Header", page.transform, headers[0], 0, 320, 200);
			headers = headers[1..];
		}
		// The order here is the page order of the scroll menu: main, log, save, load, config.
		game.scrollMenu.items.AddRange(new[] { game.mainWindowTransform, game.logWindow.rectTransform, game.saveWindow.rectTransform, game.loadWindow.rectTransform, game.configWindow.rectTransform });

		// over the pages: choices, the movie script's skip, the menu
		var selectGroup = Group("Select", g, false);
		// Four choice buttons sit at y 150, 70, -10 and -90 and are built with no listener.
		game.selectWindow = selectGroup.gameObject.AddComponent<SelectWindow>();
		game.selectWindow.canvasGroup = selectGroup;
		game.selectWindow.buttons = new Button[4];
		for (int i = 0; i < 4; i++) game.selectWindow.buttons[i] = Btn("Choice" + (i + 1), selectGroup.transform, 0, 150 - i * 80, null);

		// The movie-script window is a full-screen Button, so a tap anywhere on it is a press.
		game.movieScriptWindow = Make<Button>("MovieScriptWindow", g, 1280, 720);
		Label("SkipHint", game.movieScriptWindow.transform, "Tap to skip", 500, 320, 200);

		// Each menu page button passes its target page's rect to OnPressMenuItem through a lambda,
		// and Title and Close call their handlers directly.
		game.menuCanvas = Group("Menu", g, false);
		var menu = game.menuCanvas.transform;
		Btn("Log", menu, 0, 200, () => game.OnPressMenuItem(game.logWindow.rectTransform));
		var save = Btn("Save", menu, 0, 120, () => game.OnPressMenuItem(game.saveWindow.rectTransform));
		var load = Btn("Load", menu, 0, 40, () => game.OnPressMenuItem(game.loadWindow.rectTransform));
		Btn("Config", menu, 0, -40, () => game.OnPressMenuItem(game.configWindow.rectTransform));
		Btn("Title", menu, 0, -120, game.OnPressTitle);
		Btn("Close", menu, 0, -200, game.CloseMenu);
		// This list holds the footer's quick save and load buttons and the menu's Save and Load
		// buttons.
		game.noNeedForReplayButtons = new[] { game.quickSaveButton, game.quickLoadButton, save, load };
	}

	static Text Balloon(string name, Transform parent, string text) {
		// The balloon is a 400 by 80 label at y -260 with its own CanvasGroup at alpha 0, so it
		// starts invisible. Its QuickSaveBalloon is given that group.
		var t = Label(name, parent, text, 0, -260, 400, 80);
		var group = t.gameObject.AddComponent<CanvasGroup>();
		group.alpha = 0;
		t.gameObject.AddComponent<QuickSaveBalloon>().canvasGroup = group;
		return t;
	}
}
