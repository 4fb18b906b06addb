/*
 * Tests for LevelDataBase that write a chapters file and a levels file into DataDir, reload the
 * database from them, and then check how one level is parsed, how chapter and level numbers are
 * checked, and how inserting and removing a level rewrites both files. Each test calls WriteFiles
 * first, so every test starts from the same two-level chapter.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelDataBaseTests : Fresh
    {
        const string Chapters = "{\"chapterDataArray\":[{\"name\":\"A\",\"levelIds\":[\"l1\",\"l2\"]}]}";
        /// <summary>
        /// Level l1 sets every field, and l2 leaves out seasons and durations, so one string covers
        /// both the full parse and the default.
        /// </summary>
        const string Levels = "{\"l1\":{\"levelName\":\"One\",\"layout\":[[1,2],[3,1]],\"pooLevel\":[[1,0.5],[0.3,1]],"
            + "\"listAction\":[\"Shovel\"],\"listContent\":[\"wheat\",\"cow\"],\"itemNum\":[3,1],"
            + "\"clients\":[{\"nameList\":[\"milk\",\"wheat\"],\"itemNum\":[1,2]}],\"timeLimit\":120,"
            + "\"seasons\":[0,3],\"durations\":[20,40]},"
            + "\"l2\":{\"levelName\":\"Two\",\"layout\":[[1]],\"pooLevel\":[[1]],\"listAction\":[],\"listContent\":[],"
            + "\"itemNum\":[],\"clients\":[],\"timeLimit\":60}}";

        void WriteFiles()
        {
            File.WriteAllText(Path.Combine(DataDir, "chaptersOutput.json"), Chapters);
            File.WriteAllText(Path.Combine(DataDir, "levelsOutput.json"), Levels);
            // Called only after both files exist, so the database reads these strings rather than
            // any earlier data.
            LevelDataBase.initDataBase();
        }

        [Fact]
        public void LoadsTheSavedCopyAndParsesALevel()
        {
            WriteFiles();
            // The level index comes first here: (0, 0) is l1 and (1, 0) is l2, both in chapter 0.
            LevelDataBase.initLevelData(0, 0);

            Assert.Equal("One", LevelDataBase.getLevelName());
            var layout = LevelDataBase.getTileLayout();
            // Layout value 2 at row 0, column 1 is expected as Pool, and value 3 at row 1, column
            // 0 as Rock.
            Assert.Equal(TileType.Pool, layout[0, 1].type);
            Assert.Equal(TileType.Rock, layout[1, 0].type);
            Assert.Equal(0.3f, layout[1, 0].pooLevel, 3);
            Assert.Equal(new[] { "Shovel" }, LevelDataBase.getActions());
            var resources = LevelDataBase.getInitResources();
            Assert.Equal(("cow", 1), (resources[1].name, resources[1].num));
            var order = LevelDataBase.getClientDatas()[0].orders;
            Assert.Equal(("wheat", 2), (order[1].name, order[1].num));
            Assert.Equal(120f, LevelDataBase.getTimeLimit());
            // Season numbers 0 and 3 in the file come back as Spring and Winter.
            Assert.Equal(new[] { Season.Spring, Season.Winter }, LevelDataBase.getSeasons());
            Assert.Equal(new[] { 20f, 40f }, LevelDataBase.getDurations());

            // A level without seasons gets one season of 1000 s.
            LevelDataBase.initLevelData(1, 0);
            Assert.Equal(new[] { 1000f }, LevelDataBase.getDurations());
        }

        [Fact]
        public void ValidatesChapterAndLevelNumbers()
        {
            WriteFiles();
            // The chapter comes first here, so (0, 1) is l2, while (1, 0) asks for a chapter that
            // does not exist.
            Assert.True(LevelDataBase.isValidLevelNo(0, 1));
            Assert.False(LevelDataBase.isValidLevelNo(0, 2));
            Assert.False(LevelDataBase.isValidLevelNo(1, 0));
            Assert.False(LevelDataBase.isValidLevelNo(-1, 0));
            Assert.Equal("l2", LevelDataBase.getLevelID(0, 1));
            // An out-of-range level gives an empty id rather than an exception.
            Assert.Equal("", LevelDataBase.getLevelID(0, 5));
            // Expected to be "level1" rather than the stored name "Two".
            Assert.Equal("level1", LevelDataBase.GetLevelName(0, 1));
        }

        [Fact]
        public void InsertsAfterAndRemovesALevelAndRewritesTheFiles()
        {
            WriteFiles();
            // With true, a new id goes in after index 0, so the list becomes l1, new, l2.
            LevelDataBase.UpdateChaptersAndLevels(0, 0, true);

            var ids = LevelDataBase.gameData.chapters.chapterDataArray[0].levelIds;
            Assert.Equal(3, ids.Length);
            Assert.Equal(new[] { "l1", "l2" }, new[] { ids[0], ids[2] });
            string added = ids[1];
            Assert.Contains(added, File.ReadAllText(Path.Combine(DataDir, "chaptersOutput.json")));
            Assert.Contains(added, File.ReadAllText(Path.Combine(DataDir, "levelsOutput.json")));
            // The copy reloads from the rewritten file, whole numbers still whole.
            LevelDataBase.initLevelData(1, 0);
            Assert.Contains("One", LevelDataBase.getLevelName());
            Assert.Equal(120f, LevelDataBase.getTimeLimit());
            Assert.Equal(new[] { 20f, 40f }, LevelDataBase.getDurations());

            // With false, the level at index 0 (l1) is removed from the chapter, and its entry is
            // dropped from the levels file.
            LevelDataBase.UpdateChaptersAndLevels(0, 0, false);
            Assert.Equal(new[] { added, "l2" }, LevelDataBase.gameData.chapters.chapterDataArray[0].levelIds);
            Assert.DoesNotContain("\"l1\"", File.ReadAllText(Path.Combine(DataDir, "levelsOutput.json")));
        }
    }
}
