using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>Marks a public static method that builds a scene: void (Settings).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneAttribute : Attribute
    {
        public string Name { get; }
        public SceneAttribute(string name) { Name = name; }
    }

    /// <summary>
    /// What the engine's scene and prefab files would hold, built in code: objects, serialized references, blank
    /// placeholders for the engine objects that a scene sets and the code never does, and the widgets' inspector calls.
    /// </summary>
    public static class SceneKit
    {
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Assembly program = typeof(SolriBex.EnvironmentManagement.EnvironmentManager).Assembly;

        public static IEnumerable<string> SceneNames =>
            SceneMethods().Select(m => m.GetCustomAttribute<SceneAttribute>().Name);

        static IEnumerable<MethodInfo> SceneMethods() =>
            typeof(SceneKit).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.IsDefined(typeof(SceneAttribute)));

        /// <summary>Builds the named scene; false when there is none of that name.</summary>
        public static bool Build(string name, Settings settings)
        {
            var method = SceneMethods().FirstOrDefault(m => m.GetCustomAttribute<SceneAttribute>().Name == name);
            if (method == null) return false;
            try { method.Invoke(null, new object[] { settings }); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return true;
        }

        #region Objects

        /// <summary>A new object under the parent (a root when null); UI objects get a RectTransform.</summary>
        public static GameObject Node(string name, Transform parent = null, bool ui = false)
        {
            var go = new GameObject(name);
            if (ui || parent is RectTransform) go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Node<T>(string name, Transform parent = null, bool ui = false) where T : Component => Node(name, parent, ui).AddComponent<T>();

        /// <summary>Sets a serialized field, as the inspector would.</summary>
        public static void Wire(object target, string field, object value)
        {
            var f = Field(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name + "." + field);
            f.SetValue(target, value);
        }

        public static object Read(object target, string field) => Field(target.GetType(), field)?.GetValue(target);

        static FieldInfo Field(Type type, string field)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Instance);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>Adds an inspector-set call of the event: a method of a scene object, by name.</summary>
        public static void Persist(UnityEventBase unityEvent, UnityEngine.Object target, string method)
        {
            var calls = (List<PersistentCall>)typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unityEvent);
            calls.Add(new PersistentCall { target = target, methodName = method });
        }

        /// <summary>A path from the root: Root/Panel/Button.</summary>
        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>The object at the path (inactive ones too), or null.</summary>
        public static GameObject Find(string path)
        {
            // A name may hold '/' itself (the code names some objects after their assets): the longest match wins.
            foreach (var root in EngineHost.Roots)
            {
                var found = Match(root.transform, path);
                if (found != null) return found.gameObject;
            }
            return null;
        }

        static Transform Match(Transform t, string path)
        {
            if (path == t.name) return t;
            if (!path.StartsWith(t.name + "/")) return null;
            string rest = path.Substring(t.name.Length + 1);
            return Children(t).OrderByDescending(c => c.name.Length).Select(c => Match(c, rest)).FirstOrDefault(m => m != null);
        }

        public static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        #endregion

        #region Placeholders

        static bool IsProjectType(Type t) => t.Assembly == program;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Instance))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.Name.Contains("<"))
                        yield return f;
        }

        /// <summary>
        /// One pass over the project's components under the root: each serialized field that is still empty gets what
        /// the engine's serializer gives (an empty list or array, a new serializable object, an empty string) or, for
        /// an engine type, a blank placeholder of its type as a child named after the field. A placeholder of the
        /// project's own component type is filled the same way. Then each widget calls the handler that its name says.
        /// </summary>
        public static void Fill(GameObject root, int depth = 5)
        {
            nesting++;
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).ToArray())
                if (IsProjectType(c.GetType())) FillComponent(c, depth);
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).ToArray())
                if (IsProjectType(c.GetType())) JoinUi(c);
            if (--nesting == 0) filled.Clear();
        }

        static int nesting;

        /// <summary>The same pass on one component alone (a manager whose other fields are the code's own state).</summary>
        public static void Fill(MonoBehaviour component)
        {
            FillComponent(component, 5);
            JoinUi(component);
            if (nesting == 0) filled.Clear();
        }

        /// <summary>What the engine's serializer gives a component's empty fields (lists, arrays, strings, plain objects), and no placeholders.</summary>
        public static void Serialized(MonoBehaviour component)
        {
            foreach (var f in SerializedFields(component.GetType()))
                if (f.GetValue(component) == null && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(component, Make(f.FieldType, component.transform, f.Name, 0));
        }

        static readonly HashSet<Component> filled = new HashSet<Component>();

        static void FillComponent(Component c, int depth)
        {
            if (!filled.Add(c)) return;
            foreach (var f in SerializedFields(c.GetType()))
            {
                var value = f.GetValue(c);
                if (value is UnityEngine.Object uo ? uo : value != null) continue;
                var made = Make(f.FieldType, c.transform, f.Name, depth);
                if (made != null) f.SetValue(c, made);
            }
            if (Shapes.TryGetValue(c.GetType(), out var shape)) shape(c);
            if (depth <= 0) return;
            // A panel that its code finds among its children (a private field of a UI panel type) is part of its prefab.
            for (var t = c.GetType(); t != null && IsProjectType(t); t = t.BaseType)
                foreach (var f in t.GetFields(Instance))
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && IsProjectType(f.FieldType)
                        && f.FieldType.Name.StartsWith("UI") && !f.FieldType.IsAbstract && !c.GetComponentInChildren(f.FieldType, true)
                        && !Children(c.transform.root).Any(p => p.GetComponent(f.FieldType)))
                        FillComponent(Node(f.FieldType.Name, c.transform, true).AddComponent(f.FieldType), depth - 1);
        }

        /// <summary>
        /// What a widget's prefab holds beyond its fields: the children that its code looks up by type.
        /// </summary>
        public static readonly Dictionary<Type, Action<Component>> Shapes = new Dictionary<Type, Action<Component>>
        {
            {
                typeof(VelreLin.Tool.UI.UISettingDropdown), c =>
                {
                    var list = ((GameObject)Read(c, "goDropdownListRoot")).transform;
                    var input = Node<TMP_InputField>("InputField", c.transform, true);
                    input.textComponent = Node<TextMeshProUGUI>("Text", input.transform);
                    var item = Node<VelreLin.Tool.UI.UISettingDropdownItem>("Item", list, true);
                    Node<TextMeshProUGUI>("Label", item.transform);
                    FillComponent(item, 3);
                }
            },
            {
                typeof(VelreLin.Tool.UI.UISettingItemColor), c =>
                {
                    foreach (var (name, color) in new[] { ("white", Color.white), ("black", Color.black), ("grey", Color.grey), ("red", Color.red), ("green", Color.green), ("blue", Color.blue) })
                    {
                        var swatch = Node<VelreLin.Tool.UI.UISettingItemColorItem>("UISettingColorItem-" + name, c.transform, true);
                        FillComponent(swatch, 2);
                        ((Image)Read(swatch, "imgColor")).color = color;
                    }
                }
            },
            { typeof(SolriBex.Viewer.UIAssetList), c => FillComponent(Node<VelreLin.Tool.UI.UISettingDropdown>("Dropdown", c.transform, true), 3) },
            { typeof(VelreLin.Tool.UI.UISettingButtonSub), c => Node<TextMeshProUGUI>("Label", c.transform, true) },
            { typeof(SolriBex.Viewer.UIAssetSettingMenu), c => ScrollView(c) },
            { typeof(SolriBex.Viewer.UIEmotionSequencerMenu), c => Wire(c, "_templatePrefab", Prefab<SolriBex.Viewer.UIEmotionSequencerTemplate>("UIEmotionSequencerTemplate")) },
            { typeof(SolriBex.Viewer.UICalendarMenu), c => ScrollView(c) },
            { typeof(SolriBex.Viewer.UIColorPicker), c => Node<HSVPicker.ColorPicker>("ColorPicker", c.transform, true) },
            {
                typeof(SolriBex.Viewer.UIAdminMenu), c =>
                {
                    var status = (GameObject)Read(c, "_traitsUpdateStatus");
                    status.AddComponent<Image>();
                    Node<TextMeshProUGUI>("Text", status.transform, true);
                }
            },
        };

        /// <summary>A widget's prefab: an asset object out of the scene that carries the component, filled as a scene's are.</summary>
        static GameObject Prefab<T>(string name) where T : MonoBehaviour
        {
            var go = Node(name, null, true);
            go.SetActive(false);
            go.AddComponent<T>();
            Fill(go, 3);
            return EngineHost.Prefab(go);
        }

        /// <summary>A button as the editor makes one: its image, and its label as a child.</summary>
        static void ButtonShape(Button button)
        {
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Node<TextMeshProUGUI>("Text", button.transform, true);
        }

        static void ScrollView(Component c)
        {
            var scroll = Node<ScrollRect>("Scroll View", c.transform, true);
            scroll.content = Node("Content", scroll.transform, true).GetComponent<RectTransform>();
        }

        static object Make(Type type, Transform parent, string name, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // As the engine's serializer does, a class with no parameterless constructor is created uninitialised.
                if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(type))
                    return FillPlain(type.GetConstructor(Instance, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type), depth);
                return null;
            }
            if (depth <= 0) return null;
            if (type == typeof(GameObject))
            {
                var go = Node(name, parent);
                if (name.StartsWith("goBtn") || name.StartsWith("btn")) ButtonShape(go.AddComponent<Button>());
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Node(name, parent, type == typeof(RectTransform)).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                var concrete = Concrete(type);
                if (concrete == null) return null;
                var component = Node(name, parent, typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(concrete) || parent is RectTransform).AddComponent(concrete);
                if (component is TMP_InputField input && input.textComponent == null) input.textComponent = Node<TextMeshProUGUI>("Text", input.transform);
                if (component is Button button) ButtonShape(button);
                if (component is SkinnedMeshRenderer skin && skin.sharedMesh == null) skin.sharedMesh = new Mesh { name = name };
                if (IsProjectType(concrete)) FillComponent(component, depth - 1);
                return component;
            }
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
            if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && IsProjectType(type))
            {
                var asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                return FillPlain(asset, depth);
            }
            return null;
        }

        /// <summary>The serializer's part for an object that is no component: its empty lists, arrays, strings and serializable objects.</summary>
        static object FillPlain(object target, int depth)
        {
            if (depth > 0 && IsProjectType(target.GetType()))
                foreach (var f in SerializedFields(target.GetType()))
                    if (f.GetValue(target) == null && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(target, Make(f.FieldType, null, f.Name, depth - 1));
            return target;
        }

        static readonly Dictionary<Type, Type> concretes = new Dictionary<Type, Type>
        {
            { typeof(Graphic), typeof(Image) }, { typeof(MaskableGraphic), typeof(Image) },
            { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Selectable), typeof(Button) },
            { typeof(Renderer), typeof(MeshRenderer) },
        };

        static Type Concrete(Type type)
        {
            if (concretes.TryGetValue(type, out var c)) return c;
            return type.IsAbstract || type.IsInterface ? null : type;
        }

        #endregion

        #region Inspector calls

        /// <summary>
        /// The calls that a scene sets on its widgets, as the handlers' names say: a Btn... method is the onClick of
        /// the button of that name (its field, or a child made for it); a handler of a text input, toggle, slider or
        /// dropdown is the value event of the component's only widget of that kind ("...EditEnd" the end of the edit).
        /// </summary>
        static void JoinUi(MonoBehaviour c)
        {
            var fields = SerializedFields(c.GetType()).ToArray();
            for (var t = c.GetType(); t != null && IsProjectType(t); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Instance))
                {
                    if (m.IsSpecialName || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 && m.Name.StartsWith("Btn") && m.ReturnType == typeof(void)) JoinButton(c, m.Name, fields);
                    else if (ps.Length == 0 && m.Name.StartsWith("Toggle")) Join(Only<Toggle>(c, fields, t)?.onValueChanged, c, m.Name);
                    else if (ps.Length == 1 && ps[0].ParameterType == typeof(string) && (m.Name.Contains("Input") || m.Name.Contains("Text")))
                    {
                        var input = Only<TMP_InputField>(c, fields, t);
                        if (input == null) continue;
                        bool end = m.Name.Contains("EditEnd") || m.Name.Contains("EndEdit");
                        Persist(end ? input.onEndEdit : input.onValueChanged, c, m.Name);
                    }
                    else if (ps.Length == 1 && ps[0].ParameterType == typeof(bool) && m.Name.Contains("Toggle")) Join(Only<Toggle>(c, fields, t)?.onValueChanged, c, m.Name);
                    else if (ps.Length == 1 && ps[0].ParameterType == typeof(float) && m.Name.Contains("Slider")) Join(Only<Slider>(c, fields, t)?.onValueChanged, c, m.Name);
                    else if (ps.Length == 1 && ps[0].ParameterType == typeof(int) && m.Name.Contains("Dropdown")) Join(Only<TMP_Dropdown>(c, fields, t)?.onValueChanged, c, m.Name);
                }
            }
        }

        static void Join(UnityEventBase e, UnityEngine.Object target, string method)
        {
            if (e != null) Persist(e, target, method);
        }

        /// <summary>The component's only widget of the kind: among those of the handler's own class first, else among all.</summary>
        static T Only<T>(MonoBehaviour c, FieldInfo[] fields, Type declaring) where T : Component
        {
            var all = fields.Where(f => typeof(T).IsAssignableFrom(f.FieldType)).ToArray();
            var own = all.Where(f => f.DeclaringType == declaring).ToArray();
            var chosen = own.Length == 1 ? own : all;
            return chosen.Length == 1 ? chosen[0].GetValue(c) as T : null;
        }

        static void JoinButton(MonoBehaviour c, string method, FieldInfo[] fields)
        {
            string fieldName = char.ToLowerInvariant(method[0]) + method.Substring(1);
            var field = fields.FirstOrDefault(f => string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, "_" + fieldName, StringComparison.OrdinalIgnoreCase));
            var value = field?.GetValue(c);
            Button button = value as Button ?? (value as GameObject)?.GetComponent<Button>() ?? (value as Component)?.GetComponent<Button>();
            if (!button && value is GameObject go) button = go.AddComponent<Button>();
            if (!button) button = Children(c.transform).FirstOrDefault(x => x.name == method)?.GetComponent<Button>();
            if (!button) button = Node<Button>(method, c.transform, true);
            Persist(button.onClick, c, method);
        }

        #endregion
    }
}
