/*
 * Drives a demo tool where a user builds a list of acts (spoken chat lines or timed pauses, each
 * optionally with an emotion and an animation clip) and plays them on a character for recording.
 * Adding an act creates an ActData and a UI row and requests text-to-speech audio, and play stays
 * disabled until every chat act has a clip. Play only sets IsExecuting; a character arriving
 * through AssignExternalCharacterModel or the spawn path starts a countdown coroutine that sets
 * _isActListRunning. Update then steps through _actDatas one act at a time, and after the last act
 * a delayed StopExecuting resets state and the panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using UnityEngine.Audio;
using Animancer;
using SolriBex.Shared;

using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using VelreLin.Tool.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace InternalTool
{
    /// <summary>
    /// Keeps the tool's state in serialized fields so it shows in the Inspector during play;
    /// _actDatas and _actDataUiControllers are kept in step by InputAct, RemoveAct and
    /// ClearActDatas.
    /// </summary>
    public class InternalDemoManager : MonoBehaviour
    {
        #region Public Action
        /// <summary>
        /// Raised from the IsExecuting setter on every assignment, including the false set in Awake
        /// and repeated sets to the same value.
        /// </summary>
        public event Action OnExecuteToggled;
        /// <summary>
        /// Raised when an act row asks to preview its audio; this class only forwards the clip
        /// through PlayPreviewAudio.
        /// </summary>
        public event Action<AudioClip> OnAudioPreviewed;
        /// <summary>
        /// Raised after a colour preset button has applied its colour, carrying that preset's
        /// colour.
        /// </summary>
        public event Action<Color> OnBgColorChanged;
        #endregion

        [SerializeField] private List<CharacterData> _characterDatas = new List<CharacterData>();
        /// <summary>
        /// CSV read in InitiateVoiceData: the first row is skipped as a header, column 0 holds the
        /// voice code and column 1 the display name.
        /// </summary>
        [SerializeField] private TextAsset _voiceDataCsv;
        /// <summary>
        /// Rebuilt from _voiceDataCsv in Awake, so entries set in the Inspector are replaced at
        /// startup.
        /// </summary>
        [SerializeField] private List<VoiceData> _voiceDatas = new List<VoiceData>();
        /// <summary>
        /// Matched to _characterDatas by index in HandleCharacterChanged and by CharacterName in
        /// ChangeExternalCharacter.
        /// </summary>
        [SerializeField] private List<CharacterAnimationData> _characterAnimDatas = new List<CharacterAnimationData>();
        /// <summary>
        /// Chooses the Addressables spawn path, which finishes in a callback, over the synchronous
        /// prefabLocal path in SpawnCharacter.
        /// </summary>
        [SerializeField] private bool _useAddressable = false;
        [SerializeField] private CharacterData _currentCharacterData;
        /// <summary>
        /// Its VoiceCode is sent with every chat act's text-to-speech request; HandleVoiceChanged
        /// sets it when a voice is picked.
        /// </summary>
        [SerializeField] private VoiceData _currentVoiceData;
        /// <summary>
        /// Character the acts run on; StopExecuting clears it, and the act steps in Update
        /// dereference it, so a run needs a character assigned before its list starts.
        /// </summary>
        [SerializeField] private CharacterEntity _characterEntity;
        [SerializeField] private NewBodyController _characterBodyControl;
        [SerializeField] private CharacterAnimationData _currentCharacterAnimationData;
        [SerializeField] private List<ActData> _actDatas = new List<ActData>();
        [SerializeField] private List<ActDataUiController> _actDataUiControllers = new List<ActDataUiController>();
        [SerializeField] private Transform _spawnPoint;
        /// <summary>
        /// Mirror the emotion and animation toggles and are read by InputAct when it builds a new
        /// act.
        /// </summary>
        [SerializeField] private bool _isInputEmotion = false;
        [SerializeField] private bool _isInputAnimation = false;
        [Space(4)]
        [SerializeField] private Transform _actDataUiParent;
        [SerializeField] private GameObject _actDataUiPrefab;
        [Space(4)]
        [SerializeField] private Color[] _bgColorPresets;
        [SerializeField] private Color _defaultBackgroundColor;
        [SerializeField] private Volume _globalVolume;
        [SerializeField] private UniversalRenderPipelineAsset _defaultPipelineAsset;

        [Space(4)]
        [SerializeField] private AudioSource _editorAudioSource;

        /// <summary>
        /// Seconds counted down on the recording panel before the first act plays.
        /// </summary>
        [SerializeField] private float _countdownDuration;
        /// <summary>
        /// Remaining countdown; reset to _countdownDuration at each countdown start and in
        /// StopExecuting.
        /// </summary>
        [SerializeField] private float _countdownTimer;

        // UI Element
        [Space(8)]
        [SerializeField] private GameObject _mainPanel;
        [SerializeField] private TMP_Dropdown _characterDropdown;
        [SerializeField] private TMP_Dropdown _voiceDropdown;
        [SerializeField] private UISettingDropdown _voiceSettingDropdown;
        [SerializeField] private Button[] _colorPresetBtns;
        [SerializeField] private Button _loadBackgroundButton;
        [SerializeField] private Button _resetBackgroundButton;
        [SerializeField] private Image _backgroundImage;

        // Input UI Element
        [Space(4)]
        [SerializeField] private ActInputType _inputType = ActInputType.Chat;
        [SerializeField] private Toggle _chatToggle;
        [SerializeField] private Toggle _delayToggle;
        [SerializeField] private GameObject _chatInputPanel;
        [SerializeField] private TMP_InputField _chatInputField;
        [SerializeField] private GameObject _delayInputPanel;
        [SerializeField] private TMP_InputField _delayInputField;
        [Space(4)]
        [SerializeField] private Toggle _emotionToggle;
        [SerializeField] private Toggle _animationToggle;
        [SerializeField] private GameObject _emotionInputPanel;
        [SerializeField] private TMP_Dropdown _emotionDropdown;
        [SerializeField] private GameObject _animationInputPanel;
        [SerializeField] private TMP_Dropdown _animationDropdown;
        [Space(4)]
        [SerializeField] private Button _inputActButton;
        [SerializeField] private Button _playButton;
        [SerializeField] private Button _quitButton;

        // Recording UI Element
        [Space(4)]
        [SerializeField] private GameObject _recordingPanel;
        [SerializeField] private TextMeshProUGUI _countdownText;

        /// <summary>
        /// _isSpawningCharacter below guards SpawnCharacter against a second spawn while an
        /// Addressables instantiation is still pending.
        /// </summary>
        [Space(8)]
        [SerializeField] bool _isSpawningCharacter;
        [SerializeField] GameObject _characterObject;
        /// <summary>
        /// Emotion carried across acts: only acts with IsInputEmotion replace it, so a later act
        /// without an emotion keeps the last one shown.
        /// </summary>
        [SerializeField] NewEmotion _currentCharacterEmotion;
        [SerializeField] private bool _isExecuting;
        /// <summary>
        /// True means play was pressed, not that acts are already running; the list starts only
        /// after a character arrives and the countdown ends.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            private set
            {
                _isExecuting = value;
                OnExecuteToggled?.Invoke();
            }
        }
        /// <summary>
        /// Lets Space abort a run; set once a character is in place and cleared by StopExecuting.
        /// </summary>
        [SerializeField] private bool _canBeStopped;

        // Act UI Progress
        [SerializeField] private bool _isActListRunning;
        /// <summary>
        /// _isActListRunning above is true from the end of the countdown until StopExecuting, and
        /// Update advances acts only while it is set. This flag being false tells Update to move to
        /// the next act on its next pass; true means the current act is still being polled.
        /// </summary>
        [SerializeField] private bool _isActProgressing;
        [SerializeField] private ActInputType _progressingActInputType;
        /// <summary>
        /// Index of the act being played; -1 before the first act, so Update's increment lands on
        /// 0.
        /// </summary>
        [SerializeField] int _progressingActIndex;
        [SerializeField] private float _currentDelayDuration;
        [SerializeField] private float _currentDelayTimer;
        /// <summary>
        /// Keeps Update from starting DelayEnding again on every frame while the end wait runs.
        /// </summary>
        [SerializeField] private bool _isDelayEnding;
        /// <summary>
        /// Seconds held after the last act before the run stops.
        /// </summary>
        [SerializeField] private float _endDelayDuration;

        /// <summary>
        /// Voice data is parsed before the dropdowns are filled, because the voice dropdown lists
        /// _voiceDatas; UI events are wired last, once that data exists.
        /// </summary>
        void Awake()
        {
            _isSpawningCharacter = false;
            IsExecuting = false;
            _isActListRunning = false;
            _isActProgressing = false;
            _canBeStopped = false;
            _progressingActIndex = -1;
            _currentCharacterEmotion = NewEmotion.Neutral;

            _voiceSettingDropdown.Enabled(true);
            _voiceSettingDropdown.Init();
            InitiateVoiceData();
            InitiateDropdownDatas();

            AssignUiEvent();
        }

        void Start()
        {
            // Starts with chat input selected and the emotion and animation panels off; the toggle
            // listeners added in Awake keep the panels and _inputType in step.
            _chatToggle.isOn = true;
            _emotionToggle.isOn = false;
            _animationToggle.isOn = false;

            _mainPanel.SetActive(true);
            _recordingPanel.SetActive(false);
            _isDelayEnding = false;
            // Disables play at startup, since no acts exist yet.
            HandleActListUpdated();
            ResetBackground();
        }

        void Update()
        {
            // Each frame does at most one step: starting an act takes that frame, and polling of
            // the act begins on the next.
            if (IsExecuting)
            {
                // Space stops a run only after a character has been assigned and _canBeStopped is
                // set.
                if (Input.GetKeyDown(KeyCode.Space) && _canBeStopped)
                {
                    StopExecuting();
                    return;
                }

                if (_isActListRunning)
                {
                    if (!_isActProgressing)
                    {
                        _progressingActIndex++;
                        // Past the last act, for example index 3 with three acts, the run ends
                        // after DelayEnding's wait instead of at once.
                        if (_progressingActIndex < 0 || _progressingActIndex >= _actDatas.Count)
                        {
                            if (_isDelayEnding)
                            {
                                return;
                            }
                            _isDelayEnding = true;

                            // Started by name so StopExecuting can stop it with StopCoroutine
                            // using the same name.
                            StartCoroutine("DelayEnding");
                            return;
                        }

                        _isActProgressing = true;
                        //progress doesnt need to wait end
                        HandleStartActProgress(_progressingActIndex);
                        return;
                    }

                    HandleCurrentActProgress();
                }
            }
        }

        /// <summary>
        /// Waits _endDelayDuration and then stops the run; StopExecuting already clears
        /// _isDelayEnding, so the last assignment repeats that.
        /// </summary>
        IEnumerator DelayEnding()
        {
            _isDelayEnding = true;
            yield return new WaitForSeconds(_endDelayDuration);
            StopExecuting();
            _isDelayEnding = false;
        }

        /// <summary>
        /// Ends a run whether it finished or was aborted: both named coroutines are stopped so
        /// neither can act after this call, then flags, references and panels return to their idle
        /// state.
        /// </summary>
        void StopExecuting()
        {
            StopCoroutine("DelayEnding");
            StopCoroutine("StartActRunDelay");
            _isDelayEnding = false;

            _countdownTimer = _countdownDuration;
            if (_characterEntity != null)
            {
                Debug.Log("TRYING TO STOP CHARACTERENTITY");
                // Stops and destroys the character's Animancer playable graph so its animation
                // halts.
                if (_characterEntity.TryGetComponent(out AnimancerComponent animancer))
                {
                    Debug.Log("FOUND ANIMANCER");
                    animancer.Playable.Stop();
                    animancer.Playable.DestroyGraph();
                }
            }

            IsExecuting = false;
            _canBeStopped = false;
            _isActListRunning = false;
            _isActProgressing = false;

            // Drops the references to the character without destroying its GameObject.
            _characterEntity = null;
            _characterObject = null;
            _isSpawningCharacter = false;

            _mainPanel.SetActive(true);
            _recordingPanel.SetActive(false);
        }

        /// <summary>
        /// Enables play when at least one act exists and a character data entry is selected; unlike
        /// HandleActListUpdated it does not check chat audio.
        /// </summary>
        void HandleExecutingRequirementCheck()
        {
            bool isCharacter = _currentCharacterData != null;

            _playButton.interactable = _actDatas.Count > 0 && isCharacter;
        }

        /// <summary>
        /// Starts one act: a chat act switches to Talking and plays its clip from the start, a
        /// delay act switches to Idle and loads the delay timer. The carried emotion is applied
        /// through ICharacterInternalTool and the blendshapes, and an act with an animation also
        /// plays its clip through BodyControl.
        /// </summary>
        void HandleStartActProgress(int actIndex)
        {
            ActData selectedActData = _actDatas[actIndex];
            NewAct characterAct = NewAct.Idle;
            switch (selectedActData.InputType)
            {
                case ActInputType.Chat:
                    characterAct = NewAct.Talking;
                    _characterEntity.audioSource.Stop();
                    _characterEntity.audioSource.clip = selectedActData.ChatAudio;
                    _characterEntity.audioSource.Play();
                    break;

                case ActInputType.Delay:
                    characterAct = NewAct.Idle;
                    _currentDelayDuration = selectedActData.DelayDuration;
                    _currentDelayTimer = _currentDelayDuration;
                    break;
            }
            if (selectedActData.IsInputEmotion)
            {
                _currentCharacterEmotion = selectedActData.CurrentEmotion;
            }

            // The character needs a component implementing ICharacterInternalTool for this call.
            _characterEntity.GetComponent<ICharacterInternalTool>().HandleEmotion(_currentCharacterEmotion, characterAct, false, true);
            if (_characterEntity.characterBlendshape != null)
            {
                _characterEntity.characterBlendshape.SetBlendshape(_currentCharacterEmotion);
            }

            if (selectedActData.IsInputAnimation)
            {
                ClipTransition inputAnimation = new ClipTransition();
                inputAnimation.Clip = selectedActData.CurrentAnimationClip;

                // The callback passed to PlayAnimation reapplies emotion and blendshapes; it reads
                // _currentCharacterEmotion when it runs, so a later act's emotion may be the one
                // applied.
                _characterEntity.BodyControl.PlayAnimation(inputAnimation, () =>
                {
                    _characterEntity.BodyControl.HandleEmotion(_currentCharacterEmotion, characterAct, false, true);
                    if (_characterEntity.characterBlendshape != null)
                    {
                        _characterEntity.characterBlendshape.SetBlendshape(_currentCharacterEmotion);
                    }
                });
            }

            _isActProgressing = true;
        }

        /// <summary>
        /// Polls the current act: a chat act ends when its audio source stops playing, a delay act
        /// when its timer drops below zero, for example a 2-second delay at 60 frames per second
        /// ends after about 120 frames. Clearing _isActProgressing lets Update pick the next act.
        /// </summary>
        void HandleCurrentActProgress()
        {
            switch (_actDatas[_progressingActIndex].InputType)
            {
                case ActInputType.Chat:
                    if (!_characterEntity.audioSource.isPlaying)
                    {
                        _isActProgressing = false;
                        return;
                    }
                    break;

                case ActInputType.Delay:
                    _currentDelayTimer -= Time.deltaTime;
                    if (_currentDelayTimer < 0)
                    {
                        _isActProgressing = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hooks every UI control to its handler; Awake calls it once, and a second call would add
        /// duplicate listeners.
        /// </summary>
        void AssignUiEvent()
        {
            //MAIN
            _voiceSettingDropdown.OnDropdownSelected = (val) =>
            {
                // Looks the voice up by display name; the index refers to _voiceDatas as built by
                // InitiateVoiceData.
                int voiceIndex = _voiceDatas.FindIndex(x => x.VoiceName == val);
                HandleVoiceChanged(voiceIndex);
            };

            _loadBackgroundButton?.onClick.AddListener(ExploreFileForImage);
            _resetBackgroundButton?.onClick?.AddListener(ResetBackground);
            for (var i = 0; i < _colorPresetBtns.Length; i++)
            {
                // Copies the loop index so each button's closure keeps its own preset;
                // _bgColorPresets needs at least as many entries as _colorPresetBtns.
                var presetIndex = i;
                _colorPresetBtns[presetIndex].onClick.AddListener(() => { ApplyPresetBackground(presetIndex); OnBgColorChanged?.Invoke(_bgColorPresets[presetIndex]); });
                _colorPresetBtns[presetIndex].image.color = _bgColorPresets[presetIndex];
            }

            //INPUT
            _playButton?.onClick.AddListener(StartExecute);
            _quitButton?.onClick.AddListener(QuitApp);

            _chatToggle?.onValueChanged.AddListener(isOn =>
            {
                _chatInputPanel.SetActive(isOn);
                // Only a toggle turning on changes _inputType, so turning one off never resets the
                // type.
                if (isOn) _inputType = ActInputType.Chat;
            });

            _delayToggle?.onValueChanged.AddListener(isOn =>
            {
                _delayInputPanel.SetActive(isOn);
                if (isOn) _inputType = ActInputType.Delay;
            });

            _emotionToggle?.onValueChanged.AddListener(isOn => { _emotionInputPanel.SetActive(isOn); _isInputEmotion = isOn; });
            _animationToggle?.onValueChanged.AddListener(isOn => { _animationInputPanel.SetActive(isOn); _isInputAnimation = isOn; });

            _inputActButton?.onClick.AddListener(InputAct);
        }

        void QuitApp()
        {
            Application.Quit();
        }

        /// <summary>
        /// Parses _voiceDataCsv into _voiceDatas, splitting lines on newline and fields on comma
        /// with no quoting. For example a row "code1,Voice One" becomes a voice named "Voice One"
        /// with code "code1".
        /// </summary>
        void InitiateVoiceData()
        {
            _voiceDatas.Clear();

            if (_voiceDataCsv == null)
            {
                Debug.LogError("CSV file not assigned.");
                return;
            }

            List<List<string>> listOfStringData = new List<List<string>>();

            string[] Lines = _voiceDataCsv.text.Split('\n');

            foreach (string line in Lines)
            {
                string[] values = line.Split(',');
                listOfStringData.Add(new List<string>(values));
            }

            // Drops the header row; Split always returns at least one element, so the list is
            // never empty here, and an empty CSV yields no voices.
            listOfStringData.RemoveAt(0);

            foreach (List<string> subList in listOfStringData)
            {
                // Skips lines with fewer than two fields, such as a trailing blank line.
                if (subList.Count < 2) continue;
                _voiceDatas.Add(new VoiceData(subList[1], subList[0]));
            }
        }

        /// <summary>
        /// Voice names go to the settings dropdown in _voiceDatas order; the emotion options are
        /// the enum names, so InputAct can parse the chosen text back with Enum.TryParse.
        /// </summary>
        void InitiateDropdownDatas()
        {
            if (_voiceSettingDropdown != null && _voiceDatas != null)
            {
                List<string> voiceNames = new List<string>();

                foreach (var voice in _voiceDatas)
                {
                    voiceNames.Add(voice.VoiceName);
                }
                _voiceSettingDropdown.SetValues(voiceNames.ToArray());
            }

            // Emotion Dropdown
            if (_emotionDropdown != null)
            {
                _emotionDropdown.options.Clear();
                foreach (NewEmotion emotion in Enum.GetValues(typeof(NewEmotion)))
                {
                    _emotionDropdown.options.Add(new TMP_Dropdown.OptionData(emotion.ToString()));
                }
            }
        }

        /// <summary>
        /// Only sets IsExecuting, after checking the act list again; the countdown and acts start
        /// later, when a character is assigned.
        /// </summary>
        void StartExecute()
        {
            Debug.Log("StartExecute");
            if (IsExecuting) return;

            if (!CanStartExecute())
            {
                return;
            }

            // Silences any preview audio before recording.
            _editorAudioSource?.Stop();
            IsExecuting = true;
        }

        #region External Access

        /// <summary>
        /// Adopts a character created elsewhere, places it under the spawn point's parent, shows
        /// the carried emotion in Idle and starts the run countdown if play has been pressed.
        /// </summary>
        public void AssignExternalCharacterModel(GameObject externalCharaModel)
        {
            Debug.Log("AssignExternalCharacterModel");

            _characterObject = externalCharaModel;

            if (_characterObject.TryGetComponent(out CharacterEntity character))
            {
                _characterEntity = character;
                _characterEntity.GetSelf();
            }
            _characterObject.transform.parent = _spawnPoint.parent;
            _characterEntity.GetComponent<ICharacterInternalTool>().HandleEmotion(_currentCharacterEmotion, NewAct.Idle, false, true);

            _canBeStopped = true;
            // Does nothing unless IsExecuting is true and no act list is running yet.
            InitiateActRun();
        }

        #endregion External Access

        #region Character Spawn

        /// <summary>
        /// True only when at least one act exists and every chat act has its clip; delay acts need
        /// nothing.
        /// </summary>
        public bool CanStartExecute()
        {
            if (_actDatas.Count > 0)
            {
                foreach (var actData in _actDatas)
                {
                    if (actData.InputType == ActInputType.Chat)
                    {
                        if (actData.ChatAudio == null)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        //USE THIS IF CHARACTER NOT CHANGED
        void SpawnCharacter()
        {
            // Spawns the character chosen in _characterDropdown at the spawn point. The
            // Addressables path finishes in HandleCharacterSpawned and the local path finishes
            // inline; both then process the character and try to start the run.
            if (_isSpawningCharacter) return;

            _isSpawningCharacter = true;
            Debug.Log("SpawnCharacter");

            int characterIndex = _characterDropdown.value;
            // The dropdown index must be valid for _characterDatas; the null check below only
            // catches an empty slot in the list.
            _currentCharacterData = _characterDatas[characterIndex];

            if (_currentCharacterData == null)
            {
                Debug.LogError($"Cannot Find Character with index {characterIndex}");
                _isSpawningCharacter = false;
                return;
            }

            if (_useAddressable)
            {
                // No parent is given here; ProcessSpawnedCharacter sets it afterwards.
                Addressables.InstantiateAsync(_currentCharacterData.spawnedPrefab, _spawnPoint.position, _spawnPoint.rotation, null, true).Completed += HandleCharacterSpawned;
            }
            else
            {
                _characterObject = Instantiate(_currentCharacterData.prefabLocal, _spawnPoint.position, _spawnPoint.rotation);
                ProcessSpawnedCharacter(_characterObject);
                _isSpawningCharacter = false;
                InitiateActRun();
            }
        }

        /// <summary>
        /// Completion callback of the Addressables instantiation; the spawning guard is cleared
        /// only after the character has been processed.
        /// </summary>
        void HandleCharacterSpawned(AsyncOperationHandle<GameObject> operationObject)
        {
            Debug.Log("HandlerCharacterSpawned");
            _characterObject = operationObject.Result;
            ProcessSpawnedCharacter(_characterObject);
            _isSpawningCharacter = false;
            InitiateActRun();
        }

        /// <summary>
        /// Equips the character data's non-null wearables, sets the camera target, and applies the
        /// character's volume profile and URP settings, falling back to no profile and
        /// _defaultPipelineAsset.
        /// </summary>
        void ProcessSpawnedCharacter(GameObject spawnedCharacter)
        {
            Debug.Log("ProcessSpawnedCharacter");
            if (spawnedCharacter.TryGetComponent(out CharacterEntity character))
            {
                _characterEntity = character;
                foreach (var item in _currentCharacterData.wearables)
                {
                    if (item)
                        _characterEntity.dresser.Equip(item);
                }
                _characterEntity.SetCameraTarget(_spawnPoint);
            }

            spawnedCharacter.transform.parent = _spawnPoint.parent;

            //Character Rendering Setting
            if (_globalVolume != null)
            {
                if (_currentCharacterData.volumeProfile != null)
                {
                    _globalVolume.profile = _currentCharacterData.volumeProfile;
                }
                else
                {
                    // Without a character profile the volume is cleared rather than keeping the
                    // previous character's profile.
                    _globalVolume.profile = null;
                }
            }

            if (_currentCharacterData.pipelineAsset != null)
            {
                TryCopyURP(_currentCharacterData.pipelineAsset);
            }
            else
            {
                TryCopyURP(_defaultPipelineAsset);
            }

            //set emotion to neutral on initial
            _characterEntity.BodyControl.HandleEmotion(NewEmotion.Neutral, NewAct.Idle, false, true);
            _canBeStopped = true;
        }

        /// <summary>
        /// Uses one index for both _characterDatas and _characterAnimDatas, so the two lists must
        /// stay in the same order. Existing acts are cleared, since they were built with the
        /// previous character's animation data.
        /// </summary>
        void HandleCharacterChanged(int index)
        {
            _currentCharacterData = _characterDatas[index];
            ClearActDatas();
            UpdateAnimationDropdown(index);
        }

        /// <summary>
        /// Finds animation data by character name and points every existing act at it; an unknown
        /// name leaves everything unchanged. Unlike HandleCharacterChanged it keeps the act list.
        /// </summary>
        public void ChangeExternalCharacter(string characterName)
        {
            Debug.Log("ChangeExternalCharacter: " + characterName);
            var animData = _characterAnimDatas.Find(data => data.CharacterName == characterName);
            if (animData != null)
            {
                Debug.Log("ChangeExternalCharacter FIND " + characterName);
                _currentCharacterAnimationData = animData;
                foreach (var act in _actDatas)
                {
                    act.UpdateCharaAnimData(_currentCharacterAnimationData);
                }
            }
        }

        /// <summary>
        /// Changing voice regenerates audio for every act, which clears each chat act's clip until
        /// the new one arrives.
        /// </summary>
        void HandleVoiceChanged(int index)
        {
            _currentVoiceData = _voiceDatas[index];
            RegenerateAllActAudio();
        }

        /// <summary>
        /// Fills the animation dropdown with clip names in CharacterAnimations order, so the
        /// dropdown index InputAct reads maps straight to a clip index.
        /// </summary>
        void UpdateAnimationDropdown(int index)
        {
            _animationDropdown.ClearOptions();
            _currentCharacterAnimationData = _characterAnimDatas[index];

            foreach (var anim in _currentCharacterAnimationData.CharacterAnimations)
            {
                _animationDropdown.options.Add(new TMP_Dropdown.OptionData(anim.name));
            }

            if (_animationDropdown.options.Count > 0)
            {
                // Selects the first clip when any exist.
                _animationDropdown.value = 0;
            }
        }

        #endregion Character Spawn

        #region Progress Changing

        void InitiateActRun()
        {
            if (_isActListRunning || !IsExecuting) return;

            StartCoroutine("StartActRunDelay");
        }

        /// <summary>
        /// Shows the recording panel with a countdown (2.3 seconds left shows "3"), hides it, waits
        /// 1.5 seconds, then resets the index to -1 and sets _isActListRunning so Update begins at
        /// act 0.
        /// </summary>
        IEnumerator StartActRunDelay()
        {
            _mainPanel.SetActive(false);
            _recordingPanel.SetActive(true);

            _countdownText.gameObject.SetActive(true);
            _countdownTimer = _countdownDuration;
            while (_countdownTimer > 0)
            {
                float deltaTime = Time.deltaTime;
                yield return new WaitForSeconds(deltaTime);
                _countdownTimer -= deltaTime;
                _countdownText.text = Mathf.CeilToInt(_countdownTimer).ToString();
            }

            _countdownText.gameObject.SetActive(false);
            _recordingPanel.SetActive(false);
            yield return new WaitForSeconds(1.5f);

            _isActProgressing = false;
            _progressingActIndex = -1;
            _isActListRunning = true;
        }

        #endregion Progress Changing

        #region Acts

        /// <summary>
        /// Instantiates a row under _actDataUiParent and hands it the act plus callbacks for
        /// removal, preview and audio regeneration; returns null when the prefab has no
        /// ActDataUiController.
        /// </summary>
        ActDataUiController GenerateActUi(ActData actData)
        {
            ActDataUiController generatedAct = null;

            if (Instantiate(_actDataUiPrefab, _actDataUiParent).TryGetComponent(out generatedAct))
            {
                generatedAct.Initiate(actData, RemoveAct, PlayPreviewAudio, GenerateChatAudioClip);
            }
            else
            {
                Debug.LogError("CANNOT FIND ACTDATAUICONTROLLER");
            }
            return generatedAct;
        }

        void PlayPreviewAudio(AudioClip audioClip)
        {
            OnAudioPreviewed?.Invoke(audioClip);
        }

        /// <summary>
        /// Builds an act from the input panel. Chat needs non-empty text and delay needs non-empty
        /// number text, otherwise nothing is added; values the chosen type does not use stay null
        /// or -1.
        /// </summary>
        void InputAct()
        {
            string chatString = null;
            float delayTime = -1;
            NewEmotion emotion = NewEmotion.Neutral;
            int animationIndex = -1;

            switch (_inputType)
            {
                case ActInputType.Chat:

                    if (_chatInputField.text == null || _chatInputField.text == "")
                    {
                        return;
                    }
                    else
                    {
                        chatString = _chatInputField.text;
                        break;
                    }

                case ActInputType.Delay:
                    if (_delayInputField.text == null || _delayInputField.text == "")
                    {
                        return;
                    }
                    else
                    {
                        // Invariant culture makes "1.5" parse as one and a half seconds under any
                        // system locale.
                        delayTime = float.Parse(_delayInputField.text, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    }
            }

            if (_isInputEmotion)
            {
                // The option text comes from the enum names, so this parse matches the selected
                // option.
                Enum.TryParse(_emotionDropdown.options[_emotionDropdown.value].text, out emotion);
            }

            if (_isInputAnimation)
            {
                // Only an index inside the current character's clip list is kept; otherwise the
                // act gets no animation.
                if (_currentCharacterAnimationData != null && _animationDropdown.value >= 0 && _animationDropdown.value < _currentCharacterAnimationData.CharacterAnimations.Count)
                {
                    animationIndex = _animationDropdown.value;
                }
            }

            ActData generatedActData = new ActData(_inputType, chatString, delayTime, _currentCharacterAnimationData);
            generatedActData.IsInputEmotion = _isInputEmotion;
            // The emotion is stored as its position in the act's EmotionList.
            generatedActData.SetCurrentEmotion(Array.IndexOf(generatedActData.EmotionList, emotion));
            // The subscription re-checks the play button whenever this act's audio changes, for
            // example when text-to-speech finishes.
            generatedActData.ChatAudioUpdated += HandleActListUpdated;
            _actDatas.Add(generatedActData);

            // Audio is requested before the row exists; the request completes asynchronously.
            GenerateChatAudioClip(generatedActData);
            ActDataUiController generatedDataUiController = GenerateActUi(generatedActData);
            _actDataUiControllers.Add(generatedDataUiController);
            // Set after the row is made, since the row starts its act on the first animation.
            if (animationIndex >= 0)
            {
                generatedActData.IsInputAnimation = true;
                generatedActData.SetCurrentAnimation(animationIndex);
            }

            // Re-evaluates the play button for the longer list.
            HandleActListUpdated();
        }

        /// <summary>
        /// Unsubscribes before removing, so a removed act's later audio updates no longer touch the
        /// play button, then destroys its row.
        /// </summary>
        void RemoveAct(ActData actData)
        {
            if (_actDatas.Contains(actData))
            {
                actData.ChatAudioUpdated -= HandleActListUpdated;
                _actDatas.Remove(actData);
            }

            ActDataUiController itemToRemove = _actDataUiControllers.Find(match => match.ActData == actData);
            if (itemToRemove != null)
            {
                _actDataUiControllers.Remove(itemToRemove);
                Destroy(itemToRemove.gameObject);
            }
            HandleActListUpdated();
        }

        /// <summary>
        /// Unsubscribes and removes every act and destroys every row, which leaves play disabled.
        /// </summary>
        void ClearActDatas()
        {
            foreach (var actData in _actDatas)
            {
                actData.ChatAudioUpdated -= HandleActListUpdated;
            }
            _actDatas.Clear();

            foreach (var actUi in _actDataUiControllers)
            {
                Destroy(actUi.gameObject);
            }
            _actDataUiControllers.Clear();

            HandleActListUpdated();
        }

        /// <summary>
        /// Makes play interactable when the list is non-empty and every chat act has audio; for
        /// example a delay act plus a chat act still waiting for audio leaves it disabled.
        /// </summary>
        void HandleActListUpdated()
        {
            if (_actDatas.Count > 0)
            {
                foreach (var actData in _actDatas)
                {
                    if (actData.InputType == ActInputType.Chat)
                    {
                        if (actData.ChatAudio == null)
                        {
                            _playButton.interactable = false;
                            return;
                        }
                    }
                }
                _playButton.interactable = true;
                return;
            }

            _playButton.interactable = false;
        }

        void InitiateImageFileExplorer()
        {
        }

        /// <summary>
        /// Clears a chat act's clip, awaits text-to-speech for its text with the current voice
        /// code, and stores a non-null result; with a null result the act keeps failing
        /// CanStartExecute. Being async void, callers cannot await it, so several requests may be
        /// in flight at once.
        /// </summary>
        async void GenerateChatAudioClip(ActData actData)
        {
            if (_editorAudioSource != null)
            {
                _editorAudioSource.Stop();
            }
            if (actData.InputType == ActInputType.Chat)
            {
                actData.ChatAudio = null;
                // Needs _currentVoiceData to be set.
                var result = await new TTSManager().SpeechifyNew(actData.ChatString, _currentVoiceData.VoiceCode);
                if (result != null)
                {
                    actData.ChatAudio = result;
                    Debug.Log($"Audio Generated for index{_actDatas.IndexOf(actData)}");
                }
            }
        }

        /// <summary>
        /// Starts one request per act without waiting; non-chat acts return at once.
        /// </summary>
        void RegenerateAllActAudio()
        {
            foreach (var actData in _actDatas)
            {
                GenerateChatAudioClip(actData);
            }
        }

        /// <summary>
        /// Copies shadow settings and the renderer list from the given asset into the pipeline
        /// asset currently in use, changing that active asset in place; logs an error when either
        /// asset is missing or the active pipeline is not URP.
        /// </summary>
        public void TryCopyURP(UniversalRenderPipelineAsset character)
        {
            var currentPipeline = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

            if (currentPipeline != null && character != null)
            {
                // Copy shadow settings
                CopyShadowSettings(currentPipeline, character);

                // Copy renderer data using reflection
                CopyRendererList(currentPipeline, character);
            }
            else
            {
                Debug.LogError("Active or character pipeline asset is null or not a URP asset!");
            }
        }

        /// <summary>
        /// Public shadow values are assigned directly; soft shadows and dynamic batching are
        /// written by private field name through SetField, where a name that is not found only logs
        /// a warning.
        /// </summary>
        void CopyShadowSettings(UniversalRenderPipelineAsset target, UniversalRenderPipelineAsset source)
        {
            // Copy standard public fields
            target.shadowDistance = source.shadowDistance;
            target.shadowCascadeCount = source.shadowCascadeCount;
            target.shadowDepthBias = source.shadowDepthBias;
            target.shadowNormalBias = source.shadowNormalBias;

            // Copy private fields using reflection
            SetField(target, "m_SupportsSoftShadows", source.supportsSoftShadows);
            SetField(target, "m_SupportsDynamicBatching", source.supportsDynamicBatching);
        }

        /// <summary>
        /// Reads the private renderer data list of the source through reflection and assigns it to
        /// the target; when the field lookup fails, only an error is logged.
        /// </summary>
        void CopyRendererList(UniversalRenderPipelineAsset target, UniversalRenderPipelineAsset source)
        {
            // Get the private field that stores the renderer data list
            FieldInfo rendererListField = typeof(UniversalRenderPipelineAsset)
                .GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Instance);

            // The new array holds the same renderer data assets, so both pipeline assets then
            // share them; an empty source list leaves the target's list unchanged.
            if (rendererListField != null)
            {
                ScriptableRendererData[] sourceRendererData = rendererListField.GetValue(source) as ScriptableRendererData[];

                if (sourceRendererData != null && sourceRendererData.Length > 0)
                {
                    // Create a new array to hold the copied renderer data
                    ScriptableRendererData[] copiedData = new ScriptableRendererData[sourceRendererData.Length];

                    // Copy each renderer data (creating shallow copy)
                    for (int i = 0; i < sourceRendererData.Length; i++)
                    {
                        // Create a shallow copy - reference the same asset
                        copiedData[i] = sourceRendererData[i];
                    }

                    // Set the new renderer data array
                    rendererListField.SetValue(target, copiedData);
                }
                else
                {
                    Debug.LogWarning("Source renderer data list is null or empty.");
                }
            }
            else
            {
                Debug.LogError("Renderer data list field not found in UniversalRenderPipelineAsset.");
            }
        }

        /// <summary>
        /// Looks the field up on the runtime type of obj, among non-public instance fields only.
        /// </summary>
        void SetField(object obj, string fieldName, object value)
        {
            FieldInfo fieldInfo = obj.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo != null)
            {
                fieldInfo.SetValue(obj, value);
            }
            else
            {
                Debug.LogWarning($"Field '{fieldName}' not found on {obj.GetType().Name}");
            }
        }

        #endregion Acts

        #region Background

        /// <summary>
        /// Restores the default colour and removes any loaded image.
        /// </summary>
        void ResetBackground()
        {
            _backgroundImage.sprite = null;
            _backgroundImage.color = _defaultBackgroundColor;
        }

        void ApplyPresetBackground(int index)
        {
            _backgroundImage.sprite = null;
            _backgroundImage.color = _bgColorPresets[index];
        }

        /// <summary>
        /// A white colour keeps the sprite untinted, since Image multiplies its colour with the
        /// sprite.
        /// </summary>
        void SetBackgroundSprite(Sprite sprite)
        {
            _backgroundImage.color = Color.white;
            _backgroundImage.sprite = sprite;
        }

        //BROWSE FILE
        public void ExploreFileForImage()
        {
            // Opens a single-file dialog with no extension filter; the chosen paths arrive in the
            // callback.
            StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", "", false, (string[] paths) => {
                LoadImage(paths);
            });
        }

        /// <summary>
        /// Uses the first path only; an empty array leaves the background unchanged. The sprite
        /// spans the whole texture with a centred pivot.
        /// </summary>
        void LoadImage(string[] filePaths)
        {
            if (filePaths.Length > 0)
            {
                byte[] imageBytes = System.IO.File.ReadAllBytes(filePaths[0]);

                // 텍스처로 변환 후 확인
                Texture2D texture = new Texture2D(2, 2); // 빈 텍스처 생성 (크기는 나중에 덮어씌워짐)
                texture.LoadImage(imageBytes); // 바이너리 데이터를 텍스처로 로드

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                if (sprite != null)
                {
                    SetBackgroundSprite(sprite);
                }
                else
                {
                    Debug.Log("SPRITE IS NULL");
                }
            }
        }

        #endregion

        /// <summary>
        /// Pairs the display name shown in the voice dropdown with the code sent to text-to-speech.
        /// </summary>
        [Serializable]
        private class VoiceData
        {
            public string VoiceName;
            public string VoiceCode;

            public VoiceData(string voiceName, string voiceCode)
            {
                VoiceName = voiceName;
                VoiceCode = voiceCode;
            }
        }
    }
}
