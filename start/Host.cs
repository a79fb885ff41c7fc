using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The host's part, as the engine's player would do it: builds a scene, runs the player loop at the pace of real
    /// time, and reads the user's actions from standard input, one a line, until Application.Quit or the end of input.
    /// </summary>
    public static class Host
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project start -- <scene>   scenes: " + string.Join(", ", SceneKit.SceneNames));
                return 2;
            }
            var settings = Settings.Load();
            EngineHost.Reset();
            settings.MapHosts();
            AnswerFileDialogs();
            if (!SceneKit.Build(args[0], settings))
            {
                Console.WriteLine("unknown scene " + args[0] + "; scenes: " + string.Join(", ", SceneKit.SceneNames));
                return 2;
            }

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            long frame = 0;
            int waitFrames = 0;
            while (!EngineHost.QuitRequested)
            {
                if (waitFrames > 0) waitFrames--;
                else if (lines.TryTake(out var line))
                {
                    Console.WriteLine("> " + line);
                    try { waitFrames = Run(line); }
                    catch (LineException e) { Console.WriteLine("! " + e.Message); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
                else if (lines.IsCompleted) break;
                EngineHost.Frame();
                frame++;
                var due = TimeSpan.FromSeconds(frame * EngineHost.FrameStep) - clock.Elapsed;
                if (due > TimeSpan.Zero) Thread.Sleep(due);
            }
            return 0;
        }

        /// <summary>Paths that the file dialogs of the scene answer with, one dialog each, separated by ';' (the host's file dialog).</summary>
        public const string FileDialogVariable = "FILE_DIALOG_FILES";

        /// <summary>Queues the paths of FileDialogVariable as the answers of the next file dialogs.</summary>
        public static void AnswerFileDialogs()
        {
            foreach (var path in (Environment.GetEnvironmentVariable(FileDialogVariable) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
                SFB.StandaloneFileBrowser.QueueSelection(path);
        }

        /// <summary>Carries out one input line; gives the number of frames to wait before the next.</summary>
        public static int Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0;
            string rest = parts.Length > 1 ? parts[1] : "";
            // An object's name may hold spaces: for the actions that end with a value, the value is the last word.
            int cut = rest.LastIndexOf(' ');
            string path = cut > 0 ? rest.Substring(0, cut) : rest, value = cut > 0 ? rest.Substring(cut + 1) : "";
            string arg(int i) => (i == 1 ? rest : value) is var a && a.Length > 0 ? a : throw new LineException("missing argument: " + line);
            switch (parts[0])
            {
                case "click": Click(Get(arg(1))); return 0;
                case "type": Type(Get(rest.Split(' ')[0]), rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : ""); return 0;
                case "pick": Pick(Get(path), int.Parse(arg(2))); return 0;
                case "toggle": Widget<Toggle>(Get(path)).isOn = arg(2) == "on"; return 0;
                case "slide": Widget<Slider>(Get(path)).value = float.Parse(arg(2), CultureInfo.InvariantCulture); return 0;
                case "key": PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg(1), true)); return 0;
                case "wait": return int.Parse(arg(1));
                case "show": Console.Write(Show(Get(arg(1)))); return 0;
                case "quit": Application.Quit(); return 0;
                default: throw new LineException("unknown action " + parts[0] + " (click, type, pick, toggle, slide, key, wait, show, quit)");
            }
        }

        static GameObject Get(string path) => SceneKit.Find(path) ?? throw new LineException("no object at " + path);

        static T Widget<T>(GameObject go) where T : Component =>
            go.GetComponent<T>() ?? go.GetComponentsInChildren<T>(true).FirstOrDefault() ?? throw new LineException("no " + typeof(T).Name + " at " + SceneKit.PathOf(go.transform));

        public static void Click(GameObject go)
        {
            var widget = (Component)go.GetComponent<Selectable>() ?? Widget<Button>(go);
            ((IPointerClickHandler)widget).OnPointerClick(new PointerEventData(EventSystem.current));
        }

        public static void Type(GameObject go, string text)
        {
            var field = Widget<TMP_InputField>(go);
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        /// <summary>A dropdown's option: its index, or for a list of rows, the row's select button.</summary>
        public static void Pick(GameObject go, int index)
        {
            var tmp = go.GetComponent<TMP_Dropdown>();
            if (tmp) { tmp.value = index; return; }
            // The project's list dropdown is opened first, and a frame runs so that the rows it rebuilt replace the old ones
            // (Destroy takes effect at the frame's end); its rows are shown wherever its list is.
            var list = go.GetComponent<VelreLin.Tool.UI.UISettingDropdown>() ?? go.GetComponentsInChildren<VelreLin.Tool.UI.UISettingDropdown>(true).FirstOrDefault();
            var open = list ? list.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "BtnOpenDropdown") : null;
            if (open)
            {
                Click(open.gameObject);
                EngineHost.Frame();
            }
            var root = list ? (GameObject)SceneKit.Read(list, "goDropdownListRoot") : go;
            var rows = root.GetComponentsInChildren<Button>(true).Where(b => b.name == "BtnSelect" && b.transform.parent.gameObject.activeSelf).ToArray();
            if (index < 0 || index >= rows.Length) throw new LineException("no option " + index + " at " + SceneKit.PathOf(go.transform) + " (" + rows.Length + " shown)");
            Click(rows[index].gameObject);
        }

        public static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.Frame();
            Input.SetKey(key, false);
        }

        /// <summary>The texts and the widgets' values of the active objects under the object, a line each.</summary>
        public static string Show(GameObject go)
        {
            var text = new StringBuilder();
            if (!go.activeInHierarchy) text.AppendLine(SceneKit.PathOf(go.transform) + " [inactive]");
            foreach (var t in go.GetComponentsInChildren<Transform>(false))
            {
                var path = SceneKit.PathOf(t);
                if (t.GetComponent<CharacterEntity>()) text.AppendLine(path + " [character]");
                var input = t.GetComponent<TMP_InputField>();
                if (input) text.AppendLine(path + " [input] " + input.text);
                var tmp = t.GetComponent<TMP_Text>();
                if (tmp && !string.IsNullOrEmpty(tmp.text) && !(input && input.textComponent == tmp) && !(t.parent && t.parent.GetComponent<TMP_InputField>())) text.AppendLine(path + " " + tmp.text);
                var toggle = t.GetComponent<Toggle>();
                if (toggle) text.AppendLine(path + " [toggle] " + (toggle.isOn ? "on" : "off"));
                var slider = t.GetComponent<Slider>();
                if (slider) text.AppendLine(path + " [slider] " + slider.value.ToString(CultureInfo.InvariantCulture));
                var group = t.GetComponent<CanvasGroup>();
                if (group) text.AppendLine(path + " [group] " + (group.alpha > 0f ? "shown" : "hidden"));
                var list = t.GetComponent<VelreLin.Tool.UI.UISettingDropdown>();
                if (list) text.AppendLine(path + " [options] " + string.Join(", ", list.GetValues()));
                var face = t.GetComponent<SkinnedMeshRenderer>();
                if (face && face.sharedMesh && face.sharedMesh.blendShapeCount > 0) text.AppendLine(path + " [blend shapes] " + string.Join(", ", Enumerable.Range(0, face.sharedMesh.blendShapeCount).Select(i => face.sharedMesh.GetBlendShapeName(i) + "=" + face.GetBlendShapeWeight(i).ToString(CultureInfo.InvariantCulture))));
                var dropdown = t.GetComponent<TMP_Dropdown>();
                if (dropdown) text.AppendLine(path + " [dropdown] " + dropdown.value + (dropdown.options.Count > dropdown.value && dropdown.value >= 0 ? " " + dropdown.options[dropdown.value].text : ""));
                // What the screen would show of a camera: its field of view and background colour; of a free-look rig, its lens.
                var camera = t.GetComponent<Camera>();
                if (camera) text.AppendLine(path + " [camera] fov " + camera.fieldOfView.ToString(CultureInfo.InvariantCulture) + " background " + camera.backgroundColor);
                var light = t.GetComponent<Light>();
                if (light) text.AppendLine(path + " [light] " + light.color + " intensity " + light.intensity.ToString(CultureInfo.InvariantCulture));
                var freeLook = t.GetComponent<Cinemachine.CinemachineFreeLook>();
                if (freeLook) text.AppendLine(path + " [free look] fov " + freeLook.m_Lens.FieldOfView.ToString(CultureInfo.InvariantCulture) + " priority " + freeLook.Priority);
            }
            return text.ToString();
        }
    }
}

namespace Start
{
    /// <summary>An input line that can't be carried out (no such object, widget or option).</summary>
    public class LineException : Exception
    {
        public LineException(string message) : base(message) { }
    }
}
