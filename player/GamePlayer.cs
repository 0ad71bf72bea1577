// The player: loads the boot scene, runs the frames until GameLoader has finished, then takes the user's input as
// commands, each followed by at least one frame. Log lines go to standard error (the engine stand-in's Debug);
// what the commands show goes to the writer given.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TribeCodePlayer
{
    public class GamePlayer
    {
        /// <summary>Frames that the loading may take at the most.</summary>
        public const int MaxLoadingFrames = 5000;

        readonly TextWriter output;

        public GamePlayer(TextWriter output) { this.output = output; }

        /// <summary>The folder holding Data/Resources: the working directory or the nearest parent that has it.</summary>
        public static string FindDataFolder()
        {
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "Data", "Resources"))) return Path.Combine(dir.FullName, "Data");
            return Path.Combine(Directory.GetCurrentDirectory(), "Data");
        }

        /// <summary>Starts the game as the Unity player does: the boot scene, then frames until the loading is done.
        /// Returns whether it finished.</summary>
        public bool Start()
        {
            if (ApplicationHost.DataPath == null && Environment.GetEnvironmentVariable("TRIBECODE_DATA") == null) ApplicationHost.DataPath = FindDataFolder();
            AssetFiles.Loaded += asset =>
            {
                if (asset is GameObject prefab) Wiring.WireHierarchy(prefab);
                else if (asset is ScriptableObject data) Wiring.FillAsset(data);
            };
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.Boot);
            string shown = null;
            for (int i = 0; i < MaxLoadingFrames && !Loaded(); i++)
            {
                EngineLoop.Frame();
                string message = LoadingMessage.I != null ? LoadingMessage.I.GetComponentInChildren<TMP_Text>(true)?.text : null;
                if (!string.IsNullOrEmpty(message) && message != shown) output.WriteLine("loading: " + (shown = message));
            }
            return Loaded();
        }

        static bool Loaded()
        {
            GameLoader loader = Object.FindObjectOfType<GameLoader>(true);
            return loader != null && (bool)typeof(GameLoader).GetField("completedFirstLoad", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loader);
        }

        /// <summary>Reads commands until the end of the input or quit.</summary>
        public void Run(TextReader input)
        {
            string line;
            while (!EngineLoop.QuitRequested && (line = input.ReadLine()) != null)
                Command(line);
        }

        /// <summary>Runs one command line, then at least one frame.</summary>
        public void Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            output.WriteLine("> " + line.Trim());
            try
            {
                switch (words[0])
                {
                    case "screen": Screen(); break;
                    case "objects": Objects(words[1]); break;
                    case "click": Click(line.Trim().Substring(6).Trim()); break;
                    case "call": Call(words[1], words.Skip(2).ToArray()); break;
                    case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
                    case "type": InputHost.Type(line.Trim().Substring(4).Trim()); break;
                    case "mouse" when words.Length == 2: PointerHost.Enter(GameObject.Find(words[1]) ?? throw new ArgumentException("no active object " + words[1])); break;
                    case "mouse": Mouse(Number(words[1]), Number(words[2]), words.Length > 3 && words[3] == "click"); break;
                    case "wait": Frames((int)Math.Ceiling(Number(words[1]) / EngineLoop.FrameStep)); break;
                    case "frames": Frames(int.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "quit": Application.Quit(); break;
                    default: output.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                output.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message);
            }
            if (!EngineLoop.QuitRequested) EngineLoop.Frame();
        }

        static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

        static void Frames(int n) { for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) EngineLoop.Frame(); }

        // ---- What a user sees ------------------------------------------------------------------------------------------

        /// <summary>The texts of the visible UI, one a line with the object's path (a button's marked), and the camera phase.</summary>
        void Screen()
        {
            var intro = Object.FindObjectOfType<CameraIntroController>();
            if (intro != null) output.WriteLine("phase: " + intro.CurrentPhase);
            foreach (var go in VisibleObjects())
            {
                string text = go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
                if (text != null) text = System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]*>", ""); // rich text tags aren't seen
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null) text = toggle.isOn ? "on" : "off"; // its check mark, shown or not
                if (string.IsNullOrWhiteSpace(text)) continue;
                bool button = go.GetComponentInParent<Selectable>() != null;
                output.WriteLine((button ? "[button] " : "") + PathOf(go) + ": " + text.Replace("\n", " | "));
            }
        }

        /// <summary>The active objects of the loaded scenes, leaving out what sits under a faded-out canvas group or a disabled canvas.</summary>
        static System.Collections.Generic.IEnumerable<GameObject> VisibleObjects()
        {
            var roots = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
                .Where(s => s.isLoaded).SelectMany(s => s.GetRootGameObjects());
            var stack = new System.Collections.Generic.Stack<Transform>(roots.Select(g => g.transform).Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeInHierarchy) continue;
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0f) continue;
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) continue;
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        /// <summary>The active scene objects carrying a component of that type, with their positions.</summary>
        void Objects(string typeName)
        {
            Type type = TypeNamed(typeName);
            foreach (var c in Object.FindObjectsOfType(type).OfType<Component>())
            {
                Vector3 p = c.transform.position;
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.##}, {2:0.##}, {3:0.##})", PathOf(c.gameObject), p.x, p.y, p.z));
            }
        }

        // ---- The user's input ------------------------------------------------------------------------------------------

        /// <summary>A pointer click on the object at that path: enter, down, up (and click), exit.</summary>
        void Click(string path)
        {
            GameObject go = GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);
            PointerHost.Enter(go);
            PointerHost.Down(go);
            PointerHost.Up(go);
            PointerHost.Exit(go);
        }

        static void Key(KeyCode key)
        {
            InputHost.Press(key);
            EngineLoop.Frame();
            InputHost.Release(key);
        }

        /// <summary>The mouse moves to a point of the world (as `objects` prints positions): the pointer enters the world
        /// object that takes pointer events there (a map cell, a creature), as the camera's raycaster finds it; a click
        /// presses and releases the button over it.</summary>
        static void Mouse(float x, float y, bool click)
        {
            InputHost.SetMousePosition(new Vector3(x, y, 0f));
            PointerHost.position = new Vector2(x, y);
            GameObject over = WorldObjectAt(new Vector2(x, y));
            PointerHost.Enter(over);
            if (!click) return;
            EngineLoop.Frame();
            InputHost.PressMouseButton(0);
            if (over != null) PointerHost.Down(over);
            EngineLoop.Frame();
            InputHost.ReleaseMouseButton(0);
            if (over != null) PointerHost.Up(over);
        }

        /// <summary>The nearest active world object (the game's GameWorldElement: a map cell, a building, a creature) with
        /// a pointer handler, within a map cell.</summary>
        static GameObject WorldObjectAt(Vector2 point)
        {
            return Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => b.GetComponent<GameWorldElement>() != null && (b is IPointerEnterHandler || b is IPointerClickHandler || b is IPointerDownHandler))
                .Select(b => (b.gameObject, distance: Vector2.Distance(point, b.transform.position)))
                .Where(o => o.distance < 0.6f).OrderBy(o => o.distance).Select(o => o.gameObject).FirstOrDefault();
        }

        /// <summary>What a button's persistent listener would call: the method on the scene's object of that type (or a
        /// static one), with the words parsed to its parameters.</summary>
        void Call(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            Type type = TypeNamed(target.Substring(0, dot));
            string name = target.Substring(dot + 1);
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
                .FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                ?? throw new ArgumentException("no method " + target + " taking " + args.Length + " arguments");
            object instance = null;
            if (!method.IsStatic)
                instance = Object.FindObjectOfType(type) ?? throw new ArgumentException("no active " + type.Name + " in the scene");
            var parameters = method.GetParameters();
            object[] values = parameters.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            object result = method.Invoke(instance, values);
            if (result is IEnumerator routine && instance is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
            else if (method.ReturnType != typeof(void)) output.WriteLine(result?.ToString() ?? "null");
        }

        static object Parse(string word, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, word, true);
            if (typeof(Object).IsAssignableFrom(type))
                return type == typeof(GameObject) ? GameObject.Find(word) : (object)Resources.Load(word, type) ?? Object.FindObjectsOfType(type).FirstOrDefault(o => o.name == word);
            return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        static Type TypeNamed(string name)
        {
            var assemblies = new[] { typeof(Game).Assembly, typeof(Object).Assembly };
            return assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name)
                ?? assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name)
                ?? throw new ArgumentException("no class " + name);
        }
    }
}
