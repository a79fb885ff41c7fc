/*
 * Presents emotion, phoneme and strength controls, and reports the current combination through
 * OnSetEmotion whenever any of them changes. Phoneme choices come from the serialized letters
 * array. Emotion names arrive later through SetEmotionValues. The sequencer can also apply an
 * emotion through SetEmotionFromSequencer.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIEmotionMenu : MonoBehaviour
    {
        [SerializeField] private string[] letters;
        [SerializeField] private UISettingDropdown uiEmotion;
        [SerializeField] private UISettingDropdown uiPhoneme;
        [SerializeField] private UISettingItemValueInput uiCoef;
        public Action OnSelectBlendShape;
        public Action<string, string, float> OnSetEmotion;

        public void Init()
        {
            uiEmotion.Init();
            // The selected letter from the event is ignored. SetEmotion rereads both dropdowns and
            // the strength input, so each report carries all three current values.
            uiEmotion.OnDropdownSelected += letter=>
            {
                SetEmotion();
            };
            uiEmotion.Enabled(true);

            uiPhoneme.Init();
            uiPhoneme.SetValues(letters);
            uiPhoneme.OnDropdownSelected += letter=>
            {
                SetEmotion();
            };
            uiPhoneme.Enabled(true);

            uiCoef.Init(80, 0, 100);

            // Both OnEdit and OnEditEnd report, so the strength is sent on each edit and again
            // when editing ends.
            uiCoef.OnEdit = (value) =>
            {
                SetEmotion();
            };
            
            uiCoef.OnEditEnd = (value) =>
            {
                SetEmotion();
            };

            uiCoef.Enabled(true);
        }

        public void SetValues(string name, string phoneme, float coef)
        {
            uiEmotion.SetValue(name, false);
            uiPhoneme.SetValue(phoneme, false);
            uiCoef.SetValue(coef);
        }

        public string GetEmotion()
        {
            return uiEmotion.GetValue();
        }

        public string GetPhoneme()
        {
            return uiPhoneme.GetValue();
        }
        
        public float GetCoef()
        {
            return uiCoef.GetValue();
        }

        public void SetEmotionValues(string[] values)
        {
            uiEmotion.SetValues(values);
        }

        /// <summary>
        /// Applies an emotion by name and keeps the current phoneme and strength, but leaves the
        /// emotion dropdown unchanged.
        /// </summary>
        public void SetEmotionFromSequencer(string emotionName)
        {
            OnSetEmotion(emotionName, uiPhoneme.Selected, uiCoef.GetValue());
        }

        private void SetEmotion()
        {
            OnSetEmotion(uiEmotion.Selected, uiPhoneme.Selected, uiCoef.GetValue());
        }

        public void BtnSelectBlendShape()
        {
            OnSelectBlendShape();
        }
    }
}
