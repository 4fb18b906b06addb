/*
 * Plays levels of the combined game with scripted input and checks the shovel, big items, pause
 * and sound, speed, seasons, hand layout, screen turning, two-finger zoom, the tutorial and the
 * editor link. Each test opens a level by chapter and number, and most wait 3 seconds before they
 * act. Tiles are named row,col,type, and side slots are SideSlot(Clone), with #n picking later
 * copies. One test rewrites levelsOutput.json in the data directory before it opens a level, so
 * the edited level is what gets played.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ExtrasTests : Play
    {
        /// <summary>
        /// The four tiles a big item covers, rows 0-1 and columns 2-3, joined with semicolons into
        /// one merged tile name.
        /// </summary>
        const string Giant = "0,2;1,2;0,3;1,3";

        [Fact]
        public void ShovelDigsARockIntoGrassAndGrassIntoAPool()
        {
            OpenLevel(1, 1);
            // Two seconds into the dig, the loading fill is between 0.7 and 0.9 and the shovel
            // slot is disabled. After 9.5 more seconds the rock is gone and the shovel is free
            // again.
            Do("wait 3", "down ActionPanel/Shovel", "touch 1,1,Rock", "wait 2");
            Assert.InRange(Get<Image>("Shovel/Loading").fillAmount, 0.7f, 0.9f);
            Assert.True(Get<ActionSlotController>("ActionPanel/Shovel").ActionDisabled);
            Assert.True(Active("1,1,Rock/Action_Status/Shovel/Shovelbar Canvas"));
            Do("wait 9.5");
            Assert.False(Obj("1,1,Rock/Tile_Item/rock").activeSelf);
            Assert.False(Get<ActionSlotController>("ActionPanel/Shovel").ActionDisabled);

            // Digging turns grass into a pool and a pool back into grass, and each dig is given
            // 11.5 seconds.
            Do("down ActionPanel/Shovel", "touch 0,0,Grass", "wait 11.5");
            Assert.True(Active("Tiles/0,0,Pool"));
            Do("down ActionPanel/Shovel", "touch 0,0,Pool", "wait 11.5");
            Assert.True(Active("Tiles/0,0,Grass"));
        }

        [Fact]
        public void TouchingADigAsksWhetherToStopIt()
        {
            OpenLevel(1, 1);
            // A second touch on the tile being dug pauses the game and asks whether to stop. No
            // resumes with the dig still running.
            Do("wait 3", "down ActionPanel/Shovel", "touch 0,0,Grass", "wait 2", "touch 0,0,Grass");
            Assert.True(PauseHandler.IsGamePause);
            Assert.True(Active("CancelDig"));
            Assert.True(Get<ActionSlotController>("ActionPanel/Shovel").ActionDisabled);
            Do("click BtnNo");
            Assert.False(PauseHandler.IsGamePause);
            Assert.True(ShovelManager.Instance.isUsing);
            // Yes stops the dig, so 12 seconds later the tile is still grass rather than a pool.
            Do("touch 0,0,Grass", "click BtnYes", "wait 12");
            Assert.False(ShovelManager.Instance.isUsing);
            Assert.True(Active("Tiles/0,0,Grass"));
        }

        [Fact]
        public void ShovelRemovesAGrowingItemAndRefundsIt()
        {
            OpenLevel(1, 1);
            // The seed is planted, and one second later the shovel on the same tile removes the
            // growing wheat at once.
            Do("wait 3", "down SideSlot(Clone)", "touch 0,0,Grass", "wait 1", "down ActionPanel/Shovel", "touch 0,0,Grass");
            Assert.False(Obj("0,0,Grass/Tile_Item/wheat").activeSelf);
            // The shovel gave the planted seed back.
            Assert.Equal("2", Text("SideSlot(Clone)/Num"));
        }

        [Fact]
        public void ShovelGivesAProducingCowBackAndLeavesNoProduct()
        {
            OpenLevel(1, 2);
            // Slot #2 puts a cow on 0,0 and slot #1 is then used on the same tile. The touches at
            // 3-second steps bring the cow to showing a product box.
            Do("wait 3", "down SideSlot(Clone)#2", "touch 0,0,Grass", "down SideSlot(Clone)#1", "touch 0,0,Grass",
               "wait 3", "touch 0,0,Grass", "wait 3", "touch 0,0,Grass", "wait 3");
            Assert.True(Active("0,0,Grass/Tile_Item/cow/produce/box/box2"));
            Do("down ActionPanel/Shovel", "touch 0,0,Grass");
            // The shovel gives the cow back, so slot #2 returns to 2.
            Assert.Equal("2", Text("SideSlot(Clone)#2/Num"));
            // The empty tile takes a seed: no product is left to harvest instead.
            Do("down SideSlot(Clone)#1", "touch 0,0,Grass");
            Assert.True(Active("0,0,Grass/Tile_Item/wheat"));
        }

        [Fact]
        public void BigItemMergesFourGrassTilesAndTheShovelSplitsThem()
        {
            OpenLevel(2, 1);
            // With the big item chosen, touching 0,2 shows the merged tile in place of its four
            // parts, so 1,3 is hidden. Touching the merged name then plants the apple tree.
            Do("wait 3", "down SideSlot(Clone)#3", "touch 0,2,Grass");
            Assert.False(Obj("Tiles/1,3,Grass").activeSelf);
            Do($"touch \"{Giant}\"");
            Assert.True(Active($"{Giant}/Tile_Item/appletree"));
            Assert.Equal("0", Text("SideSlot(Clone)#3/Num"));
            // The shovel splits the merged tile back into four and refunds the tree. The merged
            // name then no longer exists.
            Do("down ActionPanel/Shovel", $"touch \"{Giant}\"", "wait 1");
            Assert.True(Active("Tiles/1,3,Grass"));
            Assert.StartsWith("error", Do($"show \"{Giant}\""));
            Assert.Equal("1", Text("SideSlot(Clone)#3/Num"));
        }

        [Fact]
        public void PauseOpensTheSoundPanelWhoseSlidersSetAndKeepTheVolumes()
        {
            OpenLevel(1, 1);
            Do("click BtnPause");
            Assert.True(PauseHandler.IsGamePause);
            Assert.True(Active("MUISCANDSOUND"));
            // Clicking Pause/Background closes the panel, and one second lets the background fade
            // to alpha 0.
            Do("slide MusicSlider 0.3", "slide SoundSlider 0.5", "click Pause/Background", "wait 1");
            Assert.False(PauseHandler.IsGamePause);
            Assert.Equal(0f, Get<Image>("Pause/Background").color.a, 2);
            Assert.Equal(0.3f, MusicManager.Instance.musicSource.volume, 3);
            Assert.Equal(0.5f, SoundManager.Instance.efxSources[0].volume, 3);

            // Reopening the level shows the same slider values, so the volumes are kept past a
            // reload.
            OpenLevel(1, 1);
            Do("click BtnPause");
            Assert.Equal(0.3f, Get<Slider>("MusicSlider").value, 3);
            Assert.Equal(0.5f, Get<Slider>("SoundSlider").value, 3);
            Do("click BtnPause");
            Assert.False(PauseHandler.IsGamePause);
        }

        [Fact]
        public void AccelerateDoublesTheSpeedAndBack()
        {
            OpenLevel(1, 1);
            // Accelerate toggles Time.timeScale between 1 and 2 and swaps the button sprite.
            Do("click Accelerate");
            Assert.Equal(2f, Time.timeScale);
            Assert.Equal("speed_double", Get<Image>("Accelerate").sprite.name);
            Do("click Accelerate");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SeasonsAnnounceTheirChangeAndRecolourTheSlots()
        {
            OpenLevel(2, 1);
            // Level 2-1 starts with slot #2 yellow. At 25.5 seconds the coming summer is
            // announced, and 5 seconds later it arrives and turns the slot green.
            Assert.Equal("yellowSprite", Get<Image>("SideSlot(Clone)#2").sprite.name);
            Do("wait 25.5");
            Assert.Equal("Summer is coming", Text("SeasonComing/Text"));
            Assert.True(Get<CanvasGroup>("SeasonComing").alpha > 0.5f);
            Do("wait 5");
            Assert.Equal("Summer", Text("SeasonText/Text"));
            Assert.Equal("Summer", WeatherManager.Instance.curSeason);
            Assert.Equal("greenSpite", Get<Image>("SideSlot(Clone)#2").sprite.name);
            Assert.True(Active("Indicator/vegefish"));
            // Winter drops the grass to its poorest manure.
            Assert.True(Active("Tiles/2,0,Grass/Tile_Status/Tile_Grass_Green"));
            // 60 more seconds reach winter, which turns the grass at 2,0 from green to grey.
            Do("wait 60");
            Assert.Equal("Winter", WeatherManager.Instance.curSeason);
            Assert.True(Active("Tiles/2,0,Grass/Tile_Status/Tile_Grass_Grey"));
        }

        [Fact]
        public void ALevelWithNoSeasonsRunsItsClockAndSlots()
        {
            // c1l3 is taken from the bundled Data/levels, its seasons and durations are emptied,
            // and the whole set is written to levelsOutput.json before the level opens.
            var levels = (Dictionary<string, object>)Json.Deserialize(((TextAsset)Resources.Load("Data/levels")).text);
            var level = (Dictionary<string, object>)levels["c1l3"];
            level["seasons"] = new List<object>();
            level["durations"] = new List<object>();
            File.WriteAllText(Path.Combine(DataDir, "levelsOutput.json"), Json.Serialize(levels));
            OpenLevel(1, 3);
            Do("wait 3", "down SideSlot(Clone)#1", "touch 0,0,Grass", "wait 5");
            Assert.Equal("0", Text("SideSlot(Clone)#1/Num"));
            // Without seasons the clock still runs, with Ring3 filled between 0.9 and 0.99, and
            // the planted seed has left slot #1 at 0.
            Assert.InRange(Get<Image>("Clock/Ring3").fillAmount, 0.9f, 0.99f);
        }

        [Fact]
        public void HandChoiceMirrorsThePanelsAndIsRemembered()
        {
            OpenLevel(1, 1);
            Assert.True(Get<Toggle>("RightHand").isOn);
            // The left hand anchors the action panel lower left and starts the side panel grid at
            // upper left. Reopening the level keeps the choice.
            Do("click LeftHand");
            Assert.False(Get<Toggle>("RightHand").isOn);
            Assert.Equal(TextAnchor.LowerLeft, Get<VerticalLayoutGroup>("ActionPanel").childAlignment);
            Assert.Equal(GridLayoutGroup.Corner.UpperLeft, Get<GridLayoutGroup>("SidePanel/Viewport/Content").startCorner);
            OpenLevel(1, 1);
            Assert.True(Get<Toggle>("LeftHand").isOn);
        }

        [Fact]
        public void TurningTheScreenSwitchesCanvasesAndFitsTheCamera()
        {
            OpenLevel(1, 2);
            var told = new List<bool>();
            // The method group makes told.Add the handler, so each change appends its bool. The
            // event is static, so the handler is removed in finally, even when an assertion fails.
            CanvasHandler.CanvasDirectionChange tell = told.Add;
            CanvasHandler.OnCanvasDirectionChange += tell;
            try
            {
                Do("orient landscape");
                Assert.True(Active("CanvasLandscape"));
                Assert.False(Active("CanvasPortrait"));
                // Landscape sets the orthographic size to 2.5 and portrait sets it to 4. The
                // events record true and then false.
                Assert.Equal(2.5f, Camera.main.orthographicSize);
                Do("orient portrait");
                Assert.True(Active("CanvasPortrait"));
                Assert.Equal(4f, Camera.main.orthographicSize);
                Assert.Equal(new[] { true, false }, told);
            }
            finally { CanvasHandler.OnCanvasDirectionChange -= tell; }
        }

        [Fact]
        public void TwoFingersZoomAndPanTheCameraAndTheMaskFollows()
        {
            OpenLevel(1, 1);
            // Each call moves two touches to the given x positions at one y and steps a single
            // frame, so consecutive calls make up a two-finger gesture.
            void Fingers(float left, float right, float y)
            {
                Input.AddTouch(new Touch { fingerId = 0, position = new Vector2(left, y), phase = TouchPhase.Moved });
                Input.AddTouch(new Touch { fingerId = 1, position = new Vector2(right, y), phase = TouchPhase.Moved });
                Engine.Step(Host.Shell.FrameTime);
            }
            // The flag is static: a demo played earlier in this test run may have left it set.
            CameraMoveAndZoom.isTakingAction = false;
            Do("wait 9");
            // Between these two frames the spread doubles from 200 to 400 pixels and the fingers
            // move up 100. That zooms to 2.5 and moves the camera below y 0.
            Fingers(400, 600, 900);
            Fingers(300, 700, 1000);
            Assert.Equal(2.5f, Camera.main.orthographicSize, 3);
            Assert.True(Camera.main.transform.position.y < 0);
            // Zoomed in to the closest, the tutorial's spotlight grows with it: 0.5 x 2 x 5 / 2.
            Fingers(100, 900, 1000);
            // The wider spread of 800 stops at size 2.
            Assert.Equal(2f, Camera.main.orthographicSize, 3);
            Assert.Equal(2.5f, Obj("TutorialMask").transform.localScale.x, 3);
        }

        [Fact]
        public void TutorialLeadsThroughItsStepsBeforeTheClockStarts()
        {
            OpenLevel(1, 1);
            // One second in, the mask shows and TimeCounter has not started yet.
            Do("wait 1");
            Assert.True(Active("TutorialMask"));
            Assert.False(TimeCounter.init);
            // After the cards' wait the first step points at the wheat seeds.
            Do("wait 8");
            Assert.True(TimeCounter.init);
            Assert.True(Active("TutorialHand"));
            Assert.Equal(Obj("SideSlot(Clone)").transform.position, Obj("TutorialMask").transform.position);
            Do("down SideSlot(Clone)", "wait 1");
            Assert.True(Active("TutorialMask"));
            // The second step centres the mask on 0,0 Grass, shifted 0.3 in x and z and converted
            // to screen space.
            Assert.Equal(Camera.main.WorldToScreenPoint(Obj("0,0,Grass").transform.position + new Vector3(0.3f, 0, 0.3f)),
                Obj("TutorialMask").transform.position);
            // Planting the seed ends the masked steps.
            Do("touch 0,0,Grass", "wait 1");
            Assert.False(Active("TutorialMask"));
            // The second harvest makes client 0 ready, and the hand points at it.
            Do("wait 10", "touch 0,0,Grass", "wait 0.5");
            Assert.False(Active("TutorialHand"));
            Do("wait 11", "touch 0,0,Grass", "wait 0.5");
            Assert.True(Active("TutorialHand"));
            Assert.Equal(Obj("ClientSlot(Clone)#1").transform.GetChild(0).position, Obj("TutorialHand").transform.position);
            // Turning the screen after the last step leaves the finished tutorial alone.
            Do("wait 2", "orient landscape", "wait 1", "orient portrait");
        }

        [Fact]
        public void UnfinishedTutorialDoesNotFollowIntoTheReplay()
        {
            OpenLevel(1, 1);
            // Replay is called 9 seconds in, while the tutorial is unfinished. After waits for the
            // reload and the intro, the wheat appearing shows that planting went through.
            Do("wait 9");
            GameManager.Instance.Replay();
            Do("wait 1.2", "wait 9", "down SideSlot(Clone)", "touch 0,0,Grass");
            Assert.True(Active("0,0,Grass/Tile_Item/wheat"));
        }

        [Fact]
        public void EditorButtonOpensTheEditorForThisLevel()
        {
            OpenLevel(1, 2);
            // The editor keeps index 1 for level 2, since the index counts from 0.
            Do("click Editor");
            Assert.Equal("Editor", Scene);
            Assert.Equal(1, GameManager.Instance.currentLevel);
        }
    }
}
