/*
 * A settings sub-button with an on/off marker, a label, a background colour and an OnPressed
 * action that BtnPress raises.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelreLin.Tool.UI
{
    public class UISettingButtonSub : UISettingItem
    {
        [SerializeField] GameObject goActive;
        [SerializeField] Image imgBtnBackground;

        public Action OnPressed;

        public bool GetActiveState()
        {
            // activeSelf reads the marker's own flag, so it can be true while a parent is
            // inactive.
            return goActive.activeSelf;
        }

        public void ActiveState(bool state)
        {
            goActive.SetActive(state);
        }

        public void SetLabel(string label)
        {
            gameObject.GetComponentInChildren<TextMeshProUGUI>().text = label;
        }
        public void SetColor(Color color)
        {
            imgBtnBackground.color = color;
        }

        public void BtnPress()
        {
            OnPressed();
        }
    }
}
