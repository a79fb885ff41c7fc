/*
 * A named colour list asset whose GetRandomColor returns one entry picked by TryGetRandomFromList,
 * or white when nothing is picked.
 */
using System.Collections.Generic;
using ZalroVia;
using UnityEngine;

[CreateAssetMenu(menuName = "Animancer/ColorChangeEvent")]
public class ColorChangeEvent : ScriptableObject
{
    public string eventName;
    public List<Color> colors = new List<Color>();

    public Color GetRandomColor()
    {
        if(colors.TryGetRandomFromList(out var color))
            return color;
        color = Color.white;
        return Color.white;
    }
}
