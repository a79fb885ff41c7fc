/*
 * One step row in the emotion sequencer. A dropdown chooses the emotion, a numeric input holds the
 * step duration, and the title shows the step number with the chosen emotion. The sequencer calls
 * SetNameIndex after creating the row, which shows a placeholder in the title until an emotion is
 * selected.
 */
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIEmotionSequencerTemplate : MonoBehaviour
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private UISettingDropdown _selectedEmotion;
        [SerializeField] private UISettingItemValueInput _sequenceTimer;

        private string _currentIndexName;
        
        private void Awake()
        {
            _selectedEmotion.Enabled(true);
            _sequenceTimer.Enabled(true);
            _sequenceTimer.Init(.5f, .1f, 5, null);
            
            _selectedEmotion.OnDropdownSelected = SetTitleText;
            _selectedEmotion.Init();
        }

        public void PopulateEmotionList(string[] values)
        {
            _selectedEmotion.SetValues(values);
        }

        public float GetEmotionTime()
        {
            return _sequenceTimer.GetValue();
        }

        public string GetEmotionName()
        {
            return _selectedEmotion.GetValue();
        }

        public void SetNameIndex(string nameIndex)
        {
            _currentIndexName = nameIndex;
            SetTitleText("--");
        }
        
        private void SetTitleText(string emotion)
        {
            // With index 2 and emotion Happy, the title reads 2. Selected Emotion: Happy.
            _title.SetText(_currentIndexName + ". Selected Emotion: " + emotion);
        }
    }
}
