/// <summary>
/// The screen's orientation: wider than tall is Landscape, otherwise Portrait.
/// </summary>
public enum CameraOrientation
{
    Landscape,
    Portrait
}
