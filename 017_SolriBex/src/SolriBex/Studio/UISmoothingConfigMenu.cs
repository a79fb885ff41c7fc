/*
 * Binds four sliders and their text fields to smoothing settings on tracking components: finger
 * smoothing on the entity's hand solver, body speed on a scene pose smoother, hand orientation
 * frequency on every hands modifier in the scene, and face smooth speed on the entity's blendshape
 * components. The sliders work in a normalized 0.01–0.99 range, and each listener multiplies that
 * value by a per-group maximum before writing it to the component. Initialize must run first to
 * set the slider ranges and route typed text into the sliders. Setup then reads the current values
 * and attaches the write-back listeners, and SetSmoothingValue applies a preset through the same
 * sliders.
 */
using Tracking4All;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UISmoothingConfigMenu : MonoBehaviour
    {
        [SerializeField]
        private Toggle _openPanelBtn;

        [SerializeField]
        private GameObject _panelGO;

        [SerializeField]
        private Slider _faceSmoothingSlider;

        [SerializeField]
        private Slider _bodySmoothingSlider;

        [SerializeField]
        private Slider _handSmoothingSlider;

        [SerializeField]
        private Slider _fingerSmoothingSlider;

        [SerializeField]
        private TMP_InputField _faceSmoothingInputField;

        [SerializeField]
        private TMP_InputField _bodySmoothingInputField;

        [SerializeField]
        private TMP_InputField _handSmoothingInputField;

        [SerializeField]
        private TMP_InputField _fingerSmoothingInputField;

        /// <summary>
        /// Preset values in slider space, applied by SetSmoothingValue(true); the sliders clamp, so
        /// a value outside 0.01–0.99 lands on the nearer bound.
        /// </summary>
        [SerializeField]
        private float faceSmoothHighValue;

        [SerializeField]
        private float bodySmoothHighValue;

        [SerializeField]
        private float handSmoothHighValue;

        [SerializeField]
        private float fingerSmoothHighValue;
        /// <summary>
        /// Preset values in slider space for SetSmoothingValue(false), clamped the same way.
        /// </summary>
        [SerializeField]
        private float faceSmoothLowValue;

        [SerializeField]
        private float bodySmoothLowValue;

        [SerializeField]
        private float handSmoothLowValue;

        [SerializeField]
        private float fingerSmoothLowValue;

        private SimpleSmooth _simpleSmooth;
        private BlendshapeForFaceTracking[] _blendshapeForFaceTrackings;
        private HolisticHandsModifier[] _handsModifiers;

        /// <summary>
        /// Scale between slider space and component values: the component value is the slider value
        /// times this, so a hand slider at 0.5 gives a frequency of 100 (0.5 × 200).
        /// </summary>
        private float _faceSmoothingMaxValue = 50f;
        private float _bodySmoothingMaxValue = 50f;
        private float _handSmoothingMaxValue = 200f;
        private float _fingerSmoothingMaxValue = 50f;

        public void Initialize()
        {
            // The range stays below 1, so the largest value that can be written is 0.99 of each
            // maximum: 49.5 for face, body and finger, and 198 for hand.
            _faceSmoothingSlider.minValue = 0.01f;
            _faceSmoothingSlider.maxValue = 0.99f;

            _bodySmoothingSlider.minValue = 0.01f;
            _bodySmoothingSlider.maxValue = 0.99f;

            _handSmoothingSlider.minValue = 0.01f;
            _handSmoothingSlider.maxValue = 0.99f;

            _fingerSmoothingSlider.minValue = 0.01f;
            _fingerSmoothingSlider.maxValue = 0.99f;

            // Parsed text is pushed into the slider, which clamps it and fires its change listener
            // from Setup; that listener writes the component and rewrites the field with two
            // decimals, so typing 2 ends with the field showing 0.99. Text that does not parse is
            // ignored, and the field keeps what was typed.
            _faceSmoothingInputField.onEndEdit.AddListener(delegate (string value)
            {
                if (float.TryParse(value, out float newValue))
                {
                    _faceSmoothingSlider.value = newValue;
                }
            });
            _bodySmoothingInputField.onEndEdit.AddListener(delegate (string value)
            {
                if (float.TryParse(value, out float newValue))
                {
                    _bodySmoothingSlider.value = newValue;
                }
            });

            _handSmoothingInputField.onEndEdit.AddListener(delegate (string value)
            {
                if (float.TryParse(value, out float newValue))
                {
                    _handSmoothingSlider.value = newValue;
                }
            });

            _fingerSmoothingInputField.onEndEdit.AddListener(delegate (string value)
            {
                if (float.TryParse(value, out float newValue))
                {
                    _fingerSmoothingSlider.value = newValue;
                }
            });
        }

        /// <summary>
        /// A null entity leaves every binding as it was. Finger and face are bound to the given
        /// entity on each call, while the body and hand targets are scene-wide and are looked up
        /// only while their cache is empty.
        /// </summary>
        internal void Setup(CharacterEntity currentEntity)
        {
            if (currentEntity == null) return;

            AvatarHandSolver handSolver = currentEntity.GetComponent<AvatarHandSolver>();
            Debug.Log($"handSolver: {handSolver}");
            if (handSolver != null)
            {
                // Reading works the other way round: a smoothing value of 25 puts the slider at
                // 0.5 (25 / 50).
                _fingerSmoothingSlider.value = handSolver.SmoothingValue / _fingerSmoothingMaxValue;
                // The text is set explicitly because assigning a slider the value it already has
                // raises no change event.
                SetFingerText(_fingerSmoothingSlider.value);
                // Clearing first keeps one script listener on the slider, so an earlier solver
                // stops receiving slider changes once a new entity is set up.
                _fingerSmoothingSlider.onValueChanged.RemoveAllListeners();
                _fingerSmoothingSlider.onValueChanged.AddListener(delegate (float value)
                {
                    handSolver.SmoothingValue = value * _fingerSmoothingMaxValue;
                    SetFingerText(value);
                });

            }

            // After the first successful lookup this block is skipped on later calls, so the body
            // slider stays bound to the same smoother.
            if (_simpleSmooth == null)
            {
                _simpleSmooth = FindObjectOfType<PoseSolution>().GetComponentInChildren<SimpleSmooth>();
                _bodySmoothingSlider.value = _simpleSmooth.speed / _bodySmoothingMaxValue;
                SetBodyText(_bodySmoothingSlider.value);
                _bodySmoothingSlider.onValueChanged.RemoveAllListeners();
                _bodySmoothingSlider.onValueChanged.AddListener(delegate (float value)
                {
                    _simpleSmooth.speed = value * _bodySmoothingMaxValue;
                    SetBodyText(value);
                });
            }

            // Searched again on each call while the cache is empty, so a scene without modifiers
            // is searched every time until some appear.
            if (_handsModifiers == null || _handsModifiers.Length == 0)
            {
                _handsModifiers = FindObjectsOfType<HolisticHandsModifier>();
                Debug.Log($"_handsModifiers: {_handsModifiers.Length}");
                if (_handsModifiers.Length != 0)
                {
                    // The first modifier's frequency positions the slider; on change, every
                    // modifier receives the same value.
                    _handSmoothingSlider.value = _handsModifiers[0].HandOrientationFrequency / _handSmoothingMaxValue;
                    SetHandText(_handSmoothingSlider.value);
                    _handSmoothingSlider.onValueChanged.RemoveAllListeners();
                    _handSmoothingSlider.onValueChanged.AddListener(delegate (float value)
                    {
                        foreach (HolisticHandsModifier handsModifier in _handsModifiers)
                        {
                            // Modifiers destroyed since the lookup compare equal to null and are
                            // skipped.
                            if (handsModifier == null) continue;
                            handsModifier.HandOrientationFrequency = value * _handSmoothingMaxValue;
                        }
                        SetHandText(value);
                    });
                }
            }

            // Fetched fresh on every call, unlike the body and hand caches, because these
            // components sit on the entity itself.
            _blendshapeForFaceTrackings = currentEntity.GetComponents<BlendshapeForFaceTracking>();
            Debug.Log($"_blendshapeForFaceTrackings: {_blendshapeForFaceTrackings.Length}");
            if (_blendshapeForFaceTrackings.Length != 0)
            {
                _faceSmoothingSlider.value = _blendshapeForFaceTrackings[0].SmoothSpeed / _faceSmoothingMaxValue;
                SetFaceText(_faceSmoothingSlider.value);
                _faceSmoothingSlider.onValueChanged.RemoveAllListeners();
                _faceSmoothingSlider.onValueChanged.AddListener(delegate (float value)
                {
                    foreach (BlendshapeForFaceTracking blendshape in _blendshapeForFaceTrackings)
                    {
                        if (blendshape == null) continue;
                        blendshape.SmoothSpeed = value * _faceSmoothingMaxValue;
                    }
                    SetFaceText(value);
                });
            }


        }

        private void Start()
        {
            // The toggle's state directly sets whether the panel is visible.
            _openPanelBtn.onValueChanged.AddListener(delegate (bool value)
            {
                _panelGO.SetActive(value);
            });
        }

        /// <summary>
        /// Presets go through the sliders rather than the components, so the listeners from Setup
        /// do the scaling and the text update; a group that Setup never bound just has its slider
        /// moved.
        /// </summary>
        public void SetSmoothingValue(bool isHigh)
        {
            _faceSmoothingSlider.value = isHigh ? faceSmoothHighValue : faceSmoothLowValue;
            _bodySmoothingSlider.value = isHigh ? bodySmoothHighValue : bodySmoothLowValue;
            _handSmoothingSlider.value = isHigh ? handSmoothHighValue : handSmoothLowValue;
            _fingerSmoothingSlider.value = isHigh ? fingerSmoothHighValue : fingerSmoothLowValue;
        }

        /// <summary>
        /// Shows the normalized slider value with two decimals, not the scaled component value, so
        /// 0.5 appears as 0.50.
        /// </summary>
        private void SetFingerText(float val)
        {
            _fingerSmoothingInputField.text = val.ToString("0.00");
        }

        private void SetBodyText(float val)
        {
            _bodySmoothingInputField.text = val.ToString("0.00");
        }

        private void SetHandText(float val)
        {
            _handSmoothingInputField.text = val.ToString("0.00");
        }

        private void SetFaceText(float val)
        {
            _faceSmoothingInputField.text = val.ToString("0.00");
        }
    }
}
