/*
 * Plays a base64 PCM buffer set in the inspector: Test gets or adds an AudioSource, builds a clip
 * through AudioUtilities.CreateAudioClipFromPCMBase64 using sampleRate, channels and is16Bit, and
 * plays it.
 */
using SolriBex.Shared;
using UnityEngine;

public class PCMTester : MonoBehaviour
{
    [TextArea(3, 10)]
    public string pcmBase64;
    public int sampleRate = 44100;
    public int channels = 1;
    public bool is16Bit = true;

    AudioSource audioSource;
    void Test()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        var clip = AudioUtilities.CreateAudioClipFromPCMBase64(pcmBase64, sampleRate, channels, is16Bit);
        audioSource.clip = clip;
        audioSource.Play();
    }
}
