/// <summary>
/// Shared enumerations for the farming game: which UI element a tutorial step points at, what the
/// player is manipulating or doing, tile and item states, the overall game state and the reasons a
/// level can end in failure.
/// </summary>
public enum UIElementsType
{
    SeedPanel,
    TaskPanel,
    ActionPanel,
    MaskImage,
    HandImage,
    AccelerateBar,
    /// <summary>
    /// From here on the values are negative, so the finder's portrait and landscape lookups reject
    /// them and GetUISlot resolves them through the map, while the non-negative members above
    /// double as indices into those arrays.
    /// </summary>
    Map = -1,
    isHungry = -2,
    TileType = -3,
    ItemStage = -4
}
public enum ManipulationState
{
    wheat,
    vegefish,
    wheatSeed,
    vegefishSeed,
    Harvest,
    Shovel,
    pig,
    waterflower,
    Manure,
    meatfish,
    pigSeed,
    waterflowerSeed,
    meatfishSeed,
    None//UI特有
}

//控制操纵行为，但会在UI端，也会在Tile上作用？
public enum GameAction
{
    Null,//用于代表普通的滑动
    Shovel,
    Seed,
    Water,
    Poo,
    Raise,
    Pickup,
    Feed,
    Harvest
}

//记录Tile的状态
public enum OldTileType
{
    Stone,//除了铲地，其他动作都没意义
    Ground,//可以播地
    Pool,//可以养鱼
    wheat,
    vegefish,
    pig,
    waterflower,
    Manure,//肥料
    meatfish
}


//TileController由Tile类型产生Item类型，
// ItemType “长”出来，水/有效管理/UI状态都是瞬时的？
//记录Tile状态,
public enum OldTileState
{
    ready,
    digging,//铲过地，闲置
    stocking,
    starving,//没饮食
    harvest,
    dead,//动物死亡或植物长过大
    needManure//土壤没营养
}

public enum TileStatus
{
    Normal, LowManure, NoManure
}


public enum TileType
{//这几种type用于无作物/动物时点击土地位置，String和这几个相对应，合起来可以定义玩家可操作类型，用于从UI图中拉取
    /// <summary>
    /// Values are set explicitly and are not in declaration order, so any cast or stored number
    /// depends on these values rather than on position.
    /// </summary>
    Null = 0,
    Grass = 1,
    Rock = 3,
    Grass2 = 4,
    Pool = 2
}


public enum ItemStage
{
    Null, Waiting, Growing, Mature, Die, Producing
}

public enum ItemCategory
{
    //地块有效时，既是一类Item，Plant和Animal没有交集
    Null, Plant, Animal, Fertilizer
}

public enum GameState
{
    Before, During, Paused, Ended
}
//游戏失败条件
public enum FailCondition{
    TimeOut,NoResources,TooMuchFailure
}
