/*
 * Previews audio clips on the AudioSource of the CharacterEntity on AssetBuilder's current body
 * model. The source is looked up lazily on the first PlayAudioClip and cached from then on. Pause,
 * stop, pitch and volume calls do nothing until a clip has been played once.
 */
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class LipsyncPreviewManager : MonoBehaviour
    {
        private AudioSource source;
        private AssetBuilder assetBuilder;
        private void Start()
        {
            assetBuilder = GetComponent<AssetBuilder>();
            
        }

        public void PlayAudioClip(AudioClip clip)
        {
            // The lookup happens only while the cache is empty, so a later body model keeps using
            // the first model's source until that one is destroyed.
            if (source == null)
            {
                source = assetBuilder.CurrentBodyModel.GetComponent<CharacterEntity>().audioSource;
            }
            // Re-enables a disabled source, since a disabled AudioSource would not play.
            if (!source.isActiveAndEnabled)
            {
                source.enabled = true;
            }
            // Stops the current clip only when switching to a different one.
            if (source.clip != clip)
            {
                source.Stop();
            }
            source.clip = clip;
            source.Play();
            Debug.LogWarning("PlayAudio!");
        }

        public void PauseAudioClip()
        {
            if (source == null)
            {
                return;
            }
            source.Pause();
        }

        public void StopAudioClip()
        {
            if (source == null)
            {
                return;
            }
            source.Stop();
        }

        public void ChangePitchAudioClip(float value)
        {
            if (source == null)
            {
                return;
            }
            source.pitch = value;
        }

        public void ChangeVolumeAudioClip(float value)
        {
            if (source == null)
            {
                return;
            }
            source.volume = value;
        }
    }
}
