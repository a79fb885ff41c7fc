/*
 * Binds one ActData to a row of UI widgets and keeps the two in step. Awake attaches the widget
 * listeners once. Initiate must then be called to attach the data, subscribe to its two events,
 * store the owner's callbacks and rebuild the row. Toggle and dropdown changes are written back
 * into ActData. ActData's events refresh the audio button and the animation dropdown. The handlers
 * dereference _actData without checks, so the row should not be used before Initiate.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace InternalTool
{
    public class ActDataUiController : MonoBehaviour
    {
        // Act Data
        [SerializeField] private ActData _actData;
        public ActData ActData => _actData;

        // Chat Input UI
        [Space(4f)]
        [SerializeField] private GameObject _chatInputSection;
        [SerializeField] private TMP_InputField _chatTextField;
    
        // Delay Input UI
        [SerializeField] private GameObject _delayInputSection;
        [SerializeField] private TextMeshProUGUI _delayDurationText;

        // ExtraSection
        [Space(4f)]
        [SerializeField] private GameObject _extraSectionPanel;
    
        // Emotion UI
        [SerializeField] private GameObject _emotionPanel;
        [SerializeField] private TextMeshProUGUI _emotionNameText;
        [SerializeField] private Toggle _emotionToggle;
        [SerializeField] private TMP_Dropdown _emotionDropdown;
    
        // Animatino UI
        [SerializeField] private GameObject _animationPanel;
        [SerializeField] private TextMeshProUGUI _animationNameText;
        [SerializeField] private Toggle _animationToggle;
        [SerializeField] private TMP_Dropdown _animationDropdown;

        // Delete Button
        [Space(4f)]
        [SerializeField] private Button _deleteActButton;

        // Chat Button Section
        [SerializeField] private GameObject _chatButtonPanel;
        [SerializeField] private Image _chatButtonImage;
        /// <summary>
        /// This colour and text pair is shown when ChatAudio is set; the not-ready pair below is
        /// shown when ChatAudio is null.
        /// </summary>
        [SerializeField] private Color _audioReadyColor;
        [SerializeField] private string _audioReadyText;
        [SerializeField] private Color _audioNotReadyColor;
        [SerializeField] private string _audioNotReadyText;
        [SerializeField] private TextMeshProUGUI _chatButtonText;
        [SerializeField] private Button _previewChatAudioButton;
        [SerializeField] private Button _regenerateChatAudioButton;
    
        // Action
        private Action<ActData> DeleteActAction;
        private Action<AudioClip> PreviewAudioAction;
        private Action<ActData> RegenerateAudioAction;

        // Init
        private void Awake()
        {
            // Listeners are added only here, so calling Initiate repeatedly to reuse the row does
            // not stack duplicate handlers.
            ConnectUi();
        }

        private void OnEnable()
        {
        
        }
    
        private void OnDisable()
        {
        
        }

        public void Initiate(ActData actData, Action<ActData> deleteActAction, Action<AudioClip> previewAudioAction, Action<ActData> regenerateAudioAction)
        {
            if (_actData != null) // Unsubscribe from previouse act data if _actData contain an ActData instace
            {
                _actData.ChatAudioUpdated -= UpdateAudioButton;
                _actData.CharacterAnimDataUpdated -= HandleCharacterAnimDataUpdated;
            }
        
            // actData must be non-null, because the next line subscribes to its events.
            _actData = actData;
            _actData.ChatAudioUpdated += UpdateAudioButton;
            _actData.CharacterAnimDataUpdated += HandleCharacterAnimDataUpdated;

            DeleteActAction = deleteActAction;
            PreviewAudioAction = previewAudioAction;
            RegenerateAudioAction = regenerateAudioAction;
        
            // InitiateUi shows the right sections first, then the audio button is coloured, then
            // the animation options are built; that last step also writes the first clip into
            // ActData.
            InitiateUi();
            UpdateAudioButton();
            HandleCharacterAnimDataUpdated();
        }
    
        // UI
        private void ConnectUi()
        {
            _deleteActButton.onClick.AddListener(HandleDeleteButton);
            _previewChatAudioButton.onClick.AddListener(HandlePreviewButton);
            _regenerateChatAudioButton.onClick.AddListener(HandleRegenerateButton);
        
            _emotionToggle.onValueChanged.AddListener(HandleOnEmotionToggleChanged);
            _emotionDropdown.onValueChanged.AddListener(HandleOnEmotionDropdownChanged);

            _animationToggle.onValueChanged.AddListener(HandleOnAnimationToggleChanged);
            _animationDropdown.onValueChanged.AddListener(HandleOnAnimationDropdownChanged);
        }

        private void InitiateUi()
        {
            if (_actData == null) { return; }
            // Any other input type leaves the section visibility from the previous state.
            switch (_actData.InputType)
            {
                case ActInputType.Chat:
                    _chatInputSection.SetActive(true);
                    _delayInputSection.SetActive(false);
                    _chatButtonPanel.SetActive(true);
                    _chatTextField.text = _actData.ChatString;
                    break;
                case ActInputType.Delay:
                    _chatInputSection.SetActive(false);
                    _delayInputSection.SetActive(true);
                    _chatButtonPanel.SetActive(false);
                    _delayDurationText.text = _actData.DelayDuration.ToString();
                    break;
            }
        
            // If the toggle was on, its listener runs and clears IsInputEmotion on the new data;
            // if it was already off, the data's flag is left as it was.
            _emotionToggle.isOn = false;
            _emotionDropdown.interactable = false;
            _emotionDropdown.ClearOptions();
            if (_actData.EmotionList != null)
            {
                foreach (var emotion in _actData.EmotionList)
                {
                    // Entries are added in EmotionList order, so a dropdown index is the same
                    // index that SetCurrentEmotion resolves.
                    _emotionDropdown.options.Add(new TMP_Dropdown.OptionData(emotion.ToString()));
                }
            }
            _emotionDropdown.value = 0;

            _animationToggle.isOn = false;
            _animationDropdown.interactable = false;
        }

        public void UpdateAudioButton()
        {
            // Delay acts are skipped; their button panel is already hidden by InitiateUi.
            if (_actData.InputType == ActInputType.Chat)
            {
                _chatButtonImage.color = _actData.ChatAudio == null ? _audioNotReadyColor : _audioReadyColor;
                _chatButtonText.text = _actData.ChatAudio == null ? _audioNotReadyText : _audioReadyText;
            }
        }

        private void HandleCharacterAnimDataUpdated()
        {
            Debug.Log("HandleCharacterAnimDataUpdated");
            _animationDropdown.ClearOptions();

            // With no animation data the dropdown stays empty.
            if (_actData.CharacterAnimData == null) { return; }
        
            foreach (var animClip in _actData.CharacterAnimData.CharacterAnimations)
            {
                _animationDropdown.options.Add(new TMP_Dropdown.OptionData(animClip.name));
            }
            _animationDropdown.value = 0;
            // Calls the handler directly so ActData gets the first clip without user input; with
            // zero clips nothing is selected here.
            if (_animationDropdown.options.Count > 0) { HandleOnAnimationDropdownChanged(0); }
        }
    
        // Button Event
        private void HandleDeleteButton()
        {
            DeleteActAction?.Invoke(_actData);
        }

        private void HandlePreviewButton()
        {
            // Preview runs only when a clip exists, and a missing callback is ignored.
            if (_actData.ChatAudio != null) { PreviewAudioAction?.Invoke(_actData.ChatAudio); }
        }

        private void HandleRegenerateButton()
        {
            if (_actData == null) { return; }
            // Regeneration is offered only for acts that already have audio; acts without audio do
            // nothing here.
            if (_actData.ChatAudio == null) { return; }
            RegenerateAudioAction?.Invoke(_actData);
        }
    
        
        private void HandleOnEmotionToggleChanged(bool isEmotionOn)
        {
            _actData.IsInputEmotion = isEmotionOn;
            // The selected emotion stays stored in ActData while the toggle is off; only the
            // dropdown is locked.
            _emotionDropdown.interactable = isEmotionOn;
        }

        private void HandleOnEmotionDropdownChanged(int emotionInd)
        {
            _actData.SetCurrentEmotion(emotionInd);
        }

        private void HandleOnAnimationToggleChanged(bool isAnimOn)
        {
            _actData.IsInputAnimation = isAnimOn;
            // As with emotion, CurrentAnimationClip is kept while the toggle is off.
            _animationDropdown.interactable = isAnimOn;
        }

        private void HandleOnAnimationDropdownChanged(int animInd)
        {
            // The index follows CharacterAnimations order, matching how
            // HandleCharacterAnimDataUpdated filled the options.
            _actData.SetCurrentAnimation(animInd);
        }
    }
}
