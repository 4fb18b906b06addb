/*
 * Drives the level editor scene and checks both what it shows and what it writes to
 * levelsOutput.json in the test's data directory. Saved rereads that file on each call and returns
 * one level's object by id, such as c1l1, so each assertion sees the most recent save. MiniJSON
 * yields whole numbers as long and fractions as double, which is why the expected lists hold 3L
 * and 0.4. Map tiles are named row,col,type, and Do runs commands such as touch, pick, slide,
 * type, toggle and click in order.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EditorTests : Play
    {
        /// <summary>
        /// The casts and the indexer throw if the file is absent or the id is not in it, which
        /// fails the test.
        /// </summary>
        Dictionary<string, object> Saved(string id)
            => (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(DataDir, "levelsOutput.json"))))[id];

        [Fact]
        public void OpensTheLevelBeingPlayed()
        {
            OpenLevel(1, 2);
            // The Editor button carries over the level being played, so the fields show level 1-2
            // rather than the c1l1 the editor otherwise saves to.
            Do("click Editor", "wait 0.1");
            Assert.Equal("Cow and chicken", Get<InputField>("LevelName").text);
            Assert.True(Active("Map/2,0,Rock"));
            Assert.True(Get<Toggle>("Resources/cow").isOn);
            Assert.Equal("6", Get<InputField>("wheat/Amount").text);
            Assert.Equal("chicken:2", Text("ClientRoot/1/list/chicken"));
            Assert.Equal("300", Get<InputField>("TimeLimit").text);
            Assert.Equal("Chapter:1   Level:2", Text("LevelText/Text"));
        }

        [Fact]
        public void TilesAreSelectedRetypedAndManuredAndTheGridResized()
        {
            Open("Editor");
            Do("touch 0,0,Grass");
            Assert.Equal("当前选择的Tile：0,0,Grass", Text("SelectedTile"));
            // pick sets a dropdown index and slide sets a slider value. Type index 2 retypes the
            // selected tile to Rock, and slider 4 shows as PooLevel 0.4.
            Do("pick TileType 2", "slide PooSlider 4");
            Assert.True(Active("Map/0,0,Rock"));
            Assert.Equal("PooLevel:0.4", Text("PooText"));
            // Touching the selected tile again clears the selection.
            Do("touch 0,0,Rock");
            Assert.Equal("当前选择的Tile：null", Text("SelectedTile"));
            // Starting from 3 columns, the added column makes 4, which the saved first row 3,1,1,1
            // confirms. The row removed again leaves no row 2.
            Do("click BtnAddRow", "click BtnAddCol", "click BtnRemoveRow");
            Assert.True(Active("Map/1,3,Grass"));
            // show returns text starting with error for a tile that does not exist.
            Assert.StartsWith("error", Do("show 2,0,Grass"));
            Do("click BtnSave");
            var layout = (List<object>)Saved("c1l1")["layout"];
            Assert.Equal(new List<object> { 3L, 1L, 1L, 1L }, layout[0]);
            Assert.Equal(0.4, ((List<object>)((List<object>)Saved("c1l1")["pooLevel"])[0])[0]);
        }

        [Fact]
        public void ATileInColumnTenIsTheTileChanged()
        {
            Open("Editor");
            // Eight clicks grow 3 columns to 11, so column index 10 exists.
            for (int c = 3; c < 11; c++) Do("click BtnAddCol");
            Do("touch 0,10,Grass", "pick TileType 1", "slide PooSlider 4", "click BtnSave");
            Assert.True(Active("Map/0,10,Pool"));
            // Only the last entry of row 0 changes in both lists, so the two-digit column in 0,10
            // is read as column 10.
            Assert.Equal(new List<object> { 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 2L }, ((List<object>)Saved("c1l1")["layout"])[0]);
            Assert.Equal(new List<object> { 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 1L, 0.4 }, ((List<object>)Saved("c1l1")["pooLevel"])[0]);
        }

        [Fact]
        public void ActionsAndResourcesWithTheirTypedAmountsAreSaved()
        {
            Open("Editor");
            // Actions/Poo is toggled out, leaving Shovel and Harvest. Resources are saved in list
            // order, and each amount sits at the matching position of itemNum.
            Do("toggle Actions/Poo", "toggle Resources/cow", "type cow/Amount 2", "type wheat/Amount 5", "click BtnSave");
            var level = Saved("c1l1");
            Assert.Equal(new List<object> { "Shovel", "Harvest" }, level["listAction"]);
            Assert.Equal(new List<object> { "wheat", "cow" }, level["listContent"]);
            Assert.Equal(new List<object> { 5L, 2L }, level["itemNum"]);
            // Unticking wheat removes both its name and its amount.
            Do("toggle Resources/wheat", "click BtnSave");
            Assert.Equal(new List<object> { "cow" }, Saved("c1l1")["listContent"]);
        }

        [Fact]
        public void CustomersAndTheirOrdersAreEdited()
        {
            Open("Editor");
            // The added client makes three. Client 2 gets item index 3, cow, with amount 2, and
            // client 1 gets item index 0. ButtonDel on client 0 empties its list.
            Do("click BtnAddClient", "pick 2/Image/Item 3", "type 2/Image/Item/Amount 2", "click 2/Image/ButtonAdd",
               "pick 1/Image/Item 0", "click 1/Image/ButtonAdd", "click 0/Image/ButtonDel", "click BtnSave");
            var clients = (List<object>)Saved("c1l1")["clients"];
            Assert.Equal(3, clients.Count);
            Assert.Empty((List<object>)((Dictionary<string, object>)clients[0])["nameList"]);
            Assert.Equal(new List<object> { 4L }, ((Dictionary<string, object>)clients[1])["itemNum"]);
            Assert.Equal(new List<object> { "cow" }, ((Dictionary<string, object>)clients[2])["nameList"]);
            Assert.Equal(new List<object> { 2L }, ((Dictionary<string, object>)clients[2])["itemNum"]);
            // BtnDeleteClient removes one client, leaving 2 in the save.
            Do("click BtnDeleteClient", "click BtnSave");
            Assert.Equal(2, ((List<object>)Saved("c1l1")["clients"]).Count);
        }

        [Fact]
        public void TypedTimeSeasonsDurationsAndNameAreKept()
        {
            Open("Editor");
            // Seasons and Durations are typed as comma lists and saved as numbers. The type
            // command with no text still leaves the saved name as Wheat field.
            Do("type TimeLimit 120", "type Seasons 0,3", "type Durations 20,40", "type LevelName", "click BtnSave");
            var level = Saved("c1l1");
            Assert.Equal(120L, level["timeLimit"]);
            Assert.Equal(new List<object> { 0L, 3L }, level["seasons"]);
            Assert.Equal(new List<object> { 20L, 40L }, level["durations"]);
            Assert.Equal("Wheat field", level["levelName"]);
        }

        [Fact]
        public void SaveAndPlayPlaysTheEditedLevel()
        {
            Open("Editor");
            // Save and play opens LEVEL_Combined with the edits applied: the removed column leaves
            // no 0,2 tile, and slot #2 shows the typed 4.
            Do("type LevelName Tiny", "click BtnRemoveCol", "toggle Resources/chicken", "type chicken/Amount 4", "click BtnSaveAndPlay", "wait 0.2");
            Assert.Equal("LEVEL_Combined", Scene);
            Assert.Equal("Tiny", LevelDataBase.getLevelName());
            Assert.StartsWith("error", Do("show 0,2,Grass"));
            Assert.Equal("4", Text("SideSlot(Clone)#2/Num"));
            Do("click BtnBack");
            Open("LevelSelect");
            // Entering level 1-1 again through the level select loads the saved edit, as the name
            // Tiny shows.
            Do("click BtnLevel1", "click \"BtnLevel1 - 1\"", "wait 1.2");
            Assert.Equal("Tiny", LevelDataBase.getLevelName());
        }

        [Fact]
        public void LevelsAreAddedAndDeletedAndRestartDropsEdits()
        {
            Open("Editor");
            // Restart drops the typed 99 and shows the saved 300 again.
            Do("type TimeLimit 99", "click BtnRestart");
            Assert.Equal("300", Get<InputField>("TimeLimit").text);
            // The new level goes after the current one as index 1 and brings the chapter to 4
            // levels. Deleting it returns to index 0 and to the three original ids.
            Do("click BtnAddLevel", "wait 0.1");
            Assert.Equal(1, GameManager.Instance.currentLevel);
            Assert.Contains("Wheat field", Get<InputField>("LevelName").text);
            Assert.Equal(4, LevelDataBase.GetlastLevelInChapter(0));
            Do("click BtnDeleteLevel", "wait 0.1");
            Assert.Equal(0, GameManager.Instance.currentLevel);
            Assert.Equal("Wheat field", Get<InputField>("LevelName").text);
            Assert.Equal(new[] { "c1l1", "c1l2", "c1l3" }, LevelDataBase.gameData.chapters.chapterDataArray[0].levelIds);
        }
    }
}
