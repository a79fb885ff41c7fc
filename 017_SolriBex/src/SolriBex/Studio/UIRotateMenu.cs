/*
 * Keeps a rotation slider and a text field in sync and reports the angle through OnRotate; a reset
 * button raises OnReset. Each control updates the other through the WithoutNotify setters, so a
 * change never bounces back into its own handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIRotateMenu : MonoBehaviour
    {
        public System.Action<float> OnRotate;
        public System.Action OnReset;

        [SerializeField]
        private Slider sliderRotate;

        [SerializeField]
        private TMP_InputField inputRotate;

        [SerializeField]
        private Button btnReset;

        [SerializeField]
        private float snapThreshold = 0.05f;

        private void Awake()
        {
            sliderRotate.onValueChanged.AddListener(HandleSliderValueChanged);
            inputRotate.onValueChanged.AddListener(HandleInputValueChanged);
            btnReset.onClick.AddListener(() =>
            {
                OnReset?.Invoke();
            });
        }

        /// <summary>
        /// Removes the listeners added in Awake. RemoveAllListeners on the reset button also drops
        /// any listeners added by other code.
        /// </summary>
        private void OnDestroy()
        {
            sliderRotate.onValueChanged.RemoveListener(HandleSliderValueChanged);
            inputRotate.onValueChanged.RemoveListener(HandleInputValueChanged);
            btnReset.onClick.RemoveAllListeners();
        }

        public void ShowResetButton(bool value)
        {
            btnReset.gameObject.SetActive(value);
        }

        /// <summary>
        /// Values within snapThreshold of zero snap to exactly 0; with the default 0.05, a value of
        /// 0.03 becomes 0. The text shows the floored whole degree, so -12.7 displays as "-13°"
        /// while OnRotate still receives -12.7.
        /// </summary>
        private void HandleSliderValueChanged(float value)
        {
            var actualValue = value;
            
            if(Mathf.Abs(actualValue) <= snapThreshold)
            {
                sliderRotate.SetValueWithoutNotify(0f);
                actualValue = 0f;
            }

            OnRotate?.Invoke(actualValue);

            inputRotate.SetTextWithoutNotify($"{Mathf.FloorToInt(actualValue)}°");
        }

        /// <summary>
        /// Only text that parses as a float is applied: "45" sends 45 and moves the slider. Text
        /// still carrying the degree sign, such as "45°", fails parsing and is ignored. Unlike the
        /// slider path, no snapping happens here.
        /// </summary>
        private void HandleInputValueChanged(string value)
        {
            if (float.TryParse(value, out float result))
            {
                OnRotate?.Invoke(result);
                sliderRotate.SetValueWithoutNotify(Mathf.FloorToInt(result));
            }
        }
    }
}
