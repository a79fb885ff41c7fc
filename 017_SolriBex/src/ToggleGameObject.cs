/*
 * Makes a sibling Toggle control whether a target GameObject is active by passing every value
 * change into Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleGameObject : MonoBehaviour
{
    public GameObject target;
    private Toggle myToggle;

    private void Awake()
    {
        myToggle = GetComponent<Toggle>();
        if (myToggle)
        {
            myToggle.onValueChanged.AddListener(Toggle);
        }
    }

    private void OnDestroy()
    {
        if (myToggle)
        {
            // Removes every listener added through code on this toggle, not only the one added in
            // Awake.
            myToggle.onValueChanged.RemoveAllListeners();
        }
    }

    public void Toggle(bool val)
    {
        if (target)
        {
            target.SetActive(val);
        }
    }

}
