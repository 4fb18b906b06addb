// The host's build list and the scenes it builds, with exactly the objects, names and serialized
// fields the game's scripts find or bind (see ../shared/notes/).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Make;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Registers the build list: 0 Title, 1 Demo, 2 Editor, 3 LevelSelect, 4 LEVEL_Combined.</summary>
        public static void Register()
        {
            // The project's script execution order: the note and the tiles are set up before the
            // demo's counters use them.
            Engine.ExecutionOrder[typeof(NoteController)] = -1;
            Engine.ExecutionOrder[typeof(TileGenerator)] = -1;
            // The order of the AddScene calls sets the build indices that Shell.Start and the
            // scenes' own scene numbers refer to.
            Engine.AddScene("Title", Title);
            Engine.AddScene("Demo", Demo);
            Engine.AddScene("Editor", Editor);
            Engine.AddScene("LevelSelect", LevelSelect);
            Engine.AddScene("LEVEL_Combined", Level);
        }

        /// <summary>The managers every scene has; their own Awake keeps the first of each.</summary>
        static void Managers(int chapter = 0, int level = -1)
        {
            // When no values are given, chapter 0 and level -1 are written into the GameManager.
            Add<GameManager>(Go("GameManager"), ("currentChapter", chapter), ("currentLevel", level));

            var sound = Go("SoundManager");
            // Three AudioSources sit on one object and are told apart only by these references:
            // the first two become the efxSources array and the third becomes the loop source.
            var efx = new[] { sound.AddComponent<AudioSource>(), sound.AddComponent<AudioSource>() };
            var loop = sound.AddComponent<AudioSource>();
            // Placeholders runs after the sources are set, so it fills only the SoundManager's
            // clip fields that are still empty.
            Placeholders(Add<SoundManager>(sound, ("efxSources", efx), ("efxLoopSource", loop)));

            var music = Go("MusicManager");
            var source = music.AddComponent<AudioSource>();
            // The music source is given a named clip and looping before MusicManager is added and
            // handed this source; Placeholders is not run on MusicManager.
            source.clip = new AudioClip("music", 120);
            source.loop = true;
            Add<MusicManager>(music, ("musicSource", source));

            Placeholders(Go("SpriteManager").AddComponent<SpriteManager>());
        }

        static Camera MainCamera()
        {
            var go = Go("Main Camera");
            // With the MainCamera tag, Camera.main finds this camera, and Shell uses Camera.main
            // to project world objects to screen points.
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 0, -10);
            return go.AddComponent<Camera>();
        }

        static Transform Canvas()
        {
            var canvas = Go("Canvas");
            canvas.AddComponent<Canvas>();
            // Each canvas comes with an EventSystem object, and Shell's pointer data is built on
            // EventSystem.current.
            Go("EventSystem").AddComponent<EventSystem>();
            return canvas.transform;
        }

        static void Fade(Transform canvas)
        {
            var fade = Go("FadeScene", canvas);
            Image(Go("FadeImage", fade.transform));
            // FadeScene is added after its FadeImage child already exists under it.
            fade.AddComponent<FadeScene>();
        }

        static void Title()
        {
            Managers();
            MainCamera();
            var canvas = Canvas();
            Text("TitleText", canvas, "Press to start");
            var mask = Image(Go("Mask", canvas));
            // The mask starts as fully transparent black.
            mask.color = new Color(0, 0, 0, 0);
            // levelLoaded 1 is build index 1, which is Demo in the list registered above.
            Add<PressSpaceToStart>(Go("PressSpaceToStart"), ("imgMask", mask), ("levelLoaded", 1));
            Fade(canvas);
        }

        static void LevelSelect()
        {
            Managers();
            MainCamera();
            var canvas = Canvas();
            var scroll = Go("Scroll View", canvas);
            var scrollRect = scroll.AddComponent<ScrollRect>();
            var content = Go("Content", Go("Viewport", scroll.transform).transform);
            scrollRect.content = (RectTransform)content.transform;

            var template = Prefab("BtnLevel", go =>
            {
                Image(go, "btn_level");
                go.AddComponent<Button>();
                Text("Text", go.transform);
                var stars = Go("Stars", go.transform);
                // The template's children are Star1 to Star3, and each has the sprite "star".
                for (int i = 1; i <= 3; i++) Image(Go("Star" + i, stars.transform), "star");
            });
            var manager = content.AddComponent<LevelButtonManager>();
            // The manager is given the template's Button component, not its GameObject.
            Set(manager, "preBtnLevel", template.GetComponent<Button>());
            // BtnBack is wired to the manager's OnClickBackToChapters as a persistent listener.
            Set(manager, "btnBack", Button("BtnBack", canvas, manager, "OnClickBackToChapters"));
            Fade(canvas);
        }
    }
}
