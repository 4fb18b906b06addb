// The host's scene Editor (build index 2): EditorManager with the map, the tile-type dropdown, the
// poo slider, the action and resource toggles, the client panels, the level fields and the
// buttons wired to EditorManager's public methods, as the editor scene does (../shared/notes/D.md).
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
        /// Builds the map root and registers the editor tile prefabs. It then creates EditorManager
        /// and assigns its UI to public fields directly. Buttons are added last, once every target
        /// field is set.
        /// </summary>
        static void Editor()
        {
            // Started directly, the editor opens the first level, as its GameManager is set.
            Managers(0, 0);
            MainCamera();
            var canvas = Canvas();
            Go("Map");
            // Each editor tile is registered under "Prefabs/Tiles/<name>Editor", so "poolEditor"
            // carries TileType.Pool. It gets only Action_Status, a UI_Selector mesh, a BoxCollider
            // and TileController's tileType, unlike the level's tile prefabs.
            foreach (var (path, type) in new[] { ("grass", TileType.Grass), ("grass2", TileType.Grass2), ("pool", TileType.Pool), ("rock", TileType.Rock) })
                Resources.Register("Prefabs/Tiles/" + path + "Editor", Prefab(path + "Editor", go =>
                {
                    Go("Action_Status", go.transform);
                    Go("UI_Selector", go.transform).AddComponent<MeshRenderer>();
                    go.AddComponent<BoxCollider>();
                    Add<TileController>(go, ("tileType", type));
                }));

            var editor = Go("EditorManager");
            var manager = editor.AddComponent<EditorManager>();
            manager.textUI = Text("SelectedTile", canvas);
            manager.textPoo = Text("PooText", canvas);
            var dropdown = Go("TileType", canvas).AddComponent<Dropdown>();
            // Options index 0 to 3 are Grass, Pool, Rock, Keep, with no Grass2, so value 3 selects
            // Keep. It is set before the listener is added, so this initial choice does not reach
            // OnChangeTileTypeValue.
            dropdown.AddOptions(new List<string> { "Grass", "Pool", "Rock", "Keep" });
            dropdown.value = 3;
            dropdown.onValueChanged.AddPersistentListener(manager, "OnChangeTileTypeValue");
            manager.dropdownTileType = dropdown;
            var slider = Go("PooSlider", canvas).AddComponent<Slider>();
            // The poo slider gives whole numbers up to 10; as with the dropdown, the listener
            // comes after these settings.
            slider.maxValue = 10;
            slider.wholeNumbers = true;
            slider.onValueChanged.AddPersistentListener(manager, "OnSliderValueChange");
            manager.sliderPoo = slider;

            var actions = Go("Actions", canvas);
            // The index picks the argument: the Shovel toggle calls ChangeActionSlots(true) and
            // the Poo toggle calls ChangeActionSlots(false).
            manager.toggleActions = new[] { "Shovel", "Poo" }.Select((name, i) =>
            {
                var toggle = Go(name, actions.transform).AddComponent<Toggle>();
                toggle.onValueChanged.AddPersistentListener(manager, "ChangeActionSlots", i == 0);
                return toggle;
            }).ToArray();
            var resources = Go("Resources", canvas);
            // Seven toggles: ItemNames in its order without "milk". Each has a Label, a "check"
            // Checkmark and a non-interactable Amount field, and the Toggle is added after its
            // children.
            manager.toggleRecourses = ItemNames.Where(n => n != "milk").Select(name =>
            {
                var go = Go(name, resources.transform);
                Text("Label", go.transform, name);
                Image(Go("Checkmark", go.transform), "check");
                Go("Amount", go.transform).AddComponent<InputField>().interactable = false;
                return go.AddComponent<Toggle>();
            }).ToArray();

            manager.ItemInfo = Prefab("ItemInfo", go => go.AddComponent<Text>());
            // Client panel template; its Item dropdown lists all eight ItemNames, milk included,
            // and the amount defaults to "1".
            manager.ClientPanel = Prefab("ClientPanel", go =>
            {
                Text("Text", go.transform);
                Go("list", go.transform).AddComponent<VerticalLayoutGroup>();
                var image = Go("Image", go.transform);
                Button("ButtonAdd", image.transform);
                Button("ButtonDel", image.transform);
                var items = Go("Item", image.transform).AddComponent<Dropdown>();
                items.AddOptions(ItemNames.ToList());
                Go("Amount", items.transform).AddComponent<InputField>().text = "1";
            });
            manager.ClientRoot = Go("ClientRoot", canvas);
            manager.ClientRoot.AddComponent<HorizontalLayoutGroup>();

            InputField field(string name) => Go(name, canvas).AddComponent<InputField>();
            manager.input_timelimit = field("TimeLimit");
            manager.input_seasons = field("Seasons");
            manager.input_durations = field("Durations");
            manager.input_levelName = field("LevelName");
            manager.rd = Go("CornerRD", canvas).transform;
            manager.ru = Go("CornerRU", canvas).transform;
            manager.lu = Go("CornerLU", canvas).transform;
            manager.ld = Go("CornerLD", canvas).transform;
            // Arguments run left to right, so Go creates LevelText before canvas.Find looks it up
            // to parent the Text.
            Add<EditorShowLevelText>(Go("LevelText", canvas), ("text", Text("Text", canvas.Find("LevelText"))));

            // The save buttons first copy the resource list from its toggles, then save.
            Button save(string name, string method)
            {
                // Button wires UpdateRecourse first and the named method second, which gives the
                // order stated above for Save, Save and Play, and Add Level.
                var button = Button(name, canvas, manager, "UpdateRecourse");
                button.onClick.AddPersistentListener(manager, method);
                return button;
            }
            save("BtnSave", "Output");
            save("BtnSaveAndPlay", "ReLoadScene");
            save("BtnAddLevel", "AddOneLevel");
            // Deleting a level or client and restarting do not copy the resource toggles first.
            Button("BtnDeleteLevel", canvas, manager, "DeleteCurrentLevel");
            Button("BtnAddClient", canvas, manager, "AddClientTask");
            Button("BtnDeleteClient", canvas, manager, "DeleteClientTask");
            // The row and column buttons share one method each, with true to add and false to
            // remove.
            Button("BtnAddRow", canvas).onClick.AddPersistentListener(manager, "ChangeRow", true);
            Button("BtnRemoveRow", canvas).onClick.AddPersistentListener(manager, "ChangeRow", false);
            Button("BtnAddCol", canvas).onClick.AddPersistentListener(manager, "ChangeCol", true);
            Button("BtnRemoveCol", canvas).onClick.AddPersistentListener(manager, "ChangeCol", false);
            Button("BtnRestart", canvas, manager, "RestartEditor");
        }
    }
}
