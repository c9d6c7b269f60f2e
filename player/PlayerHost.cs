// The player's loop and commands: frames in real time, input from commands, the screen shown as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DivePlayer
{
    /// <summary>
    /// Program creates one instance and calls Start once, then alternates Execute for each input
    /// line with Frame while idle, and stops when quit turns true.
    /// </summary>
    public sealed class PlayerHost
    {
        /// <summary>
        /// Every number parsed from a command or printed by show uses this culture, so "0.5" means
        /// one half whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Started at construction; frame pacing and the wait command measure real time against it.
        /// </summary>
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        /// <summary>
        /// Clock seconds at the end of the previous frame. It starts at 0, so the first step is the
        /// time since construction, capped at 0.1 s.
        /// </summary>
        private double m_LastFrame;
        /// <summary>
        /// Set by the quit command or copied from Engine.quitRequested after each frame. Once true,
        /// it stays true and ends the loops in Wait and Program.
        /// </summary>
        public bool quit;

        public PlayerHost(string server, string dataFolder)
        {
            Engine.server = server;
            Application.persistentDataPath = dataFolder;
            // Comme le Player de Unity, le journal va dans Player.log.
            StreamWriter log = new StreamWriter(Path.Combine(dataFolder, "Player.log"), true) { AutoFlush = true };
            // The log is opened for appending with AutoFlush, so earlier runs are kept and each
            // line reaches the file as soon as it is written.
            UnityEngine.Debug.logWriter = (type, text) => log.WriteLine(text);
            Scenes.Register();
        }

        public void Start()
        {
            // With an import argument the import scene loads instead of scene 0. One frame then
            // runs before any command.
            Engine.LoadScene(Scenes.import != null ? Scenes.ImportScene : 0);
            Frame();
        }

        // Une image, au rythme du temps reel (60 images par seconde au plus).
        public void Frame()
        {
            // The next frame is due 1/60 s after the last one. Example: last frame at 2.000 s and
            // now 2.010 s give wait = 2.000 + 0.0167 - 2.010 = 0.0067 s of sleep. A negative wait
            // means the frame runs at once.
            double now = m_Clock.Elapsed.TotalSeconds;
            double wait = m_LastFrame + 1.0 / 60 - now;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = m_Clock.Elapsed.TotalSeconds;
            }
            // The step is capped at 0.1 s, so after a 2 s command or load the game advances only
            // 0.1 s instead of jumping.
            Engine.Step((float)Math.Min(now - m_LastFrame, 0.1));
            m_LastFrame = now;
            quit |= Engine.quitRequested;
        }

        public void Wait(double seconds)
        {
            // The do-while always runs at least one frame, even for "wait 0", and stops early once
            // quit is set.
            double end = m_Clock.Elapsed.TotalSeconds + seconds;
            do
            {
                Frame();
            }
            while (m_Clock.Elapsed.TotalSeconds < end && !quit);
        }

        public string Execute(string line)
        {
            List<string> words = Split(line);
            // Blank lines and lines whose first word starts with '#' produce no output and run no
            // frame.
            if (words.Count == 0 || words[0].StartsWith("#"))
            {
                return "";
            }
            try
            {
                string output = Run(words[0], words.Skip(1).ToList());
                return output;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing argument or an unparsable number, becomes one
                // "error:" line instead of stopping the player. For methods invoked by call, the
                // inner exception's message is reported instead of the reflection wrapper's.
                return "error: " + (e is TargetInvocationException t ? t.InnerException : e).Message + "\n";
            }
        }

        private string Run(string command, List<string> args)
        {
            // Commands that change input leave the switch by break and get one frame at the end,
            // so the game reacts before the next command. The other commands return directly
            // without it.
            switch (command)
            {
                case "wait":
                    Wait(double.Parse(args[0], Inv));
                    return "";
                case "quit":
                    quit = true;
                    return "";
                case "show":
                    return Show(args.Count > 0 ? args[0] : null);
                case "click":
                    // A Button is looked for first, then a Toggle. The target must be active in
                    // the hierarchy and interactable, otherwise an error line is returned and no
                    // frame runs.
                    Selectable clickable = (Selectable)Get<Button>(Find(args[0])) ?? Get<Toggle>(Find(args[0]));
                    if (clickable == null || !clickable.gameObject.activeInHierarchy || !clickable.interactable)
                    {
                        return "error: " + args[0] + " cannot be clicked\n";
                    }
                    if (clickable is Button button) button.Press(); else ((Toggle)clickable).Press();
                    break;
                case "type":
                    GameObject field = Find(args[0]);
                    // The remaining words are joined with single spaces, so runs of spaces survive
                    // only inside quotes.
                    string text = string.Join(" ", args.Skip(1));
                    Get<TextEntry>(field).SetTextFromUser(text);
                    break;
                case "toggle":
                    // Any word other than "on" switches the toggle off.
                    Get<Toggle>(Find(args[0])).isOn = args[1] == "on";
                    break;
                case "select":
                    Get<TMP_Dropdown>(Find(args[0])).value = int.Parse(args[1], Inv);
                    break;
                case "slide":
                    Get<Slider>(Find(args[0])).value = float.Parse(args[1], Inv);
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), args[0]);
                    Press(key, args[1]);
                    break;
                case "mouse":
                    Input.SetMousePosition(new Vector2(float.Parse(args[0], Inv), float.Parse(args[1], Inv)));
                    // The third word is "move" to only move the pointer, or a Press mode for the
                    // left button.
                    if (args[2] != "move") Press(KeyCode.Mouse0, args[2]);
                    break;
                case "wheel":
                    Input.AddScroll(float.Parse(args[0], Inv));
                    break;
                case "pick":
                    Pick(Find(args[0]));
                    break;
                case "dialog":
                    SFB.StandaloneFileBrowser.chosenPath = string.Join(" ", args);
                    return "";
                case "call":
                    return Call(args);
                default:
                    return "error: unknown command " + command + "\n";
            }
            Frame();
            return "";
        }

        private void Press(KeyCode key, string how)
        {
            // Modes: "down" only sets the key, "up" only releases it, and "press" holds it for one
            // frame. Any other word sets and releases it before any frame runs.
            if (how != "up") Input.SetKey(key, true);
            if (how == "press") Frame();
            if (how != "down") Input.SetKey(key, false);
        }

        // Un clic gauche la ou l'objet se voit a l'ecran.
        private void Pick(GameObject target)
        {
            // Aims at the centre of the first collider on the object or its children, or at the
            // object's position if there is none.
            Collider collider = target.GetComponentInChildren<Collider>();
            Vector3 point = collider != null ? collider.bounds.center : target.transform.position;
            Vector3 screen = Camera.main.WorldToScreenPoint(point);
            if (screen.z <= 0)
            {
                throw new InvalidOperationException(target.name + " is behind the camera");
            }
            Input.SetMousePosition(screen);
            // Press and release come a frame apart, and Run adds the frame that processes the
            // release.
            Press(KeyCode.Mouse0, "down");
            Frame();
            Press(KeyCode.Mouse0, "up");
        }

        private string Call(List<string> args)
        {
            GameObject on = null;
            // A first word without '.', or one containing '/', is an object path, and the next
            // word is Type.Method. Example: "call Menu/Panel Foo.Open 3" uses the Foo on
            // Menu/Panel, while "call Foo.Open 3" uses the first Foo found in the scene.
            if (!args[0].Contains('.') || args[0].Contains('/'))
            {
                on = Find(args[0]);
                args = args.Skip(1).ToList();
            }
            string[] parts = args[0].Split('.');
            Type type = FindType(parts[0]);
            Component target = on != null ? on.GetComponent(type) : (Component)Object.FindObjectsOfType(type).FirstOrDefault();
            if (target == null)
            {
                throw new InvalidOperationException("no active " + parts[0]);
            }
            List<string> values = args.Skip(1).ToList();
            // Takes the first method of that name whose required parameters are no more than the
            // given values and whose total parameters are no fewer. Among overloads that both fit,
            // reflection order decides.
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Count(p => !p.IsOptional) <= values.Count && m.GetParameters().Length >= values.Count);
            if (method == null)
            {
                throw new MissingMethodException(parts[0], parts[1]);
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] call = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // Missing trailing arguments take the parameter's declared default.
                call[i] = i < values.Count ? Convert(values[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            }
            object result = method.Invoke(method.IsStatic ? null : target, call);
            // An IEnumerator result is started as a coroutine on the target, so it runs over later
            // frames and nothing is printed for it.
            if (result is IEnumerator routine && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(routine);
            }
            Frame();
            return result == null || result is IEnumerator ? "" : result + "\n";
        }

        private object Convert(string value, Type type)
        {
            // "@path" gives the object itself for a GameObject parameter, otherwise the first
            // component of the parameter type on it.
            if (value.StartsWith("@"))
            {
                GameObject go = Find(value.Substring(1));
                return type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            // Example: "2.5" for a float parameter becomes 2.5f in any locale.
            return System.Convert.ChangeType(value, type, Inv);
        }

        private static Type FindType(string name)
        {
            foreach (Assembly a in new[] { typeof(LoadFile).Assembly, typeof(Object).Assembly })
            {
                // The project assembly is searched before the engine's, so a project component
                // shadows an engine component with the same simple name.
                Type t = a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null)
                {
                    return t;
                }
            }
            throw new InvalidOperationException("unknown component " + name);
        }

        private static IEnumerable<GameObject> Roots()
        {
            return Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).Select(t => t.gameObject);
        }

        // Un objet de la scene par son chemin de noms separes par '/', les objets actifs d'abord ; nom[n] : le n-ieme (depuis 0)
        // des enfants de ce nom.
        public static GameObject Find(string path)
        {
            // Leading and trailing slashes are ignored. Example: "Canvas/List/Item[2]" goes from
            // root Canvas to its child List, then to the third child of List named Item. When
            // several roots share a name, the first full match wins.
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject root in Roots().OrderBy(g => g.activeInHierarchy ? 0 : 1))
            {
                Transform t = root.name == names[0] ? root.transform : null;
                for (int i = 1; i < names.Length && t != null; i++)
                {
                    Match m = Regex.Match(names[i], @"^(.*)\[(\d+)\]$");
                    t = m.Success ? t.Cast<Transform>().Where(c => c.name == m.Groups[1].Value).ElementAtOrDefault(int.Parse(m.Groups[2].Value, Inv)) : t.Find(names[i]);
                }
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            throw new InvalidOperationException("no object at " + path);
        }

        private static string Show(string path)
        {
            StringBuilder sb = new StringBuilder();
            // With no path, only active roots are listed, in name order.
            IEnumerable<GameObject> from = path == null ? Roots().Where(g => g.activeInHierarchy).OrderBy(g => g.name) : new[] { Find(path) };
            foreach (GameObject go in from)
            {
                Show(go, 0, sb);
            }
            return sb.ToString();
        }

        private static void Show(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object is skipped along with all its children; each level is indented
            // two spaces.
            if (!go.activeInHierarchy)
            {
                return;
            }
            sb.Append(' ', depth * 2).Append(go.name).Append(Describe(go)).Append('\n');
            foreach (Transform child in go.transform)
            {
                Show(child.gameObject, depth + 1, sb);
            }
        }

        // Ce que l'ecran montre d'un objet : ses textes, l'etat de ses controles, sa position s'il est en 3D.
        public static string Describe(GameObject go)
        {
            StringBuilder sb = new StringBuilder();
            TMP_Text tmp = Get<TMP_Text>(go);
            Text text = Get<Text>(go);
            // At most one text is shown: an input's text (stars for TMP password fields), else a
            // visible TMP text, else a legacy Text. Newlines are printed as \n.
            if (Get<TextEntry>(go) is TextEntry input)
            {
                bool hidden = input is TMP_InputField field && field.contentType == TMP_InputField.ContentType.Password;
                sb.Append(" [input \"").Append(hidden ? new string('*', input.text.Length) : input.text).Append("\"]");
            }
            else if (tmp != null && tmp.color.a > 0 && !string.IsNullOrEmpty(tmp.text)) sb.Append(" \"").Append(tmp.text.Replace("\n", "\\n")).Append('"');
            else if (text != null && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            if (Get<Button>(go) is Button button) sb.Append(button.interactable ? " [button]" : " [button disabled]");
            if (Get<Toggle>(go) is Toggle toggle) sb.Append(toggle.isOn ? " [on]" : " [off]");
            if (Get<Slider>(go) is Slider slider) sb.Append(" [slider ").Append(slider.value.ToString(Inv)).Append(']');
            if (Get<TMP_Dropdown>(go) is TMP_Dropdown dropdown && dropdown.options.Count > 0)
            {
                // Prints the raw index, but the label comes from the index clamped into range, so
                // an out-of-range value still shows a label.
                sb.Append(" [select ").Append(dropdown.value).Append(": ").Append(dropdown.options[Mathf.Clamp(dropdown.value, 0, dropdown.options.Count - 1)].text).Append(']');
            }
            // Only non-UI objects with a renderer, collider or camera get a position. Example:
            // (1.234, 0, 2.5) prints as " @(1.23, 0, 2.5)".
            if (!(go.transform is RectTransform) && (Get<Renderer>(go) != null || Get<Collider>(go) != null || Get<Camera>(go) != null))
            {
                Vector3 p = go.transform.position;
                sb.Append(" @(").Append(p.x.ToString("0.##", Inv)).Append(", ").Append(p.y.ToString("0.##", Inv)).Append(", ").Append(p.z.ToString("0.##", Inv)).Append(')');
            }
            return sb.ToString();
        }

        // Sans passer par le GetComponent des scripts, qui ajoute aux objets de remplacement ce qu'on leur demande.
        private static T Get<T>(GameObject go)
        {
            // Returns null when there is none, which click and Describe rely on to tell controls
            // apart.
            return go.GetComponents<T>().FirstOrDefault();
        }

        private static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false, any = false;
            // Quotes switch quoting on and off and are dropped; only a space outside quotes ends a
            // word. Example: type Name "a  b" gives [type, Name, a  b]; "" gives an empty word;
            // ab"c d" gives the single word abc d.
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
