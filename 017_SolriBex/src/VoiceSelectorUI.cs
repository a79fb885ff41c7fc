/*
 * Holds inspector references to a Toggle and its TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VoiceSelectorUI : MonoBehaviour
{
    public Toggle toggle;
    public TextMeshProUGUI text;
}
