/*
 * Defines the JSON-backed data record for an item and static helpers that load its data, sprites
 * and prefab from Resources. Item holds growth, production, water and manure limits, feeding and
 * display text, and DeepCopy builds a second Item from an existing one. ItemBase's loaders build
 * Resources paths from a folder prefix plus the given name. Most loaders also store their result
 * in a static field, so each call overwrites what the previous call of that loader cached.
 */
using UnityEngine;

/// <summary>
/// 每个item拥有同样的结构，以此实现不同item有动态变化的链条
//  this class is a template,not for initialization
/// </summary>
[System.Serializable]
public class GrowthBuff
{
    public string name;
    public float buffValue;
}

[System.Serializable]
public class Item
{
    public bool isEmpty = false;
    public string name;
    public string displayName;
    public float growSpeed;
    public int mode; // how it product
    public float produceStartRatio;
    public float produceGap;
    public float defaultMaxHealth;
    public float starveSpeed;
    public string[] encounterActions;
    public string[] itemCategory;
    public float[] growthBuff;
    public string[] growTiles;
    public float waterMinLevel; // 土地上最低的水量，及该item的生长时，每秒水量的下降速度
    public float pooMinLevel; // 土地上最低的粪便量，及该item的生长时，每秒粪便量的下降速度
    public float waterMaxLevel;
    public float pooMaxLevel;
    public string[] eatItems;
    public float[] eatItemsBuff;

    //数据表单使用的数据
    public string icon;
    public string description;
    public string seedDesc;

    //product
    public string[] product;
    public int[] productNum;
    public int unit;
    public float popFrequence;
    //clone

    public static Item DeepCopy(Item item) {
        
        // Every field of Item is copied into a new object, but the array fields are assigned by
        // reference, so the copy and the source share the same arrays and changing an element
        // through one is seen through the other. A null argument throws when its first field is
        // read.
        return new Item()
        {
            isEmpty = item.isEmpty,
            name = item.name,
            displayName = item.displayName,
            growSpeed = item.growSpeed,
            mode = item.mode,
            produceStartRatio = item.produceStartRatio,
            produceGap = item.produceGap,
            defaultMaxHealth = item.defaultMaxHealth,
            starveSpeed = item.starveSpeed,
            encounterActions = item.encounterActions,
            itemCategory = item.itemCategory,
            growthBuff = item.growthBuff,
            growTiles = item.growTiles,
            waterMinLevel = item.waterMinLevel,
            pooMinLevel = item.pooMinLevel,
            waterMaxLevel = item.waterMaxLevel,
            pooMaxLevel = item.pooMaxLevel,
            eatItems = item.eatItems,
            eatItemsBuff = item.eatItemsBuff,
            icon = item.icon,
            description = item.description,
            seedDesc = item.seedDesc,
            product = item.product,
            productNum = item.productNum,
            unit = item.unit,
            popFrequence = item.popFrequence
        };

    }
}

public class ItemBase : MonoBehaviour
{
    /**
     * \param filename ：text file name under resources floader , don't need file parttern
     * \return : Object of the itemBase
     */
    public static Item getItemInfo(string fileName)
    {
        // The name is appended to "Data/Items/", so "corn" loads the text asset at
        // Data/Items/corn; when no such asset exists the cast yields null and reading text throws.
        // The parsed Item replaces the static item field before it is returned.
        TextAsset textAsset = Resources.Load("Data/Items/" + fileName) as TextAsset;
        item = JsonUtility.FromJson<Item>(textAsset.text);
        return item;
    }

    public static Sprite getItemIcon(string fileName)
    {
        // Loads from Sprites/Items and caches the result in itemIcon, replacing the sprite from
        // the previous call.
        itemIcon = Resources.Load<Sprite>("Sprites/Items/" + fileName);
        return itemIcon;
    }

    public static Sprite getItemSeedIcon(string fileName)
    {
        // Seed sprites live in Sprites/Seeds; this result and the disabled variant below share the
        // itemSeedIcon field.
        itemSeedIcon = Resources.Load<Sprite>("Sprites/Seeds/" + fileName);
        return itemSeedIcon;
    }

    public static Sprite getItemSeedDisableIcon(string fileName)
    {
        // The disabled variant is the seed sprite name plus "_disabled", so "corn" loads
        // Sprites/Seeds/corn_disabled.
        itemSeedIcon = Resources.Load<Sprite>("Sprites/Seeds/" + fileName + "_disabled");
        return itemSeedIcon;
    }
    public static Sprite getItemProductIcon(string fileName)
    {
        // Unlike the other sprite loaders, this one returns the product sprite without caching it
        // in a static field.
        return Resources.Load<Sprite>("Sprites/Products/" + fileName);
    }

    public static GameObject getItemPrefab(string fileName)
    {
        // The name is used as the full Resources path with no folder prefix, and the result is
        // cached in itemPrefab.
        itemPrefab = Resources.Load(fileName) as GameObject;
        return itemPrefab;
    }

    /// <summary>
    /// These fields hold whatever the matching loader returned last and are shared by all callers.
    /// </summary>
    public static Item item;
    public static GameObject itemPrefab;
    public static Sprite itemIcon;
    public static Sprite itemSeedIcon;



}
