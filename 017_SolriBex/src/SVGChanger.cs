/*
 * Swaps an SVGImage's sprite between the assigned On and Off sprites on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class SVGChanger : MonoBehaviour
{
    public Unity.VectorGraphics.SVGImage target;
    public Sprite On;
    public Sprite Off;

    public void ChangeToOn()
    {
        target.sprite = On;
    }
    public void ChangeToOff()
    {
        target.sprite = Off;
    }
}
