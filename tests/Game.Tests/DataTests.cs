/*
 * Loads each level of every chapter and checks that its tile layout exists and that every resource
 * and order item, plus each item reached through eaten or produced names, resolves to matching
 * info and an icon.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class DataTests : Fresh
    {
        [Fact]
        public void EveryShippedLevelAndItemLoads()
        {
            LevelDataBase.initDataBase();
            for (int c = 0; c < LevelDataBase.lastChapter; c++)
                for (int l = 0; l < LevelDataBase.GetlastLevelInChapter(c); l++)
                {
                    LevelDataBase.initLevelData(l, c);
                    Assert.NotNull(LevelDataBase.getTileLayout());
                    var names = LevelDataBase.getInitResources().Select(r => r.name)
                        .Concat(LevelDataBase.getClientDatas().SelectMany(cd => cd.orders).Select(o => o.name)).ToList();
                    for (int i = 0; i < names.Count; i++)
                    {
                        var item = ItemBase.getItemInfo(names[i]);
                        Assert.Equal(names[i], item.name);
                        Assert.NotNull(item.eatItems);
                        // Adding unseen eaten and product names while the loop rereads names.Count
                        // makes the list a worklist, so each item reached is checked once. Except
                        // also drops repeats among the new names, so cycles end. A null product
                        // counts as no products.
                        names.AddRange(item.eatItems.Concat(item.product ?? new string[0]).Except(names));
                        Assert.NotNull(ItemBase.getItemIcon(item.name));
                    }
                }
        }
    }
}
