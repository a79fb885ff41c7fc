// Stand-in for the Flexible Color Picker asset: holds the colour and raises onColorChange when it is set with notice.
using System;
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    [Serializable]
    public class ColorUpdateEvent : UnityEvent<Color>
    {
    }

    [SerializeField] private Color startingColor = Color.white;

    public ColorUpdateEvent onColorChange = new ColorUpdateEvent();

    /// <summary>The picked colour; setting it (as the user's picking does) raises onColorChange.</summary>
    public Color color
    {
        get => startingColor;
        set => SetColor(value);
    }

    public void SetColor(Color color)
    {
        startingColor = color;
        onColorChange.Invoke(color);
    }

    public void SetColorWithoutNotify(Color color)
    {
        startingColor = color;
    }
}
