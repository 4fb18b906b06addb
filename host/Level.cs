// The host's scene LEVEL_Combined (build index 4) and the prefabs it loads: the map and its tile
// prefabs with the item models, the side, action and task panels, the clock, the pop-ups and the
// managers, as the level's scripts find and bind them (../shared/notes/A.md, B.md, C.md).
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Make;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Order matters: item models are built in this order and passed to TileController as
        /// prefabs. The editor's toggles and client dropdown use the same list; Animals marks the
        /// items that get a Poo node and an AudioSource.
        /// </summary>
        static readonly string[] ItemNames = { "wheat", "appletree", "waterflower", "cow", "chicken", "vegefish", "milk", "poo" };
        static readonly string[] Animals = { "cow", "chicken", "vegefish" };

        /// <summary>
        /// The calls are ordered by lookup. Extras needs the WeatherManager, SidePanel content,
        /// action panel and CanvasPortrait, the last of which Tutorial creates. Tutorial needs
        /// SidePanel, TaskPanel and the action panel, and PopUps needs the clock.
        /// </summary>
        static void Level()
        {
            // Started directly, the scene plays the first level, as its GameManager is set.
            Managers(0, 0);
            MainCamera().gameObject.AddComponent<CameraMoveAndZoom>();
            var canvas = Canvas();
            var canvasRect = (RectTransform)canvas;
            // The canvas is sized to the screen and centered; a 1080 by 1920 screen puts it at
            // (540, 960, 0).
            canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            canvas.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

            Go("ShovelManager").AddComponent<ShovelManager>();
            Go("TimeCounter").AddComponent<TimeCounter>();
            Go("PauseHandler").AddComponent<PauseHandler>();
            Add<WeatherManager>(Go("WeatherManager"), ("BgColorMaterial", new Material("BgColor")), ("bgChangeColorSpeed", 0.1f));

            var map = Go("Map");
            map.AddComponent<MapManager>();
            // Tiles is an empty parent under Map; RegisterTilePrefabs then makes the tile prefabs
            // loadable by path.
            Go("Tiles", map.transform);
            RegisterTilePrefabs();

            Cursor(canvas);
            var clock = Clock(canvas);
            SidePanel(canvas);
            var actions = ActionPanel(canvas);
            ActionDesc(canvas);
            TaskPanel(canvas);
            Indicator(canvas);
            PopUps(canvas, clock);
            Fade(canvas);
            Tutorial(canvas, actions);
            Extras(canvas, actions);
        }

        static void Extras(Transform canvas, Transform actions)
        {
            Text("LevelText", canvas).gameObject.AddComponent<LevelText>();
            var editor = Button("BtnEditor", canvas);
            Text("Text", editor.transform, "Editor");
            // JumpToEditor sits on the button itself, and its OpenEditor is the click listener.
            editor.onClick.AddPersistentListener(editor.gameObject.AddComponent<JumpToEditor>(), "OpenEditor");

            var pause = Go("Pause", canvas);
            var background = Button("Background", pause.transform);
            // A clear full-area button behind the pause panel; the sound panel is built with the
            // false flag and shows the music and sound sliders.
            background.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            var panel = Go("MUISCANDSOUND", pause.transform, false);
            var music = Go("MusicSlider", panel.transform).AddComponent<Slider>();
            var sound = Go("SoundSlider", panel.transform).AddComponent<Slider>();
            Add<SoundSettingDisplay>(panel, ("musicSlider", music), ("soundSlider", sound));
            var button = Button("BtnPause", pause.transform);
            Image(Go("ImgPlay", button.transform), "play");
            Text("Text", button.transform);
            pause.AddComponent<PauseDisplay>();

            var season = Go("SeasonChange", canvas);
            season.AddComponent<Animation>();
            var text = Go("SeasonText", season.transform);
            // Both season texts start at alpha 0. SeasonChangeAnim finds the WeatherManager Level
            // created earlier, and gets SeasonText's transform rather than its inner TextMeshPro.
            text.AddComponent<CanvasGroup>().alpha = 0;
            Go("Text", text.transform).AddComponent<TextMeshProUGUI>();
            var coming = Go("SeasonComing", season.transform);
            var comingGroup = coming.AddComponent<CanvasGroup>();
            comingGroup.alpha = 0;
            var comingText = Go("Text", coming.transform).AddComponent<TextMeshProUGUI>();
            Add<SeasonChangeAnim>(season, ("text", text.transform), ("playSpeed", 1f), ("seasonComingCanvasGroup", comingGroup),
                ("tMProSeasonComing", comingText), ("weatherManager", Object.FindObjectOfType<WeatherManager>()));

            // CanvasPortrait comes from Tutorial, and SidePanel/Viewport/Content from SidePanel,
            // so both must run before Extras.
            var hands = Go("Hands", canvas.Find("CanvasPortrait"));
            var left = Go("LeftHand", hands.transform).AddComponent<Toggle>();
            var right = Go("RightHand", hands.transform).AddComponent<Toggle>();
            Add<RightHandLeftHandHelper>(hands, ("leftHandToggle", left), ("rightHandToggle", right), ("rtActionPlanel", (RectTransform)actions),
                ("rtSeedContent", (RectTransform)canvas.Find("SidePanel/Viewport/Content")), ("rtAccelerate", (RectTransform)actions.Find("Accelerate")),
                ("isPortrait", true));
        }

        static void Cursor(Transform canvas)
        {
            // Cursor elements: an icon, a count, a "no" mark and a tip background, the last two at
            // alpha 0 until shown.
            var cursor = Go("Cursor", canvas);
            Image(Go("Icon", cursor.transform));
            Go("Num", cursor.transform).AddComponent<TextMeshProUGUI>();
            Image(Go("No", cursor.transform), "no").color = new Color(1, 1, 1, 0);
            var tip = Image(Go("TipBg", cursor.transform));
            tip.color = new Color(0, 0, 0, 0);
            Go("TipText", tip.transform).AddComponent<TextMeshProUGUI>();
            Placeholders(cursor.AddComponent<ControlManager>());
        }

        static ClockDisplay Clock(Transform canvas)
        {
            var clock = Go("Clock", canvas);
            // Three Filled rings, Ring1 to Ring3, on the "ring" sprite; WeatherDisplay gets them
            // with four colors, one more than the rings.
            var rings = Enumerable.Range(1, 3).Select(i =>
            {
                var ring = Image(Go("Ring" + i, clock.transform), "ring");
                ring.type = UnityEngine.UI.Image.Type.Filled;
                return ring;
            }).ToArray();
            var colors = new[] { new Color(0.5f, 0.9f, 0.4f), new Color(1, 0.8f, 0.2f), new Color(0.9f, 0.5f, 0.2f), new Color(0.8f, 0.9f, 1) };
            Placeholders(Add<WeatherDisplay>(clock, ("masks", rings), ("colorsets", colors)));
            // The returned ClockDisplay is passed on to PopUpWindows as clockDisplay.
            return clock.AddComponent<ClockDisplay>();
        }

        static void SidePanel(Transform canvas)
        {
            // ProductSlot is nested into the SideSlot template via preProductSlot, and every side
            // slot is marked isSeed.
            var product = Prefab("ProductSlot", go =>
            {
                Image(go, "product_slot");
                var icon = Image(Go("Icon", go.transform));
                var num = Go("Num", go.transform).AddComponent<TextMeshProUGUI>();
                Add<ProductSlotController>(go, ("icon", icon), ("iconNumText", num));
            });
            var slot = Prefab("SideSlot", go =>
            {
                Image(go, "slot");
                Image(Go("Icon", go.transform));
                Go("Num", go.transform).AddComponent<TextMeshProUGUI>();
                var side = Add<SideSlotController>(go, ("preProductSlot", product), ("isSeed", true));
                Placeholders(side);
            });
            var panel = Go("SidePanel", canvas, new Vector3(-400, -700, 0));
            panel.AddComponent<ScrollRect>();
            // The Viewport/Content path is the one Extras looks up for the right- and left-hand
            // layout.
            Go("Content", Go("Viewport", panel.transform).transform).AddComponent<GridLayoutGroup>();
            Add<SidePanelController>(panel, ("sideSlotPrefab", slot));
        }

        static Transform ActionPanel(Transform canvas)
        {
            var panel = Go("ActionPanel", canvas, new Vector3(450, -500, 0));
            panel.AddComponent<VerticalLayoutGroup>();
            panel.AddComponent<ActionPanelController>();
            // Sprites follow the slot name, so Shovel uses "btn_Shovel" and "icon_Shovel"; the
            // controller is added later, by Finish.
            ActionSlot panelSlot(string name, GameAction action)
            {
                var go = Go(name, panel.transform);
                Image(go, "btn_" + name);
                Image(Go("Icon", go.transform), "icon_" + name);
                return new ActionSlot(go, action);
            }
            var shovel = panelSlot("Shovel", GameAction.Shovel);
            // Shovel's Loading fill starts at 0, so it is empty; it and Poo's count "3" are added
            // before Finish attaches the controller.
            var loading = Image(Go("Loading", shovel.Go.transform));
            loading.type = UnityEngine.UI.Image.Type.Filled;
            loading.fillAmount = 0;
            shovel.Finish();
            shovel.Go.AddComponent<ShovelDisplay>();
            var poo = panelSlot("Poo", GameAction.Poo);
            Go("PooNum", poo.Go.transform).AddComponent<TextMeshProUGUI>().text = "3";
            poo.Finish();
            panelSlot("Harvest", GameAction.Harvest).Finish();

            var accelerate = Go("Accelerate", panel.transform);
            Image(accelerate, "speed_normal");
            Go("Particle", accelerate.transform).AddComponent<ParticleSystem>();
            var button = accelerate.AddComponent<Button>();
            // Highlighted shows "speed_double" and disabled shows "speed_normal", the same sprite
            // as the base image.
            button.spriteState = new SpriteState { highlightedSprite = new Sprite("speed_double"), disabledSprite = new Sprite("speed_normal") };
            var controller = accelerate.AddComponent<AcceleratorButtonController>();
            button.onClick.AddPersistentListener(controller, "onAccelerateButtonPressed");
            // The caller uses this transform to find Accelerate and to lay out the hands and
            // tutorial.
            return panel.transform;
        }

        /// <summary>
        /// Keeps a slot's object and action until Finish, so extra children can be added before
        /// ActionSlotController exists.
        /// </summary>
        class ActionSlot
        {
            public readonly GameObject Go;
            readonly GameAction action;
            public ActionSlot(GameObject go, GameAction action) { Go = go; this.action = action; }
            public void Finish() => Placeholders(Add<ActionSlotController>(Go, ("actionName", action)));
        }

        static void ActionDesc(Transform canvas)
        {
            var desc = Go("ActionDesc", canvas, new Vector3(0, -450, 0));
            // The description background starts at alpha 0.
            Image(desc).color = new Color(0, 0, 0, 0);
            Go("ActionDescText", desc.transform).AddComponent<TextMeshProUGUI>();
            desc.AddComponent<ActionDescController>();
        }

        static void TaskPanel(Transform canvas)
        {
            var demand = Prefab("DemandSlot", go =>
            {
                var icon = Image(Go("Icon", go.transform));
                var num = Text("Num", go.transform);
                Add<SingleDemandSlotController>(go, ("imgIcon", icon), ("textNum", num));
            });
            // Each client card nests DemandSlot templates. Its imgBg is the Orders image, which
            // carries the vertical layout, and imgLargeBg is the Background.
            var card = Prefab("ClientSlot", go =>
            {
                var large = Image(Go("Background", go.transform));
                var profile = Image(Go("Profile", go.transform));
                var name = Text("Name", go.transform);
                var orders = Image(Go("Orders", go.transform));
                orders.gameObject.AddComponent<VerticalLayoutGroup>();
                var deliver = Button("BtnDeliver", go.transform);
                Add<ClientSlotController>(go, ("preDemandSlot", demand), ("textName", name), ("imgProfile", profile),
                    ("imgBg", orders), ("imgLargeBg", large), ("btnDeliver", deliver));
            });
            // The card is registered at "UI/ClientSlotController" and not placed in the scene;
            // TaskPanel has only the empty BuyerDisplayNode row.
            Resources.Register("UI/ClientSlotController", card);

            var panel = Go("TaskPanel", canvas, new Vector3(0, 700, 0));
            var node = Go("BuyerDisplayNode", panel.transform);
            node.AddComponent<HorizontalLayoutGroup>();
            panel.AddComponent<TaskPanelController>();
        }

        static void Indicator(Transform canvas)
        {
            var indicator = Prefab("Indicate", go =>
            {
                Image(go, "indicate_bg");
                Image(Go("Seed", go.transform));
            });
            // The indicator controller receives the Indicate template with its background and Seed
            // image.
            Add<IndicateController>(Go("Indicator", canvas, new Vector3(-400, 500, 0)), ("_prefab", indicator));
        }

        static void PopUps(Transform canvas, ClockDisplay clock)
        {
            var root = Go("PopUpWindows", canvas);
            // GameOver is built with the false flag. Its buttons map left, middle and right to
            // next level, replay and back.
            var gameOver = Go("GameOver", root.transform, false);
            var question = Text("Question", gameOver.transform);
            var next = Button("BtnNext", gameOver.transform);
            Text("Text", next.transform, "Next level");
            var replay = Button("BtnReplay", gameOver.transform);
            Text("Text", replay.transform, "Replay");
            var back = Button("BtnBack", gameOver.transform);
            Text("Text", back.transform, "Back to level select");
            var stars = Go("Stars", gameOver.transform);
            var row = Go("StarRow", gameOver.transform, new Vector3(0, 200, 0));
            var positions = new Transform[3];
            for (int i = 0; i < 3; i++)
            {
                Image(Go("Star" + (i + 1), stars.transform), "star");
                // Stars go in Stars, and their target points go in StarRow 200 units up at x = (i
                // - 1) * 120, that is -120, 0 and 120.
                positions[i] = Go("StarPos" + (i + 1), row.transform, new Vector3((i - 1) * 120, 0, 0)).transform;
            }
            var cancelDig = Go("CancelDig", root.transform, false);
            Text("Text", cancelDig.transform, "Stop digging?");
            var popUps = Add<PopUpWindows>(root, ("txtQuestion", question), ("btnLeft", next), ("btnMiddle", replay), ("btnRight", back),
                ("gameoverNode", gameOver), ("cancelDigNode", cancelDig), ("StarNode", stars), ("clockDisplay", clock), ("nodePos", positions));
            // Yes and No are wired after PopUpWindows exists, because their clicks call its
            // methods.
            Button("BtnYes", cancelDig.transform, popUps, "YesOnClick");
            Button("BtnNo", cancelDig.transform, popUps, "NoOnClick");
        }

        static void Tutorial(Transform canvas, Transform actions)
        {
            var mask = Go("TutorialMask", canvas);
            mask.AddComponent<ImageRaycast>();
            var maskTexture = Go("MaskTexture", mask.transform);
            // A blank 128 by 128 texture for the tutorial mask, edited through Texture2DOP; the
            // hand starts inactive.
            maskTexture.AddComponent<RawImage>().texture = new Texture2D(128, 128);
            maskTexture.AddComponent<Texture2DOP>();
            var hand = Go("TutorialHand", canvas);
            Image(Go("Hand", hand.transform), "hand");
            Image(Go("PressedIndication", hand.transform), "pressed");
            Go("Line", hand.transform).AddComponent<LineRenderer>();
            hand.SetActive(false);

            var portrait = Go("CanvasPortrait", canvas);
            var landscape = Go("CanvasLandscape", canvas, false);
            var manager = Go("TutorialManager");
            var handler = Add<CanvasHandler>(manager, ("portraitCanvas", portrait), ("landscapeCanvas", landscape), ("isAutoHandle", true));
            // Both orientations share one array of six transforms in this order, so SidePanel and
            // TaskPanel must already exist for Find to return them.
            var ui = new[] { canvas.Find("SidePanel"), canvas.Find("TaskPanel"), actions, mask.transform, hand.transform, actions.Find("Accelerate") };
            var finder = Add<UIElementsFinder>(manager, ("PortraitUITransforms", ui), ("LandscapeUITransforms", ui), ("canvasHandler", handler));
            Add<TutorialController>(manager, ("uIElementsFinder", finder));
        }

        /// <summary>
        /// Builds the shared parts once, so every tile prefab refers to the same health bar,
        /// effects, status icons and item models.
        /// </summary>
        static void RegisterTilePrefabs()
        {
            var healthBar = Prefab("HealthBarCanvas", go =>
            {
                go.AddComponent<Canvas>();
                Image bar(string name)
                {
                    var img = Image(Go(name, go.transform), name);
                    img.type = UnityEngine.UI.Image.Type.Filled;
                    return img;
                }
                Add<HealthBarController>(go, ("imgBackground", bar("Background")), ("imgFeedBar", bar("FeedBar")),
                    ("imgGrowBar", bar("GrowBar")), ("imgHungryBar", bar("HungryBar")));
            });
            GameObject Vfx(string name) => Prefab(name, go => Go("Particles", go.transform).AddComponent<ParticleSystem>());
            // TilePrefab reads these by index: 0 heart, 1 dust, 2 soil, 3 angry.
            var vfx = new[] { Vfx("HeartVfx"), Vfx("DustVfx"), Vfx("SoilVfx"), Vfx("AngryVfx") };
            var icons = Prefab("StatusIcons", go =>
            {
                go.AddComponent<Canvas>();
                foreach (var status in new[] { "hungry", "ready", "normal", "poo", "die", "feed" })
                {
                    // Six status children, each built with the false flag, each with its "status_"
                    // sprite and a StatusUIHandler.
                    var icon = Go(status, go.transform, false);
                    Image(icon, "status_" + status);
                    icon.AddComponent<StatusUIHandler>();
                }
            });
            var models = ItemNames.Select(n => ItemModel(n, icons)).ToArray();

            foreach (var (path, type) in new[] { ("grass", TileType.Grass), ("grass2", TileType.Grass2), ("pool", TileType.Pool), ("rock", TileType.Rock) })
                Resources.Register("Prefabs/Tiles/" + path, TilePrefab(path, type, healthBar, vfx, models));
        }

        static GameObject TilePrefab(string name, TileType type, GameObject healthBar, GameObject[] vfx, GameObject[] models)
            => Prefab(name, go =>
            {
                // Three ground meshes go under Tile_Status. Only Rock gets a rock mesh under
                // Tile_Item, and the shovel has a clear sprite and a progress bar built with the
                // false flag.
                var status = Go("Tile_Status", go.transform);
                foreach (var ground in new[] { "Tile_Grass_Green", "Tile_Grass_Yellow", "Tile_Grass_Grey" })
                    Go(ground, status.transform).AddComponent<MeshRenderer>();
                var items = Go("Tile_Item", go.transform);
                if (type == TileType.Rock) Go("rock", items.transform).AddComponent<MeshRenderer>();
                var action = Go("Action_Status", go.transform);
                var shovel = Go("Shovel", action.transform);
                shovel.AddComponent<Animator>();
                shovel.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
                var bar = Go("Shovelbar Canvas", shovel.transform, false);
                bar.AddComponent<Canvas>();
                var slider = Go("Slider", bar.transform);
                slider.AddComponent<Slider>();
                slider.AddComponent<ShovelProgressBar>();
                Go("UI_Selector", go.transform).AddComponent<MeshRenderer>();
                go.AddComponent<BoxCollider>();
                Add<TileController>(go, ("tileType", type), ("tileStatusNode", status.transform), ("preHealthBarCanvas", healthBar),
                    ("prefabs", models), ("preHeartVfx", vfx[0]), ("preDustVfx", vfx[1]), ("preSoilVfx", vfx[2]), ("preAngryVfx", vfx[3]));
            });

        static GameObject ItemModel(string name, GameObject icons)
            => Prefab(name, go =>
            {
                // Four stage meshes under prefabs. When the item info has a product, a separate
                // produce child with box1 and box2 is added.
                var stages = Go("prefabs", go.transform);
                foreach (var stage in new[] { "seed", "grown", "produce", "die" })
                    Go(stage, stages.transform).AddComponent<MeshRenderer>();
                var info = ItemBase.getItemInfo(name);
                if (info.product != null)
                {
                    var box = Go("box", Go("produce", go.transform).transform);
                    for (int i = 1; i <= 2; i++) Go("box" + i, box.transform).AddComponent<MeshRenderer>();
                }
                if (Animals.Contains(name))
                {
                    Go("poo", Go("Poo", go.transform).transform, false).AddComponent<MeshRenderer>();
                    go.AddComponent<AudioSource>();
                }
                // The template is deactivated before ItemController is added, so Unity does not
                // run that controller's Awake on the template.
                go.SetActive(false);
                Placeholders(Add<ItemController>(go, ("statusIconsCanvasPrefab", icons.transform)));
            });
    }
}
