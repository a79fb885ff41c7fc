// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes and serialized base classes the project uses; they only mark code, nothing is drawn.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>Marks a method to show as a button in the inspector; it changes nothing at run time.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
    }

    /// <summary>Groups members that show only while a condition (a member name) holds the given value.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ShowIfGroupAttribute : Attribute
    {
        public string GroupID { get; }

        public string Condition { get; set; }

        public object Value { get; set; }

        public ShowIfGroupAttribute(string path) { GroupID = path; }
    }

    /// <summary>A MonoBehaviour whose fields Odin serializes too; here it behaves as a plain MonoBehaviour.</summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    /// <summary>A ScriptableObject whose fields Odin serializes too; here it behaves as a plain ScriptableObject.</summary>
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}
