using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Sirenix.Serialization;
using SolriBex.Dojo;

namespace SolriBex.Dojo
{
    /// <summary>
    /// Plays PCM16 audio that arrives in Base64 chunks, either by feeding a looping streamed clip
    /// sample by sample or by queuing one clip per chunk.
    /// </summary>
    public class PCMStreamingSession
    {
        public enum Mode
        {
            Streaming,  // existing sample-based approach (low latency but risk partial hearing)
            Playback    // chunk-queued approach (reliable full clip)
        }

        public AudioClip clip; // For streaming mode
        public AudioSource source;
        public Queue<float> sampleQueue = new Queue<float>();

        // For playback mode:
        public Queue<AudioClip> clipQueue = new Queue<AudioClip>();

        public bool isStreaming = true;

        private bool isEndOfStream = false;
        private int sampleRate;
        private int channels;
        private int bufferLength;
        private Mode mode;

        private MonoBehaviour coroutineRunner;
        private Coroutine playbackCoroutine;

        public PCMStreamingSession(int sampleRate, int channels, int bufferLength,
                                   AudioSource source, MonoBehaviour runner,
                                   Mode mode = Mode.Streaming)
        {
            this.sampleRate = sampleRate;
            this.channels = channels;
            this.bufferLength = bufferLength;
            this.source = source;
            this.mode = mode;
            this.coroutineRunner = runner;

            if (mode == Mode.Streaming)
            {
                // Full-length clip, looping, reading samples
                clip = AudioClip.Create("StreamingClip", bufferLength, channels, sampleRate, true, OnAudioRead);
                source.clip = clip;
                source.loop = true;
                source.Play();
            }
            else if (mode == Mode.Playback)
            {
                // Start the coroutine that checks clipQueue
                playbackCoroutine = coroutineRunner.StartCoroutine(ChunkedPlaybackCoroutine());
            }
        }

        /// <summary>
        /// For Streaming mode: Called by the Unity audio thread to poll for new samples.
        /// </summary>
        private void OnAudioRead(float[] data)
        {
            // Silence is written rather than leaving the buffer untouched, because the looping
            // clip keeps requesting data after a stop.
            if (!isStreaming)
            {
                Array.Clear(data, 0, data.Length);
                return;
            }

            bool gotSamples = false;
            lock (sampleQueue)
            for (int i = 0; i < data.Length; i++)
            {
                if (sampleQueue.Count > 0)
                {
                    data[i] = sampleQueue.Dequeue();
                    gotSamples = true;
                }
                else
                {
                    // Once the stream has ended, an empty queue means no more data, so the rest of
                    // the buffer is silenced and the loop ends.
                    if (isEndOfStream)
                    {
                        Array.Clear(data, i, data.Length - i);
                        break;
                    }
                    else
                    {
                        // Before the end of the stream an empty queue means data is late, so
                        // silence fills the gap and playback keeps running.
                        data[i] = 0;
                    }
                }
            }

            // Stops only on a read that delivered nothing, so the last partial buffer is still
            // heard before the session stops.
            if (!gotSamples && isEndOfStream)
            {
                Debug.Log("End of Stream reached, stopping playback.");
                Stop();
            }
        }

        /// <summary>
        /// Decodes Base64 PCM16 into float samples. 
        /// - Streaming mode: enqueues them into sampleQueue.
        /// - Playback mode: creates an AudioClip for the chunk and enqueues that clip in clipQueue.
        /// </summary>
        public void FeedBase64PCM16(string base64PCM)
        {
            // Throws FormatException on input that is not valid Base64.
            byte[] rawBytes = Convert.FromBase64String(base64PCM);

            if (mode == Mode.Streaming)
            {
                // Convert to float samples and enqueue
                lock (sampleQueue)
                for (int i = 0; i < rawBytes.Length; i += 2)
                {
                    // An odd trailing byte cannot form a 16-bit sample and is dropped.
                    if (i + 1 >= rawBytes.Length)
                        break;
                    short sample16 = BitConverter.ToInt16(rawBytes, i);
                    // Dividing by 32768 maps the Int16 range -32768..32767 to -1.0..just under
                    // 1.0.
                    float fSample = sample16 / 32768f;
                    sampleQueue.Enqueue(fSample);
                }
            }
            else if (mode == Mode.Playback)
            {
                // Create an AudioClip for this entire chunk (no partial reading issue)
                AudioClip chunkClip = CreateClipFromPCMBytes(rawBytes);
                clipQueue.Enqueue(chunkClip);
            }
        }

        /// <summary>
        /// Helper: Converts raw PCM16 bytes into a single AudioClip.
        /// </summary>
        private AudioClip CreateClipFromPCMBytes(byte[] pcmBytes)
        {
            // total sample count = pcmBytes.Length / 2 (for 16-bit)
            // channels might be >1 but typically we assume mono or handle them interleaved
            int totalSamples = pcmBytes.Length / 2;
            // The sample count rounds down, so an odd final byte is ignored here as well.
            float[] floatData = new float[totalSamples];

            for (int i = 0; i < totalSamples; i++)
            {
                short sample16 = BitConverter.ToInt16(pcmBytes, i * 2);
                floatData[i] = sample16 / 32768f;
            }

            // Create an AudioClip with the float data
            // totalSamples / channels as the number of frames (so we specify clip length)
            AudioClip chunkClip = AudioClip.Create("ChunkClip", totalSamples / channels, channels, sampleRate, false);
            chunkClip.SetData(floatData, 0);

            return chunkClip;
        }

        /// <summary>
        /// Coroutine that checks if the AudioSource is free, then plays the next chunk from clipQueue.
        /// Lets each chunk play fully without partial reading issues.
        /// </summary>
        private IEnumerator ChunkedPlaybackCoroutine()
        {
            // Runs until Stop cancels it, checking once per frame.
            while (true)
            {
                // If not currently playing chunk AND we have more chunks queued
                if (!source.isPlaying && clipQueue.Count > 0)
                {
                    // Get the next chunk
                    AudioClip nextChunk = clipQueue.Dequeue();
                    source.clip = nextChunk;
                    source.Play();
                    // We wait until that chunk is done; the loop will naturally
                    // detect when source.isPlaying becomes false afterwards
                }
                else if (isEndOfStream && clipQueue.Count == 0 && !source.isPlaying)
                {
                    // We've played all chunks and no more data is coming; done.
                    Stop();
                }

                yield return null;
            }
        }

        /// <summary>
        /// Stop the session entirely (both modes).
        /// </summary>
        public void Stop()
        {
            isStreaming = false;
            // Any exception from stopping the source is swallowed, so the coroutine is still
            // stopped afterwards.
            try
            {
                source.Stop();
            }
            catch (Exception)
            {
            }

            if (playbackCoroutine != null)
            {
                coroutineRunner.StopCoroutine(playbackCoroutine);
                playbackCoroutine = null;
            }
        }

        /// <summary>
        /// Indicate no more data is coming. In Playback mode, 
        /// can just rely on isEndOfStream to stop after the last clip is played.
        /// </summary>
        public void EndStream()
        {
            // A Streaming-mode clip keeps looping so queued samples are still read; OnAudioRead
            // stops the session once they run out.
            isEndOfStream = true;
            // In playback mode, we usually do not want single-chunk looping
            if (mode == Mode.Playback)
                source.loop = false;
        }
    }
}
