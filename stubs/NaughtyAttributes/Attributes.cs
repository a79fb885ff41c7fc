// Stand-in for NaughtyAttributes: the inspector attributes the project uses; they only mark code, nothing is drawn.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    /// <summary>Marks a method to show as a button in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
    }

    /// <summary>Shows a note above a field in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class InfoBoxAttribute : PropertyAttribute
    {
        public string Text { get; private set; }

        public InfoBoxAttribute(string text)
        {
            Text = text;
        }
    }
}
