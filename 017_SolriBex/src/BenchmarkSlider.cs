/*
 * Mirrors a UI slider's value into a text label with one decimal place, updating on every change
 * and once more half a second after Start.
 */
using MEC;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BenchmarkSlider : MonoBehaviour
{
    public Slider slider;
    public TextMeshProUGUI valueText;

    void Start()
    {
        Assign();
        // The delayed update fills the label with the starting value, since no change event has
        // fired yet.
        Timing.RunCoroutine(Delay(0.5f));
    }

    IEnumerator<float> Delay(float delay)
    {
        yield return Timing.WaitForSeconds(delay);
        UpdateText(slider.value);
    }

    public void Assign()
    {
        slider.onValueChanged.AddListener(UpdateText);
    }

    public void UpdateText(float newValue)
    {
        // For example, 2.34 is shown as "2.3".
        valueText.text = newValue.ToString("F1");
    }
}
