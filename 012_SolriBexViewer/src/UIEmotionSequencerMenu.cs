/*
 * Builds a list of timed emotion steps from a prefab and plays them in order. It reports each
 * step's emotion name through OnPlaySequencer and shows elapsed time on a slider and a label. Play
 * starts a coroutine that handles one step, waits for its duration, advances _internalCounter and
 * then starts itself again. When the counter passes the last step, StopSequence resets the state.
 * Adding and removing steps is blocked while playing, and SetEnumsValue must be called before
 * adding steps so that new templates receive the emotion list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIEmotionSequencerMenu : MonoBehaviour
    {
        [SerializeField] private UIEmotionMenu _emotionMenu;
        [SerializeField] private Button _addTemplateBtn;
        [SerializeField] private Button _minusTemplateBtn;
        [SerializeField] private Button _playBtn;
        [SerializeField] private Button _stopBtn;
        [SerializeField] private GameObject _placeholderEmptyList;
        [SerializeField] private GameObject _templatePrefab;
        [SerializeField] private Transform _templateParent;
        [SerializeField] private TMP_Text _status;
        [SerializeField] private Slider _timeline;
        [SerializeField] private TMP_Text _timelineText;

        private List<UIEmotionSequencerTemplate> _listOfTemplate = new List<UIEmotionSequencerTemplate>();
        private string[] _emotionNames;

        /// <summary>
        /// Index of the step being played. It persists between coroutine runs, and only
        /// StopSequence resets it to zero.
        /// </summary>
        private int _internalCounter;

        public Action<string> OnPlaySequencer;

        private bool _isPlaying;
        
        /// <summary>
        /// Seconds elapsed in the current step. It is reset when each step starts, so the timeline
        /// runs from zero up to that step's duration.
        /// </summary>
        private float _timerCounter;

        void Awake()
        {
            _addTemplateBtn.onClick.AddListener(AddTemplate);
            _minusTemplateBtn.onClick.AddListener(RemoveTemplate);
            _playBtn.onClick.AddListener(() => StartCoroutine(PlaySequence()));
            _stopBtn.onClick.AddListener(StopSequence);

            SetPlayBtnState(true);
        }

        private void LateUpdate()
        {
            if(!_isPlaying) return;

            _timerCounter += Time.deltaTime;
            
            _timeline.value = _timerCounter;
            _timelineText.SetText(_timerCounter.ToString("F2"));
        }

        public void SetEnumsValue(string[] values)
        {
            _emotionNames = values;
        }

        private void AddTemplate()
        {
            if(_isPlaying) return;
            
            var template = Instantiate(_templatePrefab, _templateParent);
            var templateComponent = template.GetComponent<UIEmotionSequencerTemplate>();
            // populate the values
            templateComponent.PopulateEmotionList(_emotionNames);
            // Steps are numbered from one, so with two templates already present the new one is
            // labeled 3.
            templateComponent.SetNameIndex((_listOfTemplate.Count + 1).ToString());
            _listOfTemplate.Add(template.GetComponent<UIEmotionSequencerTemplate>());
                        
            _placeholderEmptyList.SetActive(false);
        }

        private void RemoveTemplate()
        {
            if(_isPlaying) return;
            
            if (_listOfTemplate.Count <= 0)
                return;
                        
            // Only the last template can be removed. Its GameObject is destroyed and its list
            // entry dropped, so the list and the hierarchy stay in step.
            Destroy(_listOfTemplate[^1].gameObject);
            _listOfTemplate.RemoveAt(_listOfTemplate.Count -1);
            
            if(_listOfTemplate.Count <= 0)
                _placeholderEmptyList.SetActive(true);
        }

        private IEnumerator PlaySequence()
        {
            if (_listOfTemplate.Count <= 0)
                yield break;

            // Running past the last step ends playback. With three steps, the fourth run sees
            // counter 3 and calls StopSequence, which also resets the counter for the next play.
            if (_internalCounter >= _listOfTemplate.Count)
            {
                StopSequence();
                yield break;
            }

            _timerCounter = 0;
            _isPlaying = true;
            SetPlayBtnState(false);
            OnPlaySequencer?.Invoke(_listOfTemplate[_internalCounter].GetEmotionName());
            _status.SetText("Playing:  " + _listOfTemplate[_internalCounter].GetEmotionName());
            _timeline.maxValue = _listOfTemplate[_internalCounter].GetEmotionTime();
            // The step's duration sets both the timeline maximum and the wait; for example, a 0.5
            // second step waits 0.5 seconds before the counter moves on.
            yield return new WaitForSeconds(_listOfTemplate[_internalCounter].GetEmotionTime());
            _internalCounter++;
            // Each step starts a fresh coroutine instead of looping, so StopAllCoroutines in
            // StopSequence halts whichever step is waiting.
            StartCoroutine(PlaySequence());
        }

        private void StopSequence()
        {
            _isPlaying = false;
            _status.SetText("Done Playing");
            _internalCounter = 0;
            SetPlayBtnState(true);
            StopAllCoroutines();
        }

        private void SetPlayBtnState(bool state)
        {
            _playBtn.gameObject.SetActive(state);
            _stopBtn.gameObject.SetActive(!state);
        }
    }
}
