using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A child of a body whose colour changes when a played clip reaches one of its named events.
/// </summary>
public interface IColorable
{
    IEnumerable<ColorChangeEvent> Events { get; }
    void ChangeColor(Color color);
}
