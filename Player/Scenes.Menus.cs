// Menus part of scene 1: the NGUI root and camera, the MenuPageManager with its page references, every page with the widgets
// its inspector fields name, the HUD, the InactiveSingletonMonoBehaviorManager, GameStatus and the PerformanceManager.
// A page's widgets are children named after the field (e.g. UI/Camera/GameOver/buttonPlay); buttons that are no field are named
// after their handler (UI/Camera/Main/ButtonStore), tab buttons and setup tiles after what they show (UI/Camera/Credits/tabButtonsAnchor/Stats,
// UI/Camera/PanelWeapons/WeaponAxe). Pages of other areas are found by class name and left out with a line if missing.
// Sprites and labels made here share a blank atlas and font (UI/Atlas, UI/Font), as the game's sprite changes and text measures need.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The UI root and camera built first by BuildMenus. AddPage puts every page under s_uiCamera,
    /// and Make returns these objects instead of making new ones. So BuildMenus must set them
    /// before any AddPage, Wire or Make call.
    /// </summary>
    static GameObject s_uiRoot, s_uiCamera;
    /// <summary>
    /// The blank atlas and font that Make gives each UISprite and UILabel it creates. The HUD
    /// sprites and the powerup icons take the atlas directly, since they are added without Make.
    /// </summary>
    static UIAtlas s_atlas;
    static UIFont s_font;

    /// <summary>
    /// Pages are built in the order their links need: the currency balance first, because its
    /// toolbar array goes into later references; the HUD before Paused is stored in it; the three
    /// setup panels before the dialog and the match setup that hold them. The collected references
    /// and inactive singletons reach their managers only at the end, so every page exists by then.
    /// </summary>
    static partial void BuildMenus()
    {
        s_uiRoot = new GameObject("UI");
        UIRoot uiRoot = s_uiRoot.AddComponent<UIRoot>();
        // With automatic off, the root keeps a fixed virtual height of 720 units whatever the
        // window size.
        uiRoot.automatic = false;
        uiRoot.manualHeight = 720;
        s_uiCamera = Child(s_uiRoot, "Camera");
        Camera camera = s_uiCamera.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 1f; // NGUI's UI camera: the root's 2/height scale makes the virtual screen fill the view
        s_uiCamera.AddComponent<UICamera>();
        s_uiRoot.AddComponent<AtlasReferenceMap>();
        s_atlas = Child(s_uiRoot, "Atlas").AddComponent<UIAtlas>();
        s_font = Child(s_uiRoot, "Font").AddComponent<UIFont>();

        List<MenuPageManager.MenuPageReference> references = new List<MenuPageManager.MenuPageReference>();
        List<MonoBehaviour> inactiveSingletons = new List<MonoBehaviour>();
        // Found by class name, so it may be null. The toolbar array and the singleton list then
        // stay empty rather than holding a null entry.
        MenuPageCurrencyBalance currencyBalance = (MenuPageCurrencyBalance)AddPage("CurrencyBalance", "MenuPageCurrencyBalance");
        // One array instance, shared by the Main, GameOver, MatchSetup and Store references.
        MenuPageToolbar[] toolbars = currencyBalance != null ? new MenuPageToolbar[] { currencyBalance } : new MenuPageToolbar[0];
        if (currencyBalance != null) inactiveSingletons.Add(currencyBalance);
        if (currencyBalance != null) currencyBalance._textSizeSD = Vector2.one; // its Awake scales the balance labels to it (zero hid them)

        MenuPageMain main = Page<MenuPageMain>("Main");
        main._startHintLabel.transform.parent = main._startHint.transform; // the flasher flashes the labels under it
        main._musicToggleButton._audioToggleType = MenuPageButtonSoundMusicToggle.AudioToggleType.Music;
        main._musicToggleButton._onClickFunctionName = "ButtonMusic_Click";
        main._buttonOpenClose.AddComponent<BoxCollider>();
        // The open/close button reacts to presses, not clicks. Configure gets null, so its click
        // handler becomes "", and the collider added just above means Configure adds no second
        // one.
        Configure(main._buttonOpenClose.AddComponent<MenuPageButton>(), null)._onPressFunctionName = "OpenClose_OnPress";
        // Each handler makes a child named by the text before its first underscore. For example,
        // "PanelUnlocksButtonHide_Click" gives a child "PanelUnlocksButtonHide" whose button calls
        // that handler on the Main page.
        Buttons(main, "ButtonBackground_OnClick", "ButtonStore_Click", "ButtonNews_Click", "ButtonRate_Click", "ButtonMoreGames_Click",
            "ButtonExit_Click", "ButtonHelp_Click", "ButtonLeaderboard_Click", "ButtonTutorial_OnClick", "PanelUnlocksButtonHide_Click",
            "ButtonResetProgress_Click", "ButtonToggleMusic_Click", "ButtonTestRewardItems_Click");
        references.Add(Reference("Main", main, toolbars));

        MenuPageHUD hud = Page<MenuPageHUD>("HUD");
        hud._labelScore.text = "MENU_HUD_SCORE";
        hud._labelScoreBest.text = "MENU_HUD_SCORE_BEST";
        hud._labelKillCount.text = "MENU_HUD_KILL_COUNT";
        hud._labelCoinCount.text = "MENU_HUD_COIN_COUNT";
        hud._labelGemCount.text = "MENU_HUD_GEM_COUNT";
        hud._labelCombo.text = "MENU_HUD_COMBO";
        hud._labelCombo.gameObject.AddComponent<UIScale>();
        hud._buttonPause.AddComponent<BoxCollider>();
        Configure(hud._buttonPause.AddComponent<MenuPageButton>(), "ButtonPause_Click");
        // Each widget becomes a child named after its class, which is how the Find calls below
        // reach it.
        foreach (string widget in new[] { "PowerupButtonController", "PowerupEndingIndicator", "ProjectileTargetCrosshair", "SpecialMoveNotification", "AttackHitPointsNotifierController" })
            AddWidget(hud.gameObject, widget);
        foreach (string widget in new[] { "PowerupEndingIndicator", "ProjectileTargetCrosshair" })
            hud.transform.Find(widget).gameObject.AddComponent<UISprite>().atlas = s_atlas;
        PowerupButtons(hud.transform.Find("PowerupButtonController").GetComponent<PowerupButtonController>());
        hud._vitalityBar._manaPie.type = UISprite.Type.Filled; // the mana pie fills with mana (empty at start), all of it at full mana
        hud._vitalityBar._manaPie.fillAmount = 0f;
        hud._vitalityBar._manaPieFullPercent = 1f;
        references.Add(Reference("HUD", hud));

        MenuPageScrollPaused paused = Page<MenuPageScrollPaused>("Paused");
        // The first argument is only the default tab; the tabs themselves are Help (index 0) and
        // Missions (index 1).
        Tabs(paused, "Missions", "Help", "Missions");
        // Index 1 is the Missions tab, so the mission container and the arcade display move into
        // that tab's content and scroll with it.
        paused._missionContainer.transform.parent = paused._tabs[1]._content.transform;
        paused._arcadeModeDisplayContainer.parent = paused._tabs[1]._content.transform;
        Buttons(paused, "ButtonPlay_Click", "ButtonRestart_Click", "ButtonHome_Click");
        hud._menuPagePaused = paused;
        references.Add(Reference("Paused", paused));

        MenuPageScrollCredits credits = Page<MenuPageScrollCredits>("Credits");
        // Default tab Credits; the tabs are Credits, Help and Stats, at indexes 0 to 2.
        Tabs(credits, "Credits", "Credits", "Help", "Stats");
        // Index 2 is Stats, so the stats label moves into the Stats tab's content.
        credits._statsLabel.transform.parent = credits._tabs[2]._content.transform;
        credits._creditsSections = new[]
        {
            new MenuPageScrollCredits.CreditsSection { _header = "Game Design", _credits = new[] { "Evlanix Studios" } },
            new MenuPageScrollCredits.CreditsSection { _header = "Thanks", _credits = new[] { "Our players" } },
        };
        // Add fills the toggle's own fields as Wire does. The box collider gives it a hit area for
        // NGUI's UICamera.
        MenuPageButtonSoundMusicToggle sound = Add<MenuPageButtonSoundMusicToggle>(credits.gameObject, "ButtonSound");
        sound._audioToggleType = MenuPageButtonSoundMusicToggle.AudioToggleType.Sound;
        sound.gameObject.AddComponent<BoxCollider>();
        MenuPageButtonSoundMusicToggle music = Add<MenuPageButtonSoundMusicToggle>(credits.gameObject, "ButtonMusic");
        music._audioToggleType = MenuPageButtonSoundMusicToggle.AudioToggleType.Music;
        music.gameObject.AddComponent<BoxCollider>();
        references.Add(Reference("Credits", credits));

        MenuPageScrollMission mission = Page<MenuPageScrollMission>("Mission");
        Buttons(mission, "ButtonNext_Click");
        references.Add(Reference("Mission", mission));

        MenuPageScrollGameOver gameOver = Page<MenuPageScrollGameOver>("GameOver");
        gameOver._labelNewHighscore.text = "MENU_GAME_OVER_NEW_HIGHSCORE";
        gameOver._labelNewHighscoreExplosion.text = "MENU_GAME_OVER_NEW_HIGHSCORE";
        // These buttons were made by Make. Configure adds a BoxCollider only when the object has
        // no collider, so each ends with exactly one.
        Configure(gameOver._buttonHome, "ButtonHome_Click");
        Configure(gameOver._buttonStore, "ButtonStore_Click");
        Configure(gameOver._buttonPlay, "ButtonPlay_Click");
        // The hardware variants listen to input names as well. Play reacts to Jump and Fire1,
        // while Home and Store get empty arrays rather than null.
        Configure(gameOver._buttonHomeHardware, "ButtonHome_Click")._extraButtonNames = new string[0];
        Configure(gameOver._buttonStoreHardware, "ButtonStore_Click")._extraButtonNames = new string[0];
        Configure(gameOver._buttonPlayHardware, "ButtonPlay_Click")._extraButtonNames = new[] { "Jump", "Fire1" };
        foreach (ButtonGameOverBase button in new ButtonGameOverBase[] { gameOver._buttonMonetize, gameOver._buttonMissionNextReward, gameOver._buttonRecommendedItem })
        {
            // The inner button calls Button_Click on its own object, and is then reparented under
            // the owning component so it sits inside it.
            Configure(button._button, "Button_Click")._callFunctionOnSelf = true;
            button._button.transform.parent = button.transform;
        }
        Child(gameOver._hintArrowPrefab.gameObject, "arrow").AddComponent<UISprite>().atlas = s_atlas; // the store hint's arrow art
        references.Add(Reference("GameOver", gameOver, toolbars));
        // GameOver is both a routed page and an inactive singleton.
        inactiveSingletons.Add(gameOver);

        MenuPageSetupWeapons weapons = Page<MenuPageSetupWeapons>("PanelWeapons");
        // Tiles follow the order of the ItemTypes given, and the first one becomes the centred
        // tile.
        Tiles<TileWeapon>(weapons, ItemType.WeaponKatana, ItemType.WeaponAxe, ItemType.WeaponDasher);
        Buttons(weapons, "ButtonHide_Click");
        MenuPageSetupGameMode gameMode = Page<MenuPageSetupGameMode>("PanelGameMode");
        Tiles<TileGameMode>(gameMode, ItemType.GameModeEndless, ItemType.GameModeArcade);
        Buttons(gameMode, "ButtonHide_Click");
        MenuPageSetupPowerUps powerUps = Page<MenuPageSetupPowerUps>("PanelPowerUps");
        // Three drop targets named Slot1 to Slot3, then one draggable item per powerup, named
        // after its ItemType. All of them belong to the power-ups page.
        powerUps._dragDropPowerupTargets = new DragDropPowerupItem[3];
        for (int i = 0; i < 3; i++)
        {
            DragDropPowerupItem target = Add<DragDropPowerupItem>(powerUps.gameObject, "Slot" + (i + 1));
            target._parentMenuPage = powerUps;
            target._isDropTarget = true;
            target.gameObject.AddComponent<BoxCollider>();
            powerUps._dragDropPowerupTargets[i] = target;
        }
        foreach (ItemType powerup in new[] { ItemType.PowerupFireball, ItemType.PowerupMagnet, ItemType.PowerupInvincibilityShield, ItemType.PowerupBomb })
        {
            DragDropPowerupItem item = Add<DragDropPowerupItem>(powerUps.gameObject, powerup.ToString());
            item._parentMenuPage = powerUps;
            item._powerup = powerup;
            item.gameObject.AddComponent<BoxCollider>();
        }
        Buttons(powerUps, "ButtonHide_Click");

        MenuPageMainSetup setupDialog = Page<MenuPageMainSetup>("MatchSetupDialog");
        // The dialog and the scroll page below both point at the same three panel instances.
        setupDialog._panelWeapons = weapons;
        setupDialog._panelGameMode = gameMode;
        setupDialog._panelPowerUps = powerUps;
        Buttons(setupDialog, "ButtonWeapons_Click", "ButtonGameMode_Click", "ButtonPowerUps_Click", "ButtonPlay_Click", "ButtonHide_Click");
        PowerupIcons(setupDialog._iconPowerups);
        references.Add(Reference("MatchSetupDialog", setupDialog));

        MenuPageScrollMatchSetup matchSetup = Page<MenuPageScrollMatchSetup>("MatchSetup");
        matchSetup._panelWeapons = weapons;
        matchSetup._panelGameMode = gameMode;
        matchSetup._panelPowerUps = powerUps;
        Buttons(matchSetup, "ButtonWeapons_Click", "ButtonGameMode_Click", "ButtonPowerUps_Click", "ButtonPlay_Click", "ButtonHome_Click", "ButtonStore_Click");
        PowerupIcons(matchSetup._iconPowerups);
        references.Add(Reference("MatchSetup", matchSetup, toolbars));

        MenuPageMessageBox messageBox = Page<MenuPageMessageBox>("MessageBox");
        // The message box buttons are Transforms, so the MenuPageButton goes on their objects, and
        // Configure gives each a collider.
        Configure(messageBox._buttonPositive.gameObject.AddComponent<MenuPageButton>(), "PositiveButton_OnClick");
        Configure(messageBox._buttonNegative.gameObject.AddComponent<MenuPageButton>(), "NegativeButton_OnClick");
        // The buttons move under the container and each label under its button, so moving the
        // container moves all of them.
        messageBox._buttonPositive.parent = messageBox._containerButtons;
        messageBox._buttonNegative.parent = messageBox._containerButtons;
        messageBox._labelButtonPositive.transform.parent = messageBox._buttonPositive;
        messageBox._labelButtonNegative.transform.parent = messageBox._buttonNegative;
        // The message box and the notification get no page reference. They reach the game only
        // through the inactive singleton manager.
        inactiveSingletons.Add(messageBox);

        MenuPageNotificationWindow notification = Page<MenuPageNotificationWindow>("Notification");
        inactiveSingletons.Add(notification);

        // Pages from other areas are looked up by class name, and missing ones are skipped. Only
        // Store gets the toolbars and becomes an inactive singleton.
        foreach (string[] page in new[] { new[] { "Store", "MenuPageScrollStore" }, new[] { "Leaderboard", "MenuPageScrollLeaderboard" }, new[] { "GameOverLeaderboard", "MenuPageScrollGameOverLeaderboard" } })
        {
            MenuPage extra = (MenuPage)AddPage(page[0], page[1]);
            if (extra == null) continue;
            references.Add(Reference(page[0], extra, page[0] == "Store" ? toolbars : new MenuPageToolbar[0]));
            if (page[0] == "Store") inactiveSingletons.Add(extra);
        }

        GameObject managers = new GameObject("MenuPageManager");
        // ToArray copies the lists, so anything added to them after this point would not reach the
        // managers.
        managers.AddComponent<MenuPageManager>()._menuPageReferences = references.ToArray();
        new GameObject("InactiveSingletonMonoBehaviorManager").AddComponent<InactiveSingletonMonoBehaviorManager>()._instances = inactiveSingletons.ToArray();
        new GameObject("GameStatus").AddComponent<GameStatus>();
        new GameObject("PerformanceManager").AddComponent<PerformanceManager>();
    }

    // The HUD's three powerup buttons: round hit areas on one panel at the bottom centre, and the animations the controller plays
    // (HideAll/ShowAll fade the panel, HideN fades button N; reversed they show again).
    static void PowerupButtons(PowerupButtonController controller)
    {
        // The child animator that Make created is destroyed. The field is then pointed at a
        // GoAnimator on the controller's own object.
        UnityEngine.Object.DestroyImmediate(controller._goAnimator.gameObject);
        controller._goAnimator = controller.GetComponent<GoAnimator>();
        // A single panel serves all three buttons. Each button's own Make-built panel object is
        // destroyed and replaced by it, so fading its alpha in HideAll and ShowAll reaches every
        // button.
        UIPanel panel = controller.gameObject.AddComponent<UIPanel>();
        TapInputButton[] buttons = { controller._buttonPowerup1, controller._buttonPowerup2, controller._buttonPowerup3 };
        List<GoAnimationConfigurationCollection> animations = new List<GoAnimationConfigurationCollection>
        {
            Fade("HideAll", panel, "alpha", 0f), Fade("ShowAll", panel, "alpha", 1f),
        };
        for (int i = 0; i < 3; i++)
        {
            UnityEngine.Object.DestroyImmediate(buttons[i]._uiPanel.gameObject);
            buttons[i]._uiPanel = panel;
            buttons[i]._radius = 60f;
            buttons[i]._iconMaxDimensions = new Vector2(80f, 80f);
            // x = (i - 1) * 150 places the buttons at -150, 0 and 150, all at y -280.
            buttons[i]._background.transform.localPosition = new Vector3((i - 1) * 150f, -280f, 0f);
            // Hide1 to Hide3 fade each button's own Alpha property to 0.
            animations.Add(Fade("Hide" + (i + 1), buttons[i], "Alpha", 0f));
        }
        controller._goAnimator._animations = animations.ToArray();
        // the activation hint shows on a HUD panel: under the prefab's own (off-scene) panel it is disabled, destroys itself
        // at once and its bullet time is never undone
        controller._hintDisplayPrefab._hintPanel = Child(controller.gameObject, "hintPanel").AddComponent<UIPanel>();
        controller._hintDisplayPrefab.gameObject.SetActive(false); // a copy wakes (and localizes its label) once Show has set the text
    }

    // The preloaded-powerup icons of a setup button: three icons and a placement for 0 (the default icon) to 3 powerups.
    static void PowerupIcons(ButtonPowerupIcons icons)
    {
        icons._icons = new UISprite[3];
        for (int i = 0; i < 3; i++)
        {
            icons._icons[i] = Child(icons.gameObject, "Icon" + (i + 1)).AddComponent<UISprite>();
            icons._icons[i].atlas = s_atlas;
        }
        icons._iconPlacementConfigurations = new ButtonPowerupIcons.IconPlacementConfiguration[4];
        for (int n = 0; n < 4; n++)
        {
            // n = 0 still gets one position, for the default icon. The array lengths are therefore
            // 1, 1, 2 and 3.
            Vector3[] positions = new Vector3[Math.Max(1, n)];
            // Icons are centred on x = 0, 40 units apart: three icons sit at -40, 0 and 40, two at
            // -20 and 20. Each icon's z is its index.
            for (int i = 0; i < positions.Length; i++) positions[i] = new Vector3((i - (positions.Length - 1) / 2f) * 40f, 0f, i);
            icons._iconPlacementConfigurations[n] = new ButtonPowerupIcons.IconPlacementConfiguration { _iconMaxScale = new Vector2(48f, 48f), _iconPositions = positions };
        }
    }

    static GoAnimationConfigurationCollection Fade(string name, UnityEngine.Object target, string property, float value)
    {
        // A one-step animation that sets a float property of the target. The value travels in the
        // x component of _vector, and the other three components stay 0.
        GoAnimationConfigurationCollection animation = new GoAnimationConfigurationCollection(name, null);
        animation._configurations = new[] { new GoAnimationConfiguration { _animationType = GoAnimationType.FloatProperty, _propertyTarget = target, _propertyName = property, _vector = new Vector4(value, 0f, 0f, 0f) } };
        return animation;
    }

    static MenuPageManager.MenuPageReference Reference(string name, MenuPage page, MenuPageToolbar[] toolbars = null)
    {
        // Every field is filled so none is null: no required atlases, an empty music track name,
        // and an empty toolbar array when none is given.
        MenuPageManager.MenuPageReference reference = new MenuPageManager.MenuPageReference();
        reference._name = name;
        reference._reference = page;
        reference._requiredAtlasNames = new string[0];
        reference._musicTrackName = "";
        reference._toolbars = toolbars ?? new MenuPageToolbar[0];
        return reference;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        // The child takes its parent's layer, so everything under the UI camera stays on the
        // camera's layer.
        go.layer = parent.layer;
        return go;
    }

    // A page: an inactive child of the UI camera with a panel, its fields filled as the inspector does.
    static T Page<T>(string name) where T : MenuPage
    {
        return (T)AddPage(name, typeof(T).Name);
    }

    static Component AddPage(string name, string typeName)
    {
        // The type is looked up by name in GameAssembly. A page class that is not compiled in is
        // logged and yields null instead of a failure.
        Type type = GameAssembly.GetType(typeName);
        if (type == null)
        {
            Console.WriteLine("Scenes: " + typeName + " is not in the build, the page " + name + " is left out");
            return null;
        }
        GameObject go = Child(s_uiCamera, name);
        // The object is made inactive before the page component is added. Its Awake and OnEnable
        // therefore wait until the page is shown, by which time Wire has filled its fields.
        go.SetActive(false);
        go.AddComponent<UIPanel>();
        Component page = go.AddComponent(type);
        // Pages are wired at depth 0, while widgets and added children start at 1.
        Wire(page, 0);
        return page;
    }

    static void AddWidget(GameObject parent, string typeName)
    {
        Type type = GameAssembly.GetType(typeName);
        if (type == null) { Console.WriteLine("Scenes: " + typeName + " is not in the build, the widget is left out"); return; }
        Wire(Child(parent, typeName).AddComponent(type), 1);
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        T component = Child(parent, name).AddComponent<T>();
        Wire(component, 1);
        return component;
    }

    // One button a handler, named after the handler without its suffix: ButtonStore_Click -> ButtonStore.
    static void Buttons(MenuPage page, params string[] handlers)
    {
        foreach (string handler in handlers)
        {
            GameObject go = Child(page.gameObject, handler.Substring(0, handler.IndexOf('_')));
            go.AddComponent<BoxCollider>();
            Configure(go.AddComponent<MenuPageButton>(), handler)._parentMenuPage = page;
        }
    }

    static T Configure<T>(T button, string handler) where T : MenuPageButton
    {
        // A null handler becomes "", so the field is never null. The button comes back with its
        // own type, which allows chained assignments.
        button._onClickFunctionName = handler ?? "";
        if (button.GetComponent<Collider>() == null) button.gameObject.AddComponent<BoxCollider>();
        return button;
    }

    static void Tabs(MenuPageScrollableTabbed page, string defaultTab, params string[] names)
    {
        page._defaultTab = defaultTab;
        page._tabs = new MenuPageScrollableTabbed.TabConfiguration[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            MenuPageScrollableTabbed.TabConfiguration tab = new MenuPageScrollableTabbed.TabConfiguration();
            tab._name = names[i];
            // The title key is the upper-cased name, e.g. "Stats" becomes "MENU_TAB_STATS".
            tab._titleKey = "MENU_TAB_" + names[i].ToUpper();
            // Each tab's content is a child of the draggable scroll panel, named "Tab" plus the
            // tab name.
            tab._content = Child(page._draggableScrollPanel.gameObject, "Tab" + names[i]);
            page._tabs[i] = tab;
        }
        page._tabButtonPrefab.gameObject.AddComponent<BoxCollider>();
        // The prefab's clicks call ChangeTab. Its ButtonContextName renames each copy after the
        // tab it shows.
        page._tabButtonPrefab._onClickFunctionName = "ChangeTab";
        page._tabButtonPrefab.gameObject.AddComponent<ButtonContextName>();
        Configure(page._tabBackButton, "ButtonBack_Click");
        Configure(page._tabHomeButton, "ButtonHome_Click");
    }

    static void Tiles<T>(MenuPageSetupAbstractTilePanel panel, params ItemType[] items) where T : TileItem
    {
        panel._items = items;
        panel._tiles = new TileItem[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            GameObject go = Child(panel.gameObject, items[i].ToString());
            MenuPageButton button = go.AddComponent<MenuPageButton>();
            button._onClickFunctionName = "ButtonItem_Click";
            button._parentMenuPage = panel;
            go.AddComponent<BoxCollider>();
            go.AddComponent<GoAnimator>();
            go.AddComponent<ButtonContextName>();
            T tile = go.AddComponent<T>();
            // Wire sees the tile's button, animator and collider fields empty and makes a child
            // object for each.
            Wire(tile, 1);
            // the tile's button, animator and collider are its own: not the children Wire made for them
            foreach (string name in new[] { "_button", "_animator", "_boxCollider" })
            {
                // These are private fields declared on TileItem, so reflection reads them. The
                // children that Wire made are destroyed, and each field gets the component of its
                // type that was added to the tile's own object above.
                FieldInfo field = typeof(TileItem).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                UnityEngine.Object.DestroyImmediate(((Component)field.GetValue(tile)).gameObject);
                field.SetValue(tile, go.GetComponent(field.FieldType));
            }
            panel._tiles[i] = tile;
        }
        panel._tileCentered = panel._tiles[0];
    }

    // Fills a component's inspector fields as a scene file would: strings, arrays, lists and serializable classes get their
    // serialized defaults; empty references to widgets and other components get a child object (a prefab for "...Prefab" fields)
    // carrying them, itself filled in turn. The UI root, camera and pages are shared, never made again.
    static void Wire(Component component, int depth)
    {
        Type type = component.GetType();
        // Only game types and UISlider are filled. Any other component is left exactly as
        // AddComponent made it.
        bool game = type.Assembly == GameAssembly || type == typeof(UISlider);
        // The loop walks up the base classes and stops at MonoBehaviour. DeclaredOnly makes each
        // field visited once, at the class that declares it.
        for (Type t = type; game && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Unity's serialization rule: a field counts if it is public or marked
                // [SerializeField], and NonSerialized and readonly fields are skipped.
                if (!field.IsPublic && field.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                if (field.IsNotSerialized || field.IsInitOnly) continue;
                object value = field.GetValue(component);
                Type ft = field.FieldType;
                if (ft == typeof(string)) { if (value == null) field.SetValue(component, ""); }
                else if (ft.IsArray) { if (value == null) field.SetValue(component, Array.CreateInstance(ft.GetElementType(), 0)); }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { if (value == null) field.SetValue(component, Activator.CreateInstance(ft)); }
                else if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                {
                    // References already set are kept. At depth above 3 nothing new is made: a
                    // page at 0 gets children wired at 1, 2, 3 and 4, and a component wired at
                    // depth 4 only gets its strings and collections.
                    if ((value as UnityEngine.Object) != null || depth > 3) continue;
                    object made = Make(component, field, depth);
                    if (made != null) field.SetValue(component, made);
                }
                else if (value == null && ft.IsClass && ft.Assembly == GameAssembly && !typeof(Delegate).IsAssignableFrom(ft) && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(component, Activator.CreateInstance(ft));
            }
        }
    }

    static object Make(Component owner, FieldInfo field, int depth)
    {
        Type ft = field.FieldType;
        // MenuPage's _panel and _goAnimator and UIAlign's _parent stay null.
        if ((field.DeclaringType == typeof(MenuPage) && (field.Name == "_panel" || field.Name == "_goAnimator")) || (field.DeclaringType == typeof(UIAlign) && field.Name == "_parent"))
            return null;
        // The root and the camera are shared and never made again.
        if (ft == typeof(UIRoot)) return s_uiRoot.GetComponent<UIRoot>();
        if (ft == typeof(Camera)) return s_uiCamera.GetComponent<Camera>();
        if (ft == typeof(UICamera)) return s_uiCamera.GetComponent<UICamera>();
        // Pages, atlases and fonts are never made here. BuildMenus links pages itself, and Make
        // gives the atlas and font to each sprite and label it creates.
        if (typeof(MenuPage).IsAssignableFrom(ft) || ft == typeof(UIAtlas) || ft == typeof(UIFont)) return null;
        // Only GameObject and concrete component types are made. Collider is the one abstract type
        // allowed, and it is made as a BoxCollider.
        if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract && ft != typeof(Collider))) return null;
        // The object name is the field name without its leading underscores, e.g. _labelScore
        // becomes labelScore. Fields ending in "Prefab" come from Prefab.Create instead of being
        // children of the owner.
        string name = field.Name.TrimStart('_');
        GameObject go = field.Name.EndsWith("Prefab") ? Prefab.Create(name) : Child(owner.gameObject, name);
        if (ft == typeof(GameObject)) return go;
        if (ft == typeof(Transform)) return go.transform;
        Component made = go.AddComponent(ft == typeof(Collider) ? typeof(BoxCollider) : ft);
        if (made is UISprite) ((UISprite)made).atlas = s_atlas;
        if (made is UILabel) ((UILabel)made).font = s_font;
        // The new component is filled in turn, one level deeper.
        Wire(made, depth + 1);
        return made;
    }
}

// Names its button after the button's context whenever it shows (a tab button after its tab, a setup tile after the item it holds
// then), so that a click by path reaches what the button shows.
public class ButtonContextName : MonoBehaviour
{
    void OnEnable()
    {
        // OnEnable runs each time the object is activated, so the name follows the button's
        // current Context. A null context leaves the name as it was.
        object context = GetComponent<MenuPageButton>().Context;
        if (context != null) name = context.ToString();
    }
}
