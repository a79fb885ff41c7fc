/*
 * Speeds up playback of one audio source through its pitch and writes the reciprocal to the
 * mixer's exposed PitchShift parameter; Start takes the mixer from the source's output group, then
 * resets to normal speed.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace SolriBex.Dojo
{
    public class AudioMixController : MonoBehaviour
    {
        [SerializeField]
        public AudioSource _targetAudioSource;

        [SerializeField]
        private AudioMixer _targetAudioMixer;

        void Start()
        {
            if (_targetAudioSource != null)
            {
                _targetAudioMixer = _targetAudioSource.outputAudioMixerGroup.audioMixer;
            }
            AdjustAudioSpeed(0f);
        }

        public void AdjustAudioSpeed(float speedIncrease)
        {
            if (_targetAudioSource != null && _targetAudioMixer != null)
            {
                _targetAudioSource.pitch = 1.0f + speedIncrease;
                // With speedIncrease 0.5, pitch becomes 1.5 and PitchShift 1/1.5, about 0.667.
                _targetAudioMixer.SetFloat("PitchShift", 1 / (1.0f + speedIncrease));
            }
        }
    }
}
