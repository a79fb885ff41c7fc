/*
 * Holds the configuration of one act step, which is either a chat line with its generated audio
 * clip or a delay, plus an optional emotion and an optional animation clip. Listeners subscribe to
 * ChatAudioUpdated and CharacterAnimDataUpdated to refresh when the audio clip or the animation
 * data set is replaced. A UI picks the emotion and the animation by index, and those indexes are
 * resolved against EmotionList and CharacterAnimData.CharacterAnimations.
 */
using System;
using System.Linq;
using UnityEngine;

namespace InternalTool
{
    [Serializable]
    public class ActData
    {
        // Event Action
        public delegate void ActDataVoidEvent();
        /// <summary>
        /// Raised on every assignment to ChatAudio, including null or the same clip.
        /// </summary>
        public event ActDataVoidEvent ChatAudioUpdated;
        /// <summary>
        /// Raised only by UpdateCharaAnimData.
        /// </summary>
        public event ActDataVoidEvent CharacterAnimDataUpdated;
        
        // input configuration
        [SerializeField] private ActInputType _inputType;
        [SerializeField] private string _chatString;
        [SerializeField] private AudioClip _chatAudio;
        public ActInputType InputType => _inputType;
        public string ChatString => _chatString;
        public AudioClip ChatAudio {
            get => _chatAudio;
            set
            {
                _chatAudio = value;
                ChatAudioUpdated?.Invoke();
            }
        }

        /// <summary>
        /// The constructor always replaces this -1 with its argument.
        /// </summary>
        [SerializeField] private float _delayDuration = -1f;
        public float DelayDuration => _delayDuration;
        
        // emotion configuration
        [SerializeField] private bool _isInputEmotion;
        /// <summary>
        /// Private and without SerializeField, so Unity does not serialize it; it is filled only by
        /// the constructor, and SetCurrentEmotion does nothing while it is null.
        /// </summary>
        private NewEmotion[] _emotionList;
        [SerializeField] private NewEmotion _currentEmotion;
        public bool IsInputEmotion
        {
            get => _isInputEmotion;
            set => _isInputEmotion = value;
        }
        public NewEmotion[] EmotionList => _emotionList;
        public NewEmotion CurrentEmotion => _currentEmotion;
        
        // animation configuration
        [SerializeField] private bool _isInputAnimaation;
        [SerializeField] private CharacterAnimationData _characterAnimData;
        [SerializeField] private AnimationClip _currentAnimation;
        public bool IsInputAnimation
        {
            get => _isInputAnimaation;
            set => _isInputAnimaation = value;
        }
        public CharacterAnimationData CharacterAnimData => _characterAnimData;
        public AnimationClip CurrentAnimationClip => _currentAnimation;

        // Constructor
        public ActData(ActInputType inputType, string chatString, float delayDuration, CharacterAnimationData characterAnimData)
        {
            _isInputEmotion = false;
            _isInputEmotion = false;
            
            _inputType = inputType;
            _chatString = chatString;
            _delayDuration = delayDuration;
            _characterAnimData = characterAnimData;

            _currentAnimation = null;
            // Enum.GetValues orders the values by their underlying number, and this order is the
            // index space that SetCurrentEmotion uses.
            _emotionList = Enum.GetValues(typeof(NewEmotion)) as NewEmotion[];
        }

        // UpdateCharaAnim
        public void UpdateCharaAnimData(CharacterAnimationData characterAnimData)
        {
            _characterAnimData = characterAnimData;
            // Cleared because the previous clip may not belong to the new animation set; listeners
            // are notified afterwards so they can rebuild their choices.
            _currentAnimation = null;
            CharacterAnimDataUpdated?.Invoke();
        }

        // Function Called From UI
        public void SetCurrentEmotion(int emotionIndex)
        {
            if (_emotionList == null) { return; }
            // An index outside the array gives the enum's zero value instead of throwing, e.g.
            // index 9 with five emotions selects (NewEmotion)0.
            _currentEmotion = _emotionList.ElementAtOrDefault(emotionIndex);
        }

        public void SetCurrentAnimation(int animIndex)
        {
            if (_characterAnimData == null) { return; }
            // An index outside CharacterAnimations yields null, which leaves no animation
            // selected.
            _currentAnimation = _characterAnimData.CharacterAnimations.ElementAtOrDefault(animIndex);
        }
    }
}
