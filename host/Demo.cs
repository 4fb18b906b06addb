// The host's scene Demo (build index 1), the older game: "Canvas" with DigitsManager, its texts,
// images and tool buttons, "TileGenerator" with the pre_tile template, "InputManager" with its
// highlights, the note, the date slider and the white pause overlay (../shared/notes/B.md, D.md).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Make;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the scene bottom-up. First come the managers and camera, then the canvas with
        /// DigitsManager, whose references are collected in one dictionary. Next come the note,
        /// date, white overlay and cancel-dig prompt, then InputManager's references. TileGenerator
        /// is created last, so it receives an InputManager whose fields are already set.
        /// </summary>
        static void Demo()
        {
            Managers();
            MainCamera();
            var canvasRoot = Canvas();
            canvasRoot.gameObject.AddComponent<SellHandler>();
            // DigitsManager sits on the canvas root beside SellHandler; SellHandler only gets its
            // inputManager near the end, once InputManager exists.
            var digits = canvasRoot.gameObject.AddComponent<DigitsManager>();
            // Both names refer to the same canvas Transform; the local helpers below capture this
            // one.
            var canvas = canvasRoot;

            // Local shorthands that parent new UI under the canvas; image keeps Image.Type.Simple
            // unless told otherwise, so only NextSeason is a Filled image.
            Text text(string name, string value = "0") => Text(name, canvas, value);
            Image image(string name, Image.Type type = UnityEngine.UI.Image.Type.Simple)
            {
                var img = Image(Go(name, canvas));
                img.type = type;
                return img;
            }
            // Created early because the fields dictionary, the RM_Harvest button and the Yes
            // button all reference it, while its own fields are set only after the highlights and
            // texts below exist.
            var input = Go("InputManager").AddComponent<InputManager>();
            // Each tool button gets a child Text starting at "0" and an ItemDragHandler whose
            // btnState is the ManipulationState that button applies.
            Button tool(string name, ManipulationState state)
            {
                var button = Button(name, canvas);
                Text("Text", button.transform, "0");
                Add<ItemDragHandler>(button.gameObject, ("btnState", state));
                return button;
            }
            // Keys are DigitsManager field names; nothing is assigned until the loop after the
            // note controller is added, so every value must exist by then.
            var fields = new Dictionary<string, object>
            {
                ["goals"] = new[]
                {
                    Goal(OldTileType.Ground, true, 4, OldTileType.vegefish, 1, "You won a fish!", "Dig the stone: make 4 plots of ground."),
                    Goal(OldTileType.vegefish, false, 2, OldTileType.wheat, 3, "", "Raise fish in the pond and feed them grass: get 2 fish."),
                    Goal(OldTileType.wheat, false, 8, OldTileType.wheat, 0, "", "Harvest 8 grass."),
                },
                ["imgCurrentSeason"] = image("CurrentSeason"),
                ["imgNextSeason"] = image("NextSeason", UnityEngine.UI.Image.Type.Filled),
                ["imgMask"] = image("Mask"),
                ["imgGoalCrop"] = image("GoalCrop"),
                ["imgGaining"] = image("Gaining"),
                ["txtGoal"] = text("Goal"),
                ["txtNow"] = text("Now"),
                ["txtGrassPrice"] = text("GrassPrice", "5"),
                ["txtFishPrice"] = text("FishPrice", "10"),
                ["txtPigPrice"] = text("PigPrice", "18"),
                ["inputManager"] = input,
                ["numGrass"] = 30,
            };
            // Each tuple is a field suffix, an object name and a state; ("Pig", "BtnPig", pig)
            // stores the button as btnPig and its child Text as txtPig.
            foreach (var (field, name, state) in new[]
            {
                ("Grass", "BtnGrass", ManipulationState.wheat), ("WaterGrass", "BtnWaterGrass", ManipulationState.waterflower),
                ("RedFish", "BtnRedFish", ManipulationState.meatfish), ("Manure", "BtnManure", ManipulationState.Manure),
                ("Fish", "BtnFish", ManipulationState.vegefish), ("Pig", "BtnPig", ManipulationState.pig),
                ("GrassSeed", "BtnGrassSeed", ManipulationState.wheatSeed), ("HyacinthSeed", "BtnHyacinthSeed", ManipulationState.waterflowerSeed),
                ("FishSeed", "BtnFishSeed", ManipulationState.vegefishSeed), ("RedFishSeed", "BtnRedFishSeed", ManipulationState.meatfishSeed),
                ("PigSeed", "BtnPigSeed", ManipulationState.pigSeed),
            })
            {
                var button = tool(name, state);
                fields["btn" + field] = button;
                fields["txt" + field] = button.GetComponentInChildren<Text>();
            }
            // The Shovel tool starts non-interactable and gets only a btn entry, no txt entry; the
            // Harvest tool BtnGet is kept in no field at all.
            var clear = tool("BtnClear", ManipulationState.Shovel);
            clear.interactable = false;
            fields["btnClear"] = clear;
            tool("BtnGet", ManipulationState.Harvest);
            Add<ReadMeButton>(Go("RM_Harvest", canvas), ("inputManager", input));

            // The note: a dimming mask with the note paper as child 0.
            var noteGo = Go("Note", canvas);
            // The dimming mask starts at alpha 0, so it is invisible until something changes its
            // color.
            Image(noteGo).color = new Color(0, 0, 0, 0);
            // The paper is placed 1200 units below the note's origin.
            var paper = Go("Paper", noteGo.transform, new Vector3(0, -1200, 0));
            // NoteController holds DigitsManager, and DigitsManager gets it back as
            // noteController, so the two refer to each other.
            var note = Add<NoteController>(noteGo, ("digitsManager", digits), ("imgCrop", Image(Go("Crop", paper.transform))),
                ("imgArea", Image(Go("Area", paper.transform))), ("textDesc", Text("Desc", paper.transform)),
                ("textNow", Text("Now", paper.transform)), ("textNeed", Text("Need", paper.transform)));
            fields["noteController"] = note;
            // One Set call per entry, in insertion order: goals, images, texts, prices,
            // inputManager, numGrass, the tool buttons and texts, btnClear and noteController.
            foreach (var (field, value) in fields) Set(digits, field, value);

            var date = Go("Date", canvas);
            // The date slider runs from its default minimum to 30; TimeManager's date text starts
            // empty.
            date.AddComponent<Slider>().maxValue = 30;
            Add<TimeManager>(date, ("txtDate", Text("DateText", date.transform, "")));
            // A white overlay at alpha 0, faded by FadeWhiteMask.
            var white = Image(Go("WhiteMask", canvas));
            white.color = new Color(1, 1, 1, 0);
            white.gameObject.AddComponent<FadeWhiteMask>();

            // The cancel-dig prompt: Yes stops the dig, both answers close it and go on.
            var popUp = Go("PopUp", canvas);
            // The prompt node is built with the false flag; both answers later call
            // SetActive(false) on it.
            var cancelDig = Go("CancelDig", popUp.transform, false);
            Text("Text", cancelDig.transform, "Stop digging?");
            // Button adds CancelDigging before the loop adds its listeners, and UnityEvent
            // persistent listeners run in the order added, so Yes cancels the dig, continues the
            // game, then hides the prompt.
            var yes = Button("BtnYes", cancelDig.transform, input, "CancelDigging");
            var no = Button("BtnNo", cancelDig.transform);
            foreach (var answer in new[] { yes, no })
            {
                answer.onClick.AddPersistentListener(digits, "ContinueGame");
                answer.onClick.AddPersistentListener(cancelDig, "SetActive", false);
            }
            // This PopUpWindows only gets cancelDigNode; InputManager receives it as popUpWindow.
            var popUps = Add<PopUpWindows>(popUp, ("cancelDigNode", cancelDig));

            SpriteRenderer sprite(string name, Transform parent) => Go(name, parent).AddComponent<SpriteRenderer>();
            // Eight highlights Highlight0 to Highlight7 under InputManager, each with a child
            // named Sprite; TileHighlight and the cursors get a null parent instead.
            for (int i = 0; i < 8; i++) sprite("Sprite", sprite("Highlight" + i, input.transform).transform);
            var highlight = sprite("TileHighlight", null);
            sprite("Sprite", highlight.transform);
            Set(input, "txtNumUsed", text("NumUsed", ""));
            Set(input, "txtActionIndicator", text("ActionIndicator", ""));
            // The field name textNodification is used exactly as the component declares it.
            Set(input, "textNodification", text("Notification", ""));
            Set(input, "digitsManager", digits);
            Set(input, "_thighlight", highlight.transform);
            Set(input, "spCurser", sprite("Cursor", null));
            Set(input, "spAutoCurser", sprite("AutoCursor", null));
            Set(input, "spShadeIndication", sprite("ShadeIndication", null));
            Set(input, "popUpWindow", popUps);
            Set(canvasRoot.GetComponent<SellHandler>(), "inputManager", input);

            var generator = Go("TileGenerator");
            // pre_tile is the template built by DemoTile.
            Add<TileGenerator>(generator, ("pre_tile", DemoTile()), ("inputManager", input));
        }

        /// <summary>
        /// Argument order is type, isArea, num, then the gain's type, num and text, then the goal
        /// text; the first goal asks for 4 Ground with isArea true and gives 1 vegefish with "You
        /// won a fish!".
        /// </summary>
        static DigitsManager.Goal Goal(OldTileType type, bool isArea, int num, OldTileType gain, int gainNum, string gainText, string text)
            => new DigitsManager.Goal { type = type, isArea = isArea, num = num, text = text, gain = new DigitsManager.Gain { type = gain, num = gainNum, text = gainText } };

        /// <summary>
        /// The tile template: Grow sits under Bars, with a SpriteMask on each, and Starve is tinted
        /// red (0.8, 0.2, 0.2). TileSimple receives the child renderers, a Manure template built
        /// anew on each call, and fixed RGB colors whose alpha defaults to 1.
        /// </summary>
        static GameObject DemoTile() => Prefab("pre_tile", go =>
        {
            SpriteRenderer sprite(string name, Transform parent) => Go(name, parent).AddComponent<SpriteRenderer>();
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<AudioSource>();
            go.AddComponent<BoxCollider2D>();
            sprite("Crop", go.transform);
            var bars = sprite("Bars", go.transform);
            bars.gameObject.AddComponent<SpriteMask>();
            var grow = sprite("Grow", bars.transform);
            grow.gameObject.AddComponent<SpriteMask>();
            var starve = sprite("Starve", bars.transform);
            starve.color = new Color(0.8f, 0.2f, 0.2f);
            var manure = Prefab("Manure", m => m.AddComponent<SpriteRenderer>());
            Add<TileSimple>(go, ("stoneNode", sprite("Stone", go.transform).gameObject), ("growBar", grow.transform), ("starveBar", starve.transform),
                ("FeedBar", sprite("Feed", bars.transform).transform), ("srFrontLeftSide", sprite("FrontLeft", go.transform)),
                ("srFrontRightSide", sprite("FrontRight", go.transform)), ("srBackLeftSide", sprite("BackLeft", go.transform)),
                ("srBackRightSide", sprite("BackRight", go.transform)), ("srWaterBase", sprite("WaterBase", go.transform)),
                ("spStarvingIndication", sprite("Starving", go.transform)), ("manureNode", Go("ManureNode", go.transform).transform),
                ("preManure", manure), ("cDyingColor", new Color(0.5f, 0.3f, 0.2f)), ("cInitTileTop", new Color(0.6f, 0.8f, 0.4f)),
                ("cInitTileLeftSide", new Color(0.5f, 0.4f, 0.3f)), ("cInitTileRightSide", new Color(0.4f, 0.3f, 0.2f)),
                ("cWaterTop", new Color(0.3f, 0.6f, 0.9f)), ("cWaterTileLeft", new Color(0.2f, 0.4f, 0.7f)), ("cWaterTileRight", new Color(0.1f, 0.3f, 0.6f)),
                ("cHealthTile", new Color(0.5f, 0.8f, 0.3f)), ("cRichTile", new Color(0.3f, 0.7f, 0.2f)), ("cPoorTile", new Color(0.8f, 0.8f, 0.5f)));
        });
    }
}
