/*
 * A singleton holding inspector-set sprites for crops, tiles, tools, seasons and area markers,
 * kept across scene loads. Other scripts read them through Instance; NoteController compares
 * sprite references with shovel_icon and pig_icon to choose an icon's scale.
 */
using UnityEngine;


public class SpriteManager : MonoBehaviour {
    private static SpriteManager instance;
    public Sprite grass_init;
    public Sprite grass_mature;
    public Sprite grass_icon;

    public Sprite fish_init;
    public Sprite fish_mature;
    public Sprite fish_icon;

    public Sprite pig_init;
    public Sprite pig_mature;
    public Sprite pig_icon;

    public Sprite hand_icon;
    public Sprite shovel_icon;
    public Sprite fishNet_icon;
    public Sprite sikle_icon;

    public Sprite tile_ground;
    public Sprite tile_pool;
    public Sprite tile_stone;
    public static SpriteManager Instance {
        get {
            return instance;
        }
    }

    public Sprite waterGrass_init;
    public Sprite waterGrass_mature;
    public Sprite waterGrass_icon;

    public Sprite manure;

    public Sprite redFish_init;
    public Sprite redFish_mature;
    public Sprite redFish_icon;

    public Sprite Spring;
    public Sprite Summer;
    public Sprite Autumn;
    public Sprite Winter;

    public Sprite groundArea;
    public Sprite pondArea;
    public Sprite grassArea;
    public Sprite waterGrassArea;
    public Sprite hFishArea;
    public Sprite OfishArea;
    public Sprite PigArea;

    private void Awake() {
        //singleton pattern
        if (instance != null && instance != this) {
            // A second copy, such as one met when its scene reloads, destroys its own GameObject,
            // so Instance stays the first one.
            Destroy(this.gameObject);
        } else {
            instance = this;
        }
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Any season other than Spring, Summer or Autumn returns Winter.
    /// </summary>
    public Sprite getSeasonSprite(Season season) {
        if (season == Season.Spring) {
            return Spring;
        } else if (season == Season.Summer) {
            return Summer;
        } else if (season == Season.Autumn) {
            return Autumn;
        }
        return Winter;
    }

    public void FunctionYouNeed() {
        Debug.Log("FunctionYouNeed is called :)");
    }
}
