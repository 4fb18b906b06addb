// The host's typed commands: pointer, touch, mouse, key and UI input, waiting (frames of fixed
// time), and `show`, which prints the scene tree with each UI value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public class Shell
    {
        /// <summary>
        /// Each Step advances the engine by 0.05 s, so "wait 1" runs 20 frames and a click (down,
        /// then up) takes two frames.
        /// </summary>
        public const float FrameTime = 0.05f;
        public bool Quit { get; private set; }

        /// <summary>Sets up the engine with the build list and loads a scene (name or index).</summary>
        public static Shell Start(string scene = null, int seed = 0)
        {
            // The engine is reset and the random seed is set before the scenes are registered and
            // loaded, so a run with the same seed and script starts from the same state.
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            Scenes.Register();
            // With no scene argument the scene is index 0; a number is taken as an index ("1") and
            // any other text as a scene name ("Demo"); the range check below rejects an index that
            // does not exist.
            int index = scene == null ? 0 : int.TryParse(scene, out var i) ? i : Engine.SceneIndex(scene);
            if (index < 0 || index >= Engine.SceneCount) throw new ArgumentException("no scene " + scene);
            Engine.LoadNow(index);
            // One frame runs after the load, so the first command acts on a scene that has already
            // had an update.
            Engine.Step(FrameTime);
            return new Shell();
        }

        public string Run(string line)
        {
            var args = Split(line);
            // Empty lines and lines starting with # print nothing.
            if (args.Count == 0 || args[0].StartsWith("#")) return "";
            // Only ArgumentException becomes an "error:" line, and the shell keeps running; this
            // includes Enum.Parse's error for an unknown key name. Other exceptions are not caught
            // here.
            try
            {
                switch (args[0])
                {
                    case "click": return Pointer(args, true, true);
                    case "down": return Pointer(args, true, false);
                    case "up": return Pointer(args, false, true);
                    // enter and exit send only that one handler call and step no frame.
                    case "enter": return Send<IPointerEnterHandler>(Find(Arg(args, 1)), (h, d) => h.OnPointerEnter(d));
                    case "exit": return Send<IPointerExitHandler>(Find(Arg(args, 1)), (h, d) => h.OnPointerExit(d));
                    // Every argument is resolved with Find before any touch starts, so one bad
                    // name stops the whole stroke.
                    case "touch": return Touch(args.Skip(1).Select(Find).ToList());
                    case "mouse":
                        Input.SetMouseDown(true); Step();
                        // mouse presses the button and lets two frames pass.
                        Step();
                        return "";
                    case "key":
                        // Key names are matched without regard to case, so "key space" gives
                        // KeyCode.Space.
                        Input.PressKey(Enum.Parse<KeyCode>(Arg(args, 1), true)); Step();
                        return "";
                    case "type":
                        var field = Usable<InputField>(Arg(args, 1));
                        // The remaining words are joined with single spaces, so runs of spaces
                        // outside quotes collapse; onEndEdit is then invoked with the new text, as
                        // it would be when editing ends.
                        field.text = string.Join(" ", args.Skip(2));
                        field.onEndEdit.Invoke(field.text);
                        Step();
                        return "";
                    case "slide":
                        // The value is parsed with the invariant culture, so a decimal point is
                        // always written as "0.5".
                        Usable<Slider>(Arg(args, 1)).value = float.Parse(Arg(args, 2), CultureInfo.InvariantCulture);
                        Step();
                        return "";
                    case "pick":
                        Usable<Dropdown>(Arg(args, 1)).value = int.Parse(Arg(args, 2));
                        Step();
                        return "";
                    case "toggle": return Pointer(args, true, true);
                    case "orient":
                        bool portrait = Arg(args, 1) == "portrait";
                        Screen.orientation = portrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
                        (Screen.width, Screen.height) = portrait ? (1080, 1920) : (1920, 1080);
                        Step();
                        return "";
                    case "wait":
                        // The small subtraction keeps float error from adding a frame: 1 / 0.05
                        // can come out just above 20, and without it the ceiling would give 21.
                        // 0.01 s gives 1 frame and 0 gives none.
                        int frames = (int)Math.Ceiling(float.Parse(Arg(args, 1), CultureInfo.InvariantCulture) / FrameTime - 1e-4);
                        for (int i = 0; i < frames; i++) Step();
                        return "";
                    // When a path is given, that object is shown as a root, so its inside is
                    // listed even if it is inactive.
                    case "show": return Show(args.Count > 1 ? new[] { Find(args[1]).transform } : Engine.Roots.Select(g => g.transform));
                    case "scene": return SceneManager.GetActiveScene().name + "\n";
                    case "quit": Quit = true; return "";
                    default: return "error: unknown command " + args[0] + "\n";
                }
            }
            catch (ArgumentException e) { return "error: " + e.Message + "\n"; }
        }

        static void Step() => Engine.Step(FrameTime);

        /// <summary>A control a player can use now: active, enabled and interactable.</summary>
        static T Usable<T>(string path) where T : Selectable
        {
            var control = Find(path).GetComponent<T>() ?? throw new ArgumentException("no " + typeof(T).Name + " on " + path);
            // An object without the control, or a control that is inactive or not interactable,
            // gives an error line instead of a change.
            if (!control.isActiveAndEnabled || !control.interactable) throw new ArgumentException(path + " can't be used now");
            return control;
        }

        static string Arg(List<string> args, int i) => i < args.Count ? args[i] : throw new ArgumentException("missing argument");

        static List<string> Split(string line)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in line.Trim())
            {
                // A quote toggles quoting and is dropped, so click "Btn Level" gives two words and
                // "" gives one empty word; an unclosed quote runs to the end of the line.
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any) parts.Add(current.ToString());
                    current.Clear(); any = false;
                }
                else { current.Append(ch); any = true; }
            }
            if (any) parts.Add(current.ToString());
            return parts;
        }

        /// <summary>A hierarchy path (a/b/c, matched at its end) or a unique name; active objects first.
        /// NAME#N in the path picks the Nth of several objects of that name, in tree order.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split('/');
            // Only the first segment that contains # picks an index, and LastIndexOf lets the name
            // itself contain #. For example, Content/BtnLevel#2/Text takes the second object in
            // tree order whose path ends in Content/BtnLevel, then its child Text.
            int cut = System.Array.FindIndex(parts, p => p.Contains('#'));
            if (cut >= 0)
            {
                int hash = parts[cut].LastIndexOf('#');
                if (!int.TryParse(parts[cut].Substring(hash + 1), out int nth) || nth < 1) throw new ArgumentException("no object " + path);
                parts[cut] = parts[cut].Substring(0, hash);
                // This branch does not prefer active objects; it only counts matches in tree
                // order.
                var found = All().Where(g => Matches(g.transform, parts.Take(cut + 1).ToArray())).Skip(nth - 1).FirstOrDefault();
                var rest = string.Join("/", parts.Skip(cut + 1));
                var target = found == null ? null : rest == "" ? found.transform : found.transform.Find(rest);
                return target != null ? target.gameObject : throw new ArgumentException("no object " + path);
            }
            var all = All();
            // A path matches at its end only, so a/b matches any b whose parent is a, at any
            // depth.
            var matches = all.Where(g => Matches(g.transform, parts)).ToList();
            // A button may also be named by its label, as a player reads it.
            if (matches.Count == 0) matches = all.Where(g => g.GetComponent<Selectable>() != null && Label(g) == path).ToList();
            // If several objects match and some are active, the inactive ones are dropped; two
            // BtnBack objects, one of them inactive, give the active one.
            if (matches.Count > 1 && matches.Any(g => g.activeInHierarchy)) matches = matches.Where(g => g.activeInHierarchy).ToList();
            if (matches.Count == 0) throw new ArgumentException("no object " + path);
            if (matches.Count > 1) throw new ArgumentException("more than one object " + path);
            return matches[0];
        }

        /// <summary>
        /// Depth-first, with each parent before its children and the roots in Engine.Roots order;
        /// this is the tree order that NAME#N counts in.
        /// </summary>
        static List<GameObject> All()
        {
            var all = new List<GameObject>();
            foreach (var root in Engine.Roots) Collect(root.transform, all);
            return all;
        }

        static string Label(GameObject go)
            => go.GetComponentInChildren<Text>(true)?.text ?? go.GetComponentInChildren<TextMeshProUGUI>(true)?.text;

        static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform c in t) Collect(c, all);
        }

        static bool Matches(Transform t, string[] parts)
        {
            // Names are compared from the last part upward through the parents, and the match
            // fails if the object runs out of parents before the parts run out.
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }

        static bool UnderCanvas(GameObject go) => go.GetComponentInParent<Canvas>() != null;

        static Vector2 ScreenPosition(GameObject go)
        {
            // A UI object's transform position is used directly as its screen position; a world
            // object is projected through the main camera, and its raw position is used when there
            // is no main camera.
            if (UnderCanvas(go) || Camera.main == null) return go.transform.position;
            return Camera.main.WorldToScreenPoint(go.transform.position);
        }

        static PointerEventData Data(GameObject go) => new PointerEventData(EventSystem.current) { position = ScreenPosition(go), pointerEnter = go };

        static string Send<T>(GameObject go, Action<T, PointerEventData> call) where T : class
        {
            // An inactive target gives an error line rather than an exception.
            if (!go.activeInHierarchy) return "error: " + go.name + " is inactive\n";
            EventSystem.Send(go, Data(go), call);
            return "";
        }

        string Pointer(List<string> args, bool down, bool up)
        {
            var go = Find(Arg(args, 1));
            if (!go.activeInHierarchy) return "error: " + go.name + " is inactive\n";
            var data = Data(go);
            // The mouse is moved to the target before any event is sent, so handlers and the next
            // frame both read that position.
            Input.mousePosition = data.position;
            if (down)
            {
                EventSystem.Send<IPointerEnterHandler>(go, data, (h, d) => h.OnPointerEnter(d));
                EventSystem.Send<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown(d));
                // After the enter and down events, the target is recorded as pointed at and the
                // button as held, and then one frame runs.
                Input.PointerOverUI = UnderCanvas(go);
                Input.Pointed.Add(go);
                Input.SetMouseDown(true);
                Step();
            }
            if (up)
            {
                EventSystem.Send<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp(d));
                EventSystem.Send<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick(d));
                EventSystem.Send<IPointerExitHandler>(go, data, (h, d) => h.OnPointerExit(d));
                Input.PointerOverUI = UnderCanvas(go);
                // The up, click and exit events are sent, and a second frame runs.
                Step();
            }
            return "";
        }

        static string Touch(List<GameObject> path)
        {
            if (path.Count == 0) throw new ArgumentException("missing argument");
            // Where each object was when the stroke began: one may be gone before the finger lifts.
            var places = path.Select(go => (position: ScreenPosition(go), ui: UnderCanvas(go))).ToList();
            // The stroke takes path.Count + 1 frames, and the last frame repeats the final place.
            // For "touch A B": Began at A, Moved at B, then Ended at B. A single object gives
            // Began and Ended at the same place.
            for (int i = 0; i <= path.Count; i++)
            {
                int k = Math.Min(i, path.Count - 1);
                var phase = i == 0 ? TouchPhase.Began : i == path.Count ? TouchPhase.Ended : TouchPhase.Moved;
                Input.AddTouch(new UnityEngine.Touch { fingerId = 0, position = places[k].position, phase = phase });
                Input.mousePosition = places[k].position;
                // As on a phone, the first finger also acts as the left mouse button.
                Input.SetMouseDown(phase == TouchPhase.Began);
                Input.PointerOverUI = places[k].ui;
                // The Object bool test skips an object that has since been destroyed, while its
                // recorded place is still used for the touch.
                if (path[k]) Input.Pointed.Add(path[k]);
                Step();
            }
            return "";
        }

        static string Show(IEnumerable<Transform> roots)
        {
            var sb = new StringBuilder();
            foreach (var t in roots) Show(t, 0, sb, true);
            return sb.ToString();
        }

        static void Show(Transform t, int depth, StringBuilder sb, bool root = false)
        {
            var go = t.gameObject;
            sb.Append(' ', depth * 2).Append(go.name);
            // "(inactive)" reflects the object's own flag, not whether a parent is inactive.
            if (!go.activeSelf) sb.Append(" (inactive)");
            foreach (var c in go.GetComponents<Component>()) Describe(c, sb);
            sb.Append('\n');
            // An inactive object's inside is shown only when it is asked for by name.
            if (go.activeSelf || root)
                foreach (Transform child in t) Show(child, depth + 1, sb);
        }

        /// <summary>
        /// White is left out to keep lines short; any other colour is printed with at most two
        /// decimals per channel.
        /// </summary>
        static string Colour(Color c) => c == Color.white ? "" : $" color=({c.r:0.##},{c.g:0.##},{c.b:0.##},{c.a:0.##})";

        static void Describe(Component c, StringBuilder sb)
        {
            switch (c)
            {
                case Text t: sb.Append(" text=\"").Append(t.text).Append('"').Append(Colour(t.color)); break;
                case TextMeshProUGUI t: sb.Append(" text=\"").Append(t.text).Append('"').Append(Colour(t.color)); break;
                case Image i:
                    sb.Append(" sprite=").Append(i.sprite != null ? i.sprite.name : "none");
                    // Fill is printed only for Filled images.
                    if (i.type == Image.Type.Filled) sb.Append($" fill={i.fillAmount:0.##}");
                    sb.Append(Colour(i.color));
                    break;
                case RawImage r: sb.Append(Colour(r.color)); break;
                case SpriteRenderer r: sb.Append(" sprite=").Append(r.sprite != null ? r.sprite.name : "none").Append(Colour(r.color)); break;
                case Toggle t: sb.Append(t.isOn ? " on" : " off"); break;
                case Slider s: sb.Append($" value={s.value:0.##}"); break;
                case InputField f: sb.Append(" input=\"").Append(f.text).Append('"'); break;
                // The selected option's text is printed when that index exists; otherwise the raw
                // index is printed.
                case Dropdown d: sb.Append(" option=").Append(d.options.Count > d.value ? d.options[d.value].text : d.value.ToString()); break;
                case CanvasGroup g: sb.Append($" alpha={g.alpha:0.##}"); break;
            }
            // Any Selectable that is not interactable gets "not-interactable" after its type's own
            // values.
            if (c is Selectable sel && !sel.interactable) sb.Append(" not-interactable");
        }
    }
}
