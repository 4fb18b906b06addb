/*
 * Drives the demo scene from the title screen with scripted input and checks its goals, notes,
 * tools, fish and grass growth, seasons, pause and failure restarts. Most tests begin with
 * StartDemo, and later goals are reached through ToSecondGoal or LoseTheLastFish. Do runs commands
 * such as click, down, touch, key, mouse and wait in order, and the checks that follow read the
 * scene's texts, tile types and states, and DigitsManager counters. Tiles are found by OldTileType
 * among the scene's TileSimple objects, so a test never needs to know their names.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DemoTests : Play
    {
        /// <summary>
        /// This is looked up again on each use, so it finds the DigitsManager of whichever demo
        /// scene is loaded, including one reopened after a restart.
        /// </summary>
        static DigitsManager Digits => Object.FindObjectOfType<DigitsManager>();
        /// <summary>
        /// Returns the name of the first tile of that type in double quotes, the form touch
        /// commands take for a tile name. First throws if no tile of that type exists.
        /// </summary>
        static string Tile(OldTileType type) => "\"" + Object.FindObjectsOfType<TileSimple>().First(t => t.getType() == type).name + "\"";
        static int Count(OldTileType type) => Object.FindObjectsOfType<TileSimple>().Count(t => t.getType() == type);

        void StartDemo()
        {
            // Title is left by a mouse input. The 2.2-second wait lets the demo load with its
            // first goal note showing, which each caller's next step expects.
            Open("Title");
            Do("mouse", "wait 2.2");
        }

        /// <summary>Through the first goal: notes, the shovel, the stone dug, the fish won.</summary>
        void ToSecondGoal()
        {
            StartDemo();
            // The two Note clicks close the goal note and the shovel hint, and the stone is then
            // dug for 3 seconds. The next two Note clicks close the fish-won note and the fish
            // goal's note, which leaves the grid at 16 tiles with one pool.
            Do("click Note", "wait 1", "click Note", "wait 1", "down BtnClear", $"touch {Tile(OldTileType.Stone)}", "wait 3",
               "click Note", "wait 2", "click Note", "wait 2");
        }

        [Fact]
        public void TitleLeadsIntoTheDemoWhichWaitsOnItsFirstGoal()
        {
            StartDemo();
            Assert.Equal("Demo", Scene);
            // The demo opens on four tiles, one of them stone, and digging it makes the 4 plots of
            // ground the note asks for.
            Assert.Equal(4, Object.FindObjectsOfType<TileSimple>().Length);
            Assert.Equal(1, Count(OldTileType.Stone));
            Assert.Equal("Dig the stone: make 4 plots of ground.", Text("Note/Paper/Desc"));
            // The goal note keeps the game paused until it is clicked. The shovel hint shown next
            // leaves the game running.
            Assert.True(Digits.isGamePause);
            Do("click Note", "wait 1");
            Assert.False(Digits.isGamePause);
            Assert.StartsWith("Shovel has multiple usage", Text("Note/Paper/Desc"));
            Assert.True(Get<Button>("BtnClear").interactable);
        }

        [Fact]
        public void ToolsAreChosenOnTheirButtonsAndDisabledOnesRefuse()
        {
            StartDemo();
            // down presses a tool button. The chosen grass button grows to 1.2 scale, compared to
            // 2 decimal places.
            Do("click Note", "wait 1", "click Note", "wait 1", "down BtnGrass", "wait 0.2");
            Assert.Equal(ManipulationState.wheat, ItemDragHandler.currentState);
            Assert.Equal(1.2f, Obj("BtnGrass").transform.localScale.x, 2);
            // A disabled button refuses the press, so wheat stays the chosen state.
            Do("down BtnPigSeed");
            Assert.Equal(ManipulationState.wheat, ItemDragHandler.currentState);
        }

        [Fact]
        public void TheShovelsHotKeyDuringADigRefusesWithItsMessage()
        {
            StartDemo();
            // Alpha8 is pressed half a second into the 3-second dig, while the shovel is still
            // busy, so the refusal notice appears.
            Do("click Note", "wait 1", "click Note", "wait 1", "down BtnClear", $"touch {Tile(OldTileType.Stone)}", "wait 0.5", "key Alpha8", "wait 0.1");
            Assert.Equal("Shovel is being used for digging.Cancel first to use.", Text("Notification"));
        }

        [Fact]
        public void TheDemoRestartedWithRStartsWithNoToolChosen()
        {
            StartDemo();
            // R restarts to the title while grass is chosen. Because currentState is static, it
            // must be back to None once the demo reloads.
            Do("click Note", "wait 1", "click Note", "wait 1", "down BtnGrass", "key R", "wait 0.1", "mouse", "wait 2.2");
            Assert.Equal(ManipulationState.None, ItemDragHandler.currentState);
            // The Cursor touch after the restart carries no assertion and only has to run without
            // throwing.
            Do("click Note", "wait 1", "click Note", "wait 1", "touch Cursor");
        }

        [Fact]
        public void DiggingTheStoneMeetsTheFirstGoalWhoseGainGrowsTheGrid()
        {
            StartDemo();
            Do("click Note", "wait 1", "click Note", "wait 1", "down BtnClear", $"touch {Tile(OldTileType.Stone)}", "wait 3");
            Assert.Equal(0, Count(OldTileType.Stone));
            // Canvas/Now reads 4 once the stone tile has become ground.
            Assert.Equal("4", Text("Canvas/Now"));
            Assert.Equal("You won a fish!", Text("Note/Paper/Desc"));
            Do("click Note", "wait 2");
            Assert.Equal("1", Text("BtnFishSeed/Text"));
            Assert.Equal("Raise fish in the pond and feed them grass: get 2 fish.", Text("Note/Paper/Desc"));
            Do("click Note", "wait 2");
            // The second Note click applies the fish gain, growing the grid from 4 tiles to 16,
            // one of them a pool.
            Assert.Equal(16, Object.FindObjectsOfType<TileSimple>().Length);
            Assert.Equal(1, Count(OldTileType.Pool));

            // Ground dug beside the pond joins it; dug again, it and the pond show all their walls.
            var pool = Object.FindObjectsOfType<TileSimple>().First(t => t.getType() == OldTileType.Pool);
            // A Manhattan distance of 1 picks a ground tile that shares an edge with the pool. For
            // example, row 2 col 1 beside a pool at row 1 col 1 gives 1 + 0.
            var ground = Object.FindObjectsOfType<TileSimple>().First(t => t.getType() == OldTileType.Ground
                && System.Math.Abs(t.getRow() - pool.getRow()) + System.Math.Abs(t.getCol() - pool.getCol()) == 1);
            Do("down BtnClear", $"touch \"{ground.name}\"", "wait 12");
            Assert.Equal(OldTileType.Pool, ground.getType());
            Do("down BtnClear", $"touch \"{ground.name}\"", "wait 2");
            Assert.Equal(OldTileType.Ground, ground.getType());
            // All four wall children must be active on both tiles.
            Assert.All(new[] { pool, ground }, t => Assert.All(new[] { "FrontLeft", "BackRight", "BackLeft", "FrontRight" },
                side => Assert.True(t.transform.Find(side).gameObject.activeSelf)));
        }

        [Fact]
        public void FishArePlacedInPondsFedRaisedAndHarvested()
        {
            ToSecondGoal();
            // Ground refuses the fish. The following touch on the pool places it with the fish
            // seed still chosen, using up the single seed.
            Do("down BtnFishSeed", $"touch {Tile(OldTileType.Ground)}");
            Assert.Equal("Fishes can't be placed here.", Text("Notification"));
            Do($"touch {Tile(OldTileType.Pool)}", "wait 0.5");
            Assert.Equal(1, Count(OldTileType.vegefish));
            Assert.Equal("0", Text("BtnFishSeed/Text"));
            var fish = Tile(OldTileType.vegefish);
            // Three feeds spend all the grass, as numGrass 0 shows.
            Do("wait 1", "down BtnGrass", $"touch {fish}", $"touch {fish}", $"touch {fish}", "wait 1");
            Assert.Equal(0, Digits.numGrass);
            Do("wait 15");
            // Trim removes the quotes Tile added, so the name can serve as a path to the Crop
            // child.
            Assert.Equal("fish_mature", Get<SpriteRenderer>(fish.Trim('"') + "/Crop").sprite.name);
            Do("wait 6");
            Assert.True(Obj(fish.Trim('"')).transform.Find("ManureNode").childCount > 0);
            Do("down BtnGet", $"touch {fish}", "wait 3");
            // The harvest leaves 2 fish, which meets the goal. The 3 grass seeds given for it show
            // on the seed button with the next goal's note.
            Assert.Equal(2, Digits.numFish);
            Assert.Equal("3", Text("BtnGrassSeed/Text"));
            Assert.Equal("Harvest 8 grass.", Text("Note/Paper/Desc"));
        }

        [Fact]
        public void ARipeFishLeftToStarveDiesStill()
        {
            ToSecondGoal();
            Do("down BtnFishSeed", $"touch {Tile(OldTileType.Pool)}");
            var fish = Tile(OldTileType.vegefish);
            // Fed and left 20 seconds, the fish is ripe. After 40 more seconds without a harvest
            // it is dead.
            Do("wait 1", "down BtnGrass", $"touch {fish}", $"touch {fish}", $"touch {fish}", "wait 20");
            Assert.Equal(OldTileState.harvest, Obj(fish.Trim('"')).GetComponent<TileSimple>().getState());
            Do("wait 40");
            Assert.Equal(OldTileState.dead, Obj(fish.Trim('"')).GetComponent<TileSimple>().getState());
            // No tween may still run on the dead crop, so it stays still.
            Assert.False(DG.Tweening.DOTween.IsTweening(Obj(fish.Trim('"') + "/Crop").transform));
        }

        [Fact]
        public void GrassIsPlantedAndHarvestedWithItsRipeNeighboursUntilTheLastGoalEnds()
        {
            ToSecondGoal();
            // The Do call runs first, so the fish is placed before Tile looks up the vegefish.
            // Whatever Do returns is prepended to that name.
            var fish = (Do("down BtnFishSeed", $"touch {Tile(OldTileType.Pool)}") + Tile(OldTileType.vegefish));
            // Feeding, 16 seconds of growth and one harvest meet the fish goal, and the Note click
            // opens the grass goal.
            Do("wait 1", "down BtnGrass", $"touch {fish}", $"touch {fish}", $"touch {fish}", "wait 16", "down BtnGet", $"touch {fish}", "wait 3", "click Note", "wait 2");
            // A fertile plot with two fertile plots around it.
            var fertile = Object.FindObjectsOfType<TileSimple>().Where(t => t.getType() == OldTileType.Ground && t.FertilizerOfSoil > 0.5f).ToList();
            // center is the first fertile ground tile with at least two other fertile tiles within
            // one row and one column. That gives three tiles in row, and First throws if no such
            // tile exists.
            var center = fertile.First(t => fertile.Count(n => n != t && System.Math.Abs(n.getRow() - t.getRow()) <= 1 && System.Math.Abs(n.getCol() - t.getCol()) <= 1) >= 2);
            var row = new[] { center }.Concat(fertile.Where(n => n != center && System.Math.Abs(n.getRow() - center.getRow()) <= 1
                && System.Math.Abs(n.getCol() - center.getCol()) <= 1).Take(2)).ToList();
            // One touch command with three quoted names plants all three, spending the 3 seeds the
            // fish goal gave.
            Do("down BtnGrassSeed", "touch " + string.Join(" ", row.Select(t => $"\"{t.name}\"")), "wait 1");
            Assert.All(row, t => Assert.Equal(OldTileType.wheat, t.getType()));
            Assert.Equal(0, Digits.numGrassSeed);
            Do("wait 10");
            Assert.All(row, t => Assert.Equal(OldTileState.harvest, t.getState()));
            // Harvesting row[0] also takes its ripe neighbours, so the 3 plants give 6 grass,
            // which the counter and Canvas/Now both show.
            Do("down BtnGet", $"touch \"{row[0].name}\"", "wait 3");
            Assert.Equal(6, Digits.numGrass);
            Assert.Equal("6", Text("Canvas/Now"));
            // After 10 more seconds a second harvest on the same tile ends the last goal.
            Do("wait 10", $"touch \"{row[0].name}\"", "wait 3");
            Assert.StartsWith("You finished all the tasks", Text("Note/Paper/Desc"));
        }

        [Fact]
        public void SeasonsAndDateTurnAndSpacePausesUnderTheWhiteMask()
        {
            StartDemo();
            Do("click Note", "wait 1", "click Note", "wait 1");
            var date = Text("DateText");
            // 61 seconds moves the demo into summer, which sets the static growingRatio to 0.8 and
            // changes the date text.
            Do("wait 61");
            Assert.Equal("Summer", Get<Image>("CurrentSeason").sprite.name);
            Assert.Equal(0.8f, TileSimple.growingRatio, 3);
            Assert.NotEqual(date, Text("DateText"));
            // Space toggles the pause. The WhiteMask fades above half alpha on pausing and back to
            // fully clear on resuming.
            Do("key Space", "wait 0.5");
            Assert.True(Digits.isGamePause);
            Assert.True(Get<Image>("WhiteMask").color.a > 0.5f);
            Do("key Space", "wait 0.5");
            Assert.False(Digits.isGamePause);
            Assert.Equal(0f, Get<Image>("WhiteMask").color.a);
        }

        void LoseTheLastFish()
        {
            ToSecondGoal();
            // With the only fish placed and never fed, 30 seconds runs the fish out, and the game
            // pauses on the fail note.
            Do("down BtnFishSeed", $"touch {Tile(OldTileType.Pool)}", "wait 30");
            Assert.StartsWith("Oh No! You ran out", Text("Note/Paper/Desc"));
            Assert.True(Digits.isGamePause);
        }

        [Fact]
        public void LosingTheLastFishShowsTheFailNoteAndRRestarts()
        {
            LoseTheLastFish();
            // R from the fail note goes back to Title, and a fresh start shows the first goal
            // again.
            Do("key R", "wait 0.1");
            Assert.Equal("Title", Scene);
            Do("mouse", "wait 2.2");
            Assert.Equal("Dig the stone: make 4 plots of ground.", Text("Note/Paper/Desc"));
        }

        [Fact]
        public void AClickOnTheFailNoteRestartsToo()
        {
            LoseTheLastFish();
            // A click on the fail note leads to Title as well.
            Do("click Note", "wait 1");
            Assert.Equal("Title", Scene);
        }
    }
}
