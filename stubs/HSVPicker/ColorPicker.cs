// Stand-in for HSVPicker's ColorPicker: holds the current colour and raises onValueChanged when it changes.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    public class ColorPicker : MonoBehaviour
    {
        [SerializeField] private Color color = Color.red;

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        /// <summary>The picked colour; setting it (as the user's picking does) raises onValueChanged when it differs.</summary>
        public Color CurrentColor
        {
            get => color;
            set
            {
                if (color == value) return;
                color = value;
                onValueChanged.Invoke(color);
            }
        }

        public void AssignColor(Color color) => CurrentColor = color;
    }
}
