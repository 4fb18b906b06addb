/*
 * Plays whole levels through the host's typed commands (open a level, wait, press slots and
 * buttons, touch tiles) and checks the scene afterwards. The tests cover planting, growth and
 * harvest, animals starving or producing milk and manure, delivery of customer cards, winning and
 * losing, and moving to the next level. Timings such as "wait 11" for wheat to grow or "wait 65"
 * for a time-out set how far the game clock runs before each check.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : Play
    {
        /// <summary>
        /// These side-slot paths are the ones the tests treat as wheat, cow and chicken.
        /// </summary>
        const string Wheat = "SideSlot(Clone)#1", Cow = "SideSlot(Clone)#2", Chicken = "SideSlot(Clone)#3";

        [Fact]
        public void LevelStartsWithItsMapPanelsCardsAndClock()
        {
            OpenLevel(1, 1);
            Assert.Equal("LEVEL_Combined", Scene);
            // Tile object names give column, row and tile type, as in "0,2,Grass".
            Assert.True(Active("Tiles/0,2,Grass"));
            Assert.True(Active("Tiles/1,1,Rock/Tile_Item/rock"));
            Assert.Equal("2", Text(Wheat + "/Num"));
            Assert.True(Active("ActionPanel/Shovel"));
            Assert.False(Active("ActionPanel/Harvest"));
            Assert.Equal(2, Obj("BuyerDisplayNode").transform.childCount);
            Do("wait 3");
            Assert.Equal("2 / 3", Text("ClientSlot(Clone)#2/Orders/DemandSlot(Clone)/Num"));
            // The clock starts after the cards' wait: 2.5 s a card and 1.5 s an order.
            Do("wait 3");
            // Six seconds after the level opens the clock has not started; by nine seconds it has.
            Assert.False(TimeCounter.init);
            Do("wait 3");
            Assert.True(TimeCounter.init);
            Do("wait 5");
            // About five seconds into the run the ring has drained only a little, so its fill
            // stays between 0.9 and 0.99.
            Assert.InRange(Get<Image>("Clock/Ring3").fillAmount, 0.9f, 0.99f);
        }

        [Fact]
        public void HarvestButtonShowsOnlyWhenChosen()
        {
            Open("LevelSelect");
            // "Harvest Auto On" turns on GameManager.isHarvestButton before the level is chosen,
            // and that makes the Harvest action appear.
            Do("click \"Harvest Auto On\"", "click BtnLevel1", "click \"BtnLevel1 - 1\"", "wait 1.2");
            Assert.True(Active("ActionPanel/Harvest"));
        }

        [Fact]
        public void SeedIsPlantedOnGrassAndRefusedOnRock()
        {
            OpenLevel(1, 1);
            // Holding the wheat slot and touching a rock tile must neither plant anything nor
            // spend a seed.
            Do("wait 3", $"down {Wheat}", "touch 1,1,Rock");
            Assert.False(Obj("1,1,Rock/Tile_Item/wheat").activeSelf);
            Assert.Equal("Cannot  plant Wheat here", Text("TipText"));
            Assert.Equal("2", Text(Wheat + "/Num"));

            Do("touch 0,0,Grass");
            Assert.True(Active("0,0,Grass/Tile_Item/wheat/prefabs/seed"));
            Assert.Equal("1", Text(Wheat + "/Num"));
        }

        [Fact]
        public void PlantGrowsAndIsHarvestedByTouch()
        {
            OpenLevel(1, 1);
            // Eleven seconds are enough for a wheat seed to reach its grown stage and show the
            // ready icon.
            Do("wait 3", $"down {Wheat}", "touch 0,0,Grass", "wait 11");
            Assert.True(Active("0,0,Grass/Tile_Item/wheat/prefabs/grown"));
            Assert.True(Active("0,0,Grass/Tile_Item/wheat/StatusIcons(Clone)/ready"));
            Assert.Equal("1", Text(Wheat + "/Num"));
            Do("touch 0,0,Grass");
            // Touching a grown plant gives back 2 wheat for the 1 planted and leaves a fresh seed
            // on the tile.
            Assert.Equal("2", Text(Wheat + "/Num"));
            Assert.True(Active("0,0,Grass/Tile_Item/wheat/prefabs/seed"));
        }

        [Fact]
        public void HarvestActionCollectsWhenTheButtonIsUsed()
        {
            Open("LevelSelect");
            Do("click \"Harvest Auto On\"", "click BtnLevel1", "click \"BtnLevel1 - 1\"", "wait 1.2");
            // In harvest-button mode, touching the grown plant does not collect it, so the count
            // stays at 1.
            Do("wait 3", $"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass");
            Assert.Equal("1", Text(Wheat + "/Num"));
            Do("down ActionPanel/Harvest", "touch 0,0,Grass");
            Assert.Equal("2", Text(Wheat + "/Num"));
        }

        [Fact]
        public void AMergeTouchsReleaseLeavesNoActionForALaterDig()
        {
            OpenLevel(2, 1);
            // The shovel turns pool tile 1,0 into grass, and then a side-slot item placed at 0,2
            // leads after 12 s to a merged tile over four cells.
            Do("wait 3", "click ActionPanel/Shovel", "touch 1,0,Pool", "wait 1", "down SideSlot(Clone)#3", "touch 0,2,Grass", "wait 12");
            Assert.True(Active("Tiles/0,2;1,2;0,3;1,3"));
            Assert.True(Active("Tiles/1,0,Grass"));
            // Output starting with "error" means no object named after the cells around 1,0
            // exists, so no merged tile formed there.
            Assert.StartsWith("error", Do("show \"1,0;2,0;1,1;2,1\""));
        }

        [Fact]
        public void AnimalStarvesAndDiesUnlessFed()
        {
            OpenLevel(1, 2);
            // An unfed chicken shows the hungry icon after 6 s and the die stage after another 12
            // s.
            Do("wait 3", $"down {Chicken}", "touch 0,1,Grass", "wait 6");
            Assert.True(Active("0,1,Grass/Tile_Item/chicken/StatusIcons(Clone)/hungry"));
            Do("wait 12");
            Assert.True(Active("0,1,Grass/Tile_Item/chicken/prefabs/die"));
            // The stage it died in stops bouncing.
            Assert.False(DG.Tweening.DOTween.IsTweening(Obj("0,1,Grass/Tile_Item/chicken/prefabs/seed").transform));
            Assert.False(DG.Tweening.DOTween.IsTweening(Obj("0,1,Grass/Tile_Item/chicken/prefabs/grown").transform));
            // The chicken was an order's goal: the level is lost.
            Assert.Equal("No more resources! Level failed!", Text("Question"));
        }

        [Fact]
        public void FedCowProducesMilkThatIsHarvestedAndDelivered()
        {
            OpenLevel(1, 2);
            // The wheat dropped on the cow is taken as feed, so the wheat count falls to 5.
            Do("wait 3", $"down {Cow}", "touch 0,0,Grass", $"down {Wheat}", "touch 0,0,Grass");
            Assert.Equal("5", Text(Wheat + "/Num"));
            Do("wait 3", "touch 0,0,Grass", "wait 3", "touch 0,0,Grass", "wait 3");
            // After it has been fed, waited on and touched, the cow shows its produce box.
            Assert.True(Active("0,0,Grass/Tile_Item/cow/produce/box/box2"));
            Do("touch 0,0,Grass");
            Assert.Equal("1", Text("ProductSlot(Clone)/Num"));
            // The collected milk fills the first card's single order.
            Assert.Equal("1 / 1", Text("ClientSlot(Clone)#1/Orders/DemandSlot(Clone)/Num"));
            Do("wait 3");
            // Three seconds later the milk has been handed over, and two cards are still on
            // display.
            Assert.Equal("0", Text("ProductSlot(Clone)/Num"));
            Assert.Equal(2, Obj("BuyerDisplayNode").transform.childCount);
        }

        [Fact]
        public void ManureFromThePooActionAndFromAnimals()
        {
            OpenLevel(1, 2);
            Do("wait 3");
            // Before manure the tile shows yellow grass; one use of the Poo action turns it green
            // and leaves 2 in PooNum.
            Assert.True(Active("1,1,Grass/Tile_Status/Tile_Grass_Yellow"));
            Do("down ActionPanel/Poo", "touch 1,1,Grass");
            Assert.True(Active("1,1,Grass/Tile_Status/Tile_Grass_Green"));
            Assert.Equal("2", Text("PooNum"));

            Do($"down {Cow}", "touch 0,0,Grass", $"down {Wheat}", "touch 0,0,Grass", "wait 3", "touch 0,0,Grass", "wait 13");
            Assert.True(Active("0,0,Grass/Tile_Item/cow/Poo/poo"));
            // Poo is pressed twice before touching the cow's tile, and the fourth side slot then
            // reads 3.
            Do("down ActionPanel/Poo", "down ActionPanel/Poo", "touch 0,0,Grass");
            Assert.Equal("3", Text("SideSlot(Clone)#4/Num"));
        }

        [Fact]
        public void DeliveringEveryCardWinsSavesTheStarsAndGoesOn()
        {
            OpenLevel(2, 2);
            // Chapter 2 levels wait 4 s before play, one second more than the chapter 1 tests.
            Do("wait 4", $"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass");
            // In chapter 2 the card waits for its button.
            Do("wait 2");
            Assert.True(Active("BtnDeliver"));
            Do("click BtnDeliver", "wait 2");
            Assert.Equal("Level 2-2 passed!", Text("Question"));
            // Stars are saved under the key "c" + chapter + "l" + level, here 3 stars for level
            // 2-2.
            Assert.Equal(3, PlayerPrefs.GetInt("c2l2"));
            Do("click Replay", "wait 1.2");
            // Replay starts the level's stock over at 3 wheat.
            Assert.Equal("3", Text(Wheat + "/Num"));
            Assert.False(Active("GameOver"));
        }

        [Fact]
        public void TheDeliverButtonDeliversACardOnce()
        {
            OpenLevel(2, 2);
            // The 3 wheat held already cover the order of 1.
            Do("wait 4");
            Assert.True(Active("BtnDeliver"));
            Do($"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 2");
            Assert.Equal("3", Text(Wheat + "/Num"));
            // The second click must not deliver again, so 3 wheat drop only to 2.
            Do("click BtnDeliver", "click BtnDeliver", "wait 2");
            Assert.Equal("2", Text(Wheat + "/Num"));
        }

        [Fact]
        public async Task AHiddenCardDeliveredByItselfLetsTheNextWaitingCardShow()
        {
            // A level saved by the editor with five customers; the fourth, hidden, wants 2 wheat.
            var levels = (Dictionary<string, object>)Json.Deserialize(((TextAsset)Resources.Load("Data/levels")).text);
            var level = (Dictionary<string, object>)levels["c1l3"];
            // Starting stock for the level is set to 3 and 1 of its first two resources.
            level["itemNum"] = new List<object> { 3, 1 };
            object Client(string item, int num) => new Dictionary<string, object> { ["nameList"] = new List<object> { item }, ["itemNum"] = new List<object> { num } };
            level["clients"] = new List<object> { Client("chicken", 3), Client("chicken", 3), Client("chicken", 3), Client("wheat", 2), Client("chicken", 3) };
            File.WriteAllText(Path.Combine(DataDir, "levelsOutput.json"), Json.Serialize(levels));

            OpenLevel(1, 3);
            Assert.False(Obj("ClientSlot(Clone)#5").activeSelf);
            // Without the next card found, the game would freeze here.
            var play = Task.Run(() => Do("wait 4", $"down {Wheat}", "touch 0,0,Grass", "wait 2"));
            Assert.Same(play, await Task.WhenAny(play, Task.Delay(20000)));
            await play;
            // Four cards are shown, and the fourth card, hidden at first, is now active.
            Assert.Equal(4, Obj("BuyerDisplayNode").transform.childCount);
            Assert.True(Obj("ClientSlot(Clone)#4").activeSelf);
        }

        [Fact]
        public void DeliveryCutShortByLeavingTheLevelDoesNotHauntTheNextPlay()
        {
            OpenLevel(1, 1);
            // The level is left through the editor while a delivery is still under way, and is
            // then restarted with BtnSaveAndPlay.
            Do("wait 3", $"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 1.1", "click Editor", "click BtnSaveAndPlay");
            Do("wait 0.2", "wait 3", $"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 2");
            // The second play runs alone, so only one card remains.
            Assert.Equal(1, Obj("BuyerDisplayNode").transform.childCount);
        }

        [Fact]
        public void NextLevelFollowsAWin()
        {
            OpenLevel(1, 1);
            // Wheat is grown and harvested six times over, and the final wait lets the last
            // delivery finish.
            Do("wait 3", $"down {Wheat}", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass",
               "wait 11", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 11", "touch 0,0,Grass", "wait 3");
            Assert.Equal("Level 1-1 passed!", Text("Question"));
            Do("click \"Next level\"", "wait 1.2");
            // currentLevelNo uses one-based "chapter-level" text.
            Assert.Equal("1-2", GameManager.Instance.currentLevelNo);
            Assert.Equal("Cow and chicken", LevelDataBase.getLevelName());
        }

        [Fact]
        public void NextLevelRollsIntoTheNextChapterAndEndsAtLevelSelect()
        {
            Open("LevelSelect");
            // levelPair holds zero-based chapter and level, so (0, 2) is level 1-3 and the next
            // level is 2-1.
            GameManager.Instance.levelPair = new Vector2Int(0, 2);
            Do("wait 1.2");
            GameManager.Instance.GotoNextLevel();
            Do("wait 1.2");
            Assert.Equal("2-1", GameManager.Instance.currentLevelNo);
            GameManager.Instance.levelPair = new Vector2Int(1, 1);
            Do("wait 1.2");
            // From (1, 1), the last level used here, going on returns to LevelSelect and sets
            // currentLevel to -1.
            GameManager.Instance.GotoNextLevel();
            Do("wait 1.2");
            Assert.Equal("LevelSelect", Scene);
            Assert.Equal(-1, GameManager.Instance.currentLevel);
        }

        [Fact]
        public void TimeOutLosesAndBackReturnsToLevelSelect()
        {
            OpenLevel(2, 2);
            // Sixty-five seconds outlast this level's clock, so the game shows the time-out
            // message.
            Do("wait 65");
            Assert.Equal("Time is out! Level failed!", Text("Question"));
            Do("click \"Back to level select\"", "wait 1.2");
            Assert.Equal("LevelSelect", Scene);
        }

        [Fact]
        public void ReplayAfterATimeOutStartsTheLevelAgain()
        {
            OpenLevel(2, 2);
            Do("wait 65", "click Replay", "wait 1.2");
            Assert.Equal("LEVEL_Combined", Scene);
            Assert.False(Active("GameOver"));
            Assert.Equal("3", Text(Wheat + "/Num"));
        }

        [Fact]
        public void FeedingTheLastGoalItemLoses()
        {
            OpenLevel(1, 3);
            // Feeding the cow the wheat the orders still need leaves the level lost after one
            // second.
            Do("wait 3", $"down {Cow}", "touch 0,0,Grass", $"down {Wheat}", "touch 0,0,Grass", "wait 1");
            Assert.Equal("No more resources! Level failed!", Text("Question"));
        }
    }
}
