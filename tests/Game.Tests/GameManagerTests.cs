/*
 * Checks GameManager's item counting and its NoResources failure rule on bare managers, with no
 * scene loaded. NewManager destroys any earlier manager, adds a fresh one and seeds its starting
 * counts. The constructor subscribes fails to the static OnFail event and Dispose removes it, so
 * fails holds only this test's failures. One test registers goat item data in Resources to cover a
 * producer with two products.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameManagerTests : Fresh
    {
        readonly List<FailCondition> fails = new List<FailCondition>();

        GameManager NewManager(params (string name, int bar)[] items)
        {
            foreach (var old in Object.FindObjectsOfType<GameManager>()) Object.DestroyImmediate(old.gameObject);
            var gm = new GameObject("GameManager").AddComponent<GameManager>();
            // Each item goes through UpdateItemNumDic with true, which sets its starting count.
            foreach (var (name, bar) in items) gm.UpdateItemNumDic(name, bar, true);
            return gm;
        }

        public GameManagerTests() => GameManager.OnFail += fails.Add;
        public override void Dispose()
        {
            GameManager.OnFail -= fails.Add;
            base.Dispose();
        }

        [Fact]
        public void TaskEntryIsRemovedAtZero()
        {
            var gm = NewManager();
            gm.UpdateTaskItemNumDic("wheat", 2);
            gm.UpdateTaskItemNumDic("wheat", -2);
            // taskItemNumDic is private and read by reflection. Adding 2 and then taking 2 must
            // remove the key rather than leave a 0 entry.
            var tasks = (Dictionary<string, int>)typeof(GameManager).GetField("taskItemNumDic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gm);
            Assert.False(tasks.ContainsKey("wheat"));
        }

        [Fact]
        public void TileCountsOnlyKnownItems()
        {
            var gm = NewManager(("wheat", 2));
            // Stone has no starting entry, so its tile count is ignored and reads 0. Wheat's
            // starting 2 plus 1 on tiles gives 3.
            gm.UpdateTileItemNumDic("wheat", 1);
            gm.UpdateTileItemNumDic("stone", 1);
            Assert.Equal(3, gm.CheckItemNum("wheat"));
            Assert.Equal(0, gm.CheckItemNum("stone"));
        }

        [Fact]
        public void UsedUpGoalItemFails()
        {
            var gm = NewManager(("wheat", 0));
            gm.UpdateTaskItemNumDic("wheat", 1);
            // Wheat at 0 against a goal of 1 raises exactly one NoResources.
            gm.DetermineWhetherResourcesAreUsedUp("wheat");
            Assert.Equal(new[] { FailCondition.NoResources }, fails);
        }

        [Fact]
        public void ConsumerWithAnotherFoodLeftDoesNotFail()
        {
            // The chicken (a goal) eats wheat and apples: wheat is gone, apples are left.
            var gm = NewManager(("wheat", 0), ("appletree", 1), ("chicken", 0));
            gm.UpdateTaskItemNumDic("chicken", 1);
            gm.DetermineWhetherResourcesAreUsedUp("wheat");
            Assert.Empty(fails);

            gm = NewManager(("wheat", 0), ("appletree", 0), ("chicken", 0));
            gm.UpdateTaskItemNumDic("chicken", 1);
            gm.DetermineWhetherResourcesAreUsedUp("wheat");
            // The first case left fails empty, so this single entry comes from the second manager,
            // where both foods are at 0.
            Assert.Equal(new[] { FailCondition.NoResources }, fails);
        }

        [Fact]
        public void ProducerWhoseProductCoversTheGoalDoesNotFail()
        {
            // The last cow is gone, but the milk the order needs is already there.
            var gm = NewManager(("cow", 0), ("milk", 1));
            gm.UpdateTaskItemNumDic("milk", 1);
            gm.DetermineWhetherResourcesAreUsedUp("milk");
            Assert.Empty(fails);

            gm = NewManager(("cow", 0), ("milk", 0));
            gm.UpdateTaskItemNumDic("milk", 1);
            gm.DetermineWhetherResourcesAreUsedUp("milk");
            Assert.Equal(new[] { FailCondition.NoResources }, fails);

            // An animal of two products: the first is short of its goal, the second has enough.
            Resources.Register("Data/Items/goat", new TextAsset("{\"name\":\"goat\",\"product\":[\"wool\",\"milk\"]}"));
            // Cleared because the milk case above added one entry.
            fails.Clear();
            gm = NewManager(("goat", 0), ("wool", 0), ("milk", 1));
            gm.UpdateTaskItemNumDic("wool", 1);
            gm.UpdateTaskItemNumDic("milk", 1);
            // Checked on the goat: wool has 0 against its goal of 1, while milk has 1 against its
            // goal of 1.
            gm.DetermineWhetherResourcesAreUsedUp("goat");
            Assert.Empty(fails);
        }
    }
}
