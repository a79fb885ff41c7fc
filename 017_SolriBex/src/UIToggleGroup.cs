using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.UI.ProceduralImage;
using UnityEngine;

/// <summary>
/// Gives toggles a radio-button look by tinting each ProceduralImage for selected or not selected.
/// </summary>
public class UIToggleGroup : MonoBehaviour
{
    [SerializeField]
    private ToggleGroup group;

    /// <summary>
    ///  Colors of toggle button that is selected
    /// </summary>
    [SerializeField]
    private Color selectedColor;

    /// <summary>
    /// Colors of button that is not selected
    /// </summary>
    [SerializeField]
    private Color normalColor;

    public ToggleGroup Group { get { return group; } }

    public List<Toggle> Toggles { get; private set; }

    private GameObject _selected;

    private void Start()
    {
        if (group == null) group = GetComponent<ToggleGroup>();
        // Starts with an empty list, so Toggles is not null before SetToggles runs.
        if (Toggles == null) Toggles = new List<Toggle>();
    }

    /// <summary>
    /// Each toggle needs a ProceduralImage. Calling this again on the same toggles adds duplicate
    /// listeners.
    /// </summary>
    public void SetToggles(List<Toggle> toggles)
    {
        Toggles = toggles;

        foreach (var toggle in Toggles)
        {
            toggle.group = this.group;

            toggle.GetComponent<ProceduralImage>().color = normalColor;

            toggle.onValueChanged.AddListener(isOn =>
            {
                OnRadioButtonChanged(toggle);
            });
        }

        if (Toggles.Count > 0)
        {
            // Turn on the first toggle and tint it as selected, even if it was already on.
            Toggles[0].isOn = true;
            OnRadioButtonChanged(Toggles[0]);
        }
    }

    private void OnRadioButtonChanged(Toggle changedToggle)
    {
        if (changedToggle.isOn)
        {
            Debug.Log("Selected: " + changedToggle.name);
            changedToggle.GetComponent<ProceduralImage>().color = selectedColor;
        }
        else
        {
            changedToggle.GetComponent<ProceduralImage>().color = normalColor;
        }
    }
}
