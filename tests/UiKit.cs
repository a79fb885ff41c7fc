using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Program.Tests
{
    /// <summary>Builds UI objects as a scene or prefab holds them: the inspector's references and event calls are set by reflection.</summary>
    internal static class UiKit
    {
        internal static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        internal static T Node<T>(string name, Transform parent = null) where T : Component => Node(name, parent).AddComponent<T>();

        /// <summary>Sets a serialized field, as the inspector would.</summary>
        internal static void Wire(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new System.MissingFieldException(target.GetType().Name + "." + field);
        }

        /// <summary>Adds an inspector-set call of the event: a method of a scene object, by name.</summary>
        internal static void Persist(UnityEventBase unityEvent, Object target, string method)
        {
            var calls = (List<PersistentCall>)typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(unityEvent);
            calls.Add(new PersistentCall { target = target, methodName = method });
        }

        internal static void Click(Selectable widget) => ((IPointerClickHandler)widget).OnPointerClick(new PointerEventData(EventSystem.current));

        internal static TMP_InputField InputField(string name, Transform parent)
        {
            var field = Node<TMP_InputField>(name, parent);
            field.textComponent = Node<TextMeshProUGUI>("Text", field.transform);
            return field;
        }
    }
}
