/*
 * Drives one preset slot. It stores a preset name and shows it either as an existing preset or as
 * a create-new prompt, and it hides an unavailable overlay when enabled. The buttons hand the
 * stored name to OnCreateNewPreset or OnSelectPreset, so SetPresetName must run before either
 * button is used.
 */
using System;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UICharacterPreset : MonoBehaviour
    {
        [HeaderAttribute("=== UI ===")]
        [SerializeField] private GameObject goUnavailable;
        [SerializeField] private GameObject goNew;
        [SerializeField] private GameObject goExists;
        [SerializeField] private GameObject goSelectPreset;
        [SerializeField] private TextMeshProUGUI txtNewPresetName;
        [SerializeField] private TextMeshProUGUI txtExistingPresetName;

        private string presetName;
        
        public Action<string> OnCreateNewPreset;
        public Action<string> OnSelectPreset;

        public void Init()
        {
            Available(false);
            goSelectPreset.SetActive(false);
        }

        public void SetPresetName(string presetName)
        {
            this.presetName = presetName;
            txtExistingPresetName.text = presetName;
            // The new-preset label puts a prefix before the name, so a name of Hair reads Create
            // New Hair.
            txtNewPresetName.text = "Create New " +presetName;
        }

        public void Exists(bool exists)
        {
            goNew.SetActive(!exists);
            goExists.SetActive(exists);
        }

        public void Enabled(bool state)
        {
            Available(state);
        }
        
        private void Available(bool state)
        {
            goUnavailable.SetActive(!state);
        }

        /// <summary>
        /// After the callback runs, the slot switches itself to the existing view without waiting
        /// for any reply from the owner.
        /// </summary>
        public void BtnNew()
        {
            Debug.Log("BtnNew()");
            OnCreateNewPreset(presetName);
            Exists(true);
        }

        public void BtnSelectPreset()
        {
            OnSelectPreset(presetName);
        }
    }
}
