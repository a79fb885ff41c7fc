/*
 * Decodes base64 PCM audio into normalized float samples and wraps them in a non-streaming Unity
 * AudioClip. The samples are either 16-bit signed integers or 32-bit floats.
 */
using System;
using UnityEngine;

namespace SolriBex.Shared
{
    public static class AudioUtilities
    {
        public static AudioClip CreateAudioClipFromPCMBase64(string pcmBase64, int sampleRate = 44100,  int channels = 1, bool is16Bit = true)
        {
            byte[] pcmBytes = Convert.FromBase64String(pcmBase64);

            float[] samples;

            if (is16Bit)
            {
                // Integer division drops a trailing odd byte. Each sample is read in the
                // platform's byte order.
                int sampleCount = pcmBytes.Length / 2;
                samples = new float[sampleCount];

                for (int i = 0; i < sampleCount; i++)
                {
                    short sample = BitConverter.ToInt16(pcmBytes, i * 2);
                    // Dividing by 32768 maps -32768..32767 into -1..just under 1. For example,
                    // 16384 becomes 0.5.
                    samples[i] = sample / 32768f;
                }
            }
            else
            {
                int sampleCount = pcmBytes.Length / 4;
                samples = new float[sampleCount];

                for (int i = 0; i < sampleCount; i++)
                {
                    samples[i] = BitConverter.ToSingle(pcmBytes, i * 4);
                }
            }

            // Converts the interleaved sample count into frames per channel. For example, 8 bytes
            // of 16-bit stereo give 4 samples and 2 frames.
            int totalSamples = samples.Length / channels;

            AudioClip clip = AudioClip.Create("PCMClip", totalSamples, channels, sampleRate, false);
            clip.SetData(samples, 0);

            return clip;
        }
    }
}
