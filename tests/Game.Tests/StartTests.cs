/*
 * Tests for the title screen and the level-select screen: the fade into the demo, chapter and
 * level buttons with the stars saved in PlayerPrefs, the Harvest Auto toggle, clearing saved data,
 * and loading a chosen level. The last test starts the host program twice as a separate process to
 * show that the chosen chapter outlasts a restart.
 */
using System.Diagnostics;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Play
    {
        [Fact]
        public void TitleClickFadesIntoTheDemo()
        {
            Open("Title");
            Do("mouse", "wait 0.5");
            // Half a second after the click the mask is partway through its fade, with alpha
            // between 0.3 and 0.9.
            Assert.InRange(Get<Image>("Mask").color.a, 0.3f, 0.9f);
            Do("wait 0.6");
            Assert.Equal("Demo", Scene);
        }

        [Fact]
        public void ChapterButtonsListLevelsWithTheirStarsAndBackReturns()
        {
            // Two stars saved for level 1-1 should light Star2 white and leave Star3 black.
            PlayerPrefs.SetInt("c1l1", 2);
            Open("LevelSelect");
            Assert.True(Obj("Clear data & reload").activeInHierarchy);
            Assert.False(Obj("BtnBack").activeSelf);

            Do("click BtnLevel1");
            Assert.False(Obj("BtnLevel2").activeSelf);
            Assert.True(Obj("BtnBack").activeSelf);
            Assert.Equal("1 - 1", Get<Text>("BtnLevel1 - 1/Text").text);
            Assert.True(Obj("BtnLevel1 - 1/Stars").activeSelf);
            Assert.Equal(Color.white, Get<Image>("BtnLevel1 - 1/Stars/Star2").color);
            Assert.Equal(Color.black, Get<Image>("BtnLevel1 - 1/Stars/Star3").color);
            // A level with no saved key shows no stars.
            Assert.False(Obj("BtnLevel1 - 2/Stars").activeSelf);

            Do("click BtnBack");
            Assert.True(Obj("BtnLevel2").activeSelf);
            // After Back, the level buttons of chapter 1 no longer exist, so show reports an
            // error.
            Assert.StartsWith("error", Do("show \"BtnLevel1 - 1\""));
        }

        [Fact]
        public void HarvestAutoFlipsAndClearDataHidesTheStars()
        {
            PlayerPrefs.SetInt("c1l1", 3);
            // With a saved last chapter of 0, LevelSelect opens straight into chapter 1, so Back
            // is pressed before the toggle can be reached.
            PlayerPrefs.SetInt("last selected chapter", 0);
            Open("LevelSelect");
            Assert.True(Obj("BtnLevel1 - 1/Stars").activeSelf);

            Do("click BtnBack", "click \"Harvest Auto On\"");
            Assert.True(GameManager.Instance.isHarvestButton);
            Do("click \"Harvest Auto Off\"");
            Assert.False(GameManager.Instance.isHarvestButton);

            Do("click BtnLevel1", "click BtnBack", "click \"Clear data & reload\"");
            // Clearing the data deletes the star keys from PlayerPrefs.
            Assert.False(PlayerPrefs.HasKey("c1l1"));
            Do("click BtnLevel1");
            Assert.False(Obj("BtnLevel1 - 1/Stars").activeSelf);
        }

        [Fact]
        public void HarvestAutoLabelShowsTheClicksActionAfterALevel()
        {
            Open("LevelSelect");
            // Level 1-3 is lost by feeding the cow, and the test then returns through the
            // game-over button to the chapter list.
            Do("click \"Harvest Auto On\"", "click BtnLevel1", "click \"BtnLevel1 - 3\"", "wait 4",
                "down SideSlot(Clone)#2", "touch 0,0,Grass", "down SideSlot(Clone)#1", "touch 0,0,Grass", "wait 1",
                "click \"Back to level select\"", "wait 1.2", "click BtnBack");
            Assert.Equal("LevelSelect", Scene);
            Assert.True(GameManager.Instance.isHarvestButton);
            // The label shows the action a click would take, so with the flag on it reads "Off".
            Assert.True(Active("Harvest Auto Off"));
        }

        [Fact]
        public void ChoosingALevelLoadsItsDataAndTheLevelScene()
        {
            Open("LevelSelect");
            Do("click BtnLevel2", "click \"BtnLevel2 - 1\"");
            // levelPair holds zero-based indices, so chapter 2, level 1 is (1, 0).
            Assert.Equal(new Vector2Int(1, 0).ToString(), GameManager.Instance.levelPair.ToString());
            Assert.Equal("Seasons by the pond", LevelDataBase.getLevelName());
            Do("wait 1.2");
            Assert.Equal("LEVEL_Combined", Scene);
        }

        [Fact]
        public void TheLastChapterReopensAfterARestartOfTheHost()
        {
            string Host(string script)
            {
                // Runs the compiled host with LevelSelect as its scene and the test's data
                // directory, feeding commands through standard input.
                var start = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\" LevelSelect --data \"{DataDir}\"")
                    { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using var p = Process.Start(start);
                p.StandardInput.Write(script);
                p.StandardInput.Close();
                // Standard error is drained in the background while standard output is read, so a
                // full error pipe cannot stall the child process.
                p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
            // The first run opens level 2-2, which stores the chosen chapter.
            Host("click BtnLevel2\nclick \"BtnLevel2 - 2\"\nwait 1.2\nscene\n");
            var shown = Host("show Content\n");
            Assert.Contains("BtnLevel2 - 2", shown);
            // On the second run LevelSelect reopens chapter 2, listing its level buttons and
            // leaving chapter 1's button inactive.
            Assert.Contains("BtnLevel1 (inactive)", shown);
        }
    }
}
