/*
 * Shows and hides a progress panel by switching its own GameObject's active state. Init starts it
 * hidden, and Open, Close, State, ToggleState and BtnClose all end in SetActive.
 */
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UICharacterBuilderProgress : MonoBehaviour
    {
        [Header("=== UI ===")] 
        [SerializeField] private UISettingItemValueInput uiItemTemplate;

        public void Init()
        {
            State(false);
        }

        public void AddNewAsset(string name)
        {
            
        }

        public void SetProgress(string name, float progress)
        {
            
        }
        
        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Flips based on activeSelf, the object's own flag, not on whether a parent keeps it
        /// hidden.
        /// </summary>
        public void ToggleState()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }

        public void BtnCancel()
        {
            
        }

        public void BtnClose()
        {
            State(false);
        }
    }
}
