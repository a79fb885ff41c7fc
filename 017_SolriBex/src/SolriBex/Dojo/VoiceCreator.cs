/*
 * Turns requests into audio clips and plays them one at a time from Update on two AudioSources.
 * Text requests queue in voiceChat, CreateVoice converts them one at a time with TTSManager, and
 * the results join Base64 PCM clips from EnqueueAudioToPlay in voiceQueue, which GetNextVoice
 * plays. PCMVoiceNext plays ready clips from clipFromPCMQueue. Both players share one poll timer,
 * one gap countdown and one wait flag, and they start a clip only when both sources are idle.
 */
using System;
using System.Collections.Generic;
using SolriBex.Domain;
using SolriBex.Dojo.Domain;
using SolriBex.Shared;
using SolriBex.Studio;
using UnityEngine;

namespace SolriBex.Dojo
{
    public class VoiceCreator : MonoBehaviour
    {
        /// <summary>
        /// Seconds of silence between clips. It is counted down only after a voiceQueue result has
        /// set current.
        /// </summary>
        public float intervalAudio = 0.2f;
        public Queue<VoiceCreationRequest> voiceChat = new();
        public Queue<PCMCreationRequest> clipFromPCMQueue = new();
        public Queue<VoiceCreationResult> voiceQueue = new();
        private bool enableVoice;
        /// <summary>
        /// Reads and writes enableVoice. When true, both playback methods return early, but
        /// CreateVoice keeps converting requests.
        /// </summary>
        public bool DisableVoice
        {
            get => this.enableVoice;
            set => this.enableVoice = value;
        }
        public AudioSource globalSource;

        private float currentInterval;
        /// <summary>
        /// Raised as each voiceQueue result is dequeued, before it plays, even when its clip is
        /// null.
        /// </summary>
        public Action<VoiceCreationResult> OnTaskPlayed { get; set; }
        /// <summary>
        /// Unity does not serialize an auto-property, so this must be set from code. While it is
        /// null, no queued clip plays, global ones included.
        /// </summary>
        public AudioSource AudioPlayer { get; set; }
        private TTSManager ttsManager;
        private const float k_FixedUpdatePeriod = 0.1f;
        private float m_CurrentFixedUpdateTime;
        private void Update()
        {
            CreateVoice();
            GetNextVoice();
            PCMVoiceNext();
        }
        /// <summary>
        /// Creates the TTSManager that CreateVoice relies on. Replacing voiceQueue and voiceChat
        /// here drops anything queued before Awake.
        /// </summary>
        private void Awake()
        {
            this.voiceQueue = new Queue<VoiceCreationResult>();
            this.voiceChat = new Queue<VoiceCreationRequest>();
            DisableVoice = false;
            ttsManager = new TTSManager();
        }

        /// <summary>
        /// The last result taken from voiceQueue. While it is non-null, each play is followed by a
        /// gap of intervalAudio. Only CreationEnded clears it.
        /// </summary>
        private VoiceCreationResult current;
        /// <summary>
        /// True only if a voiceQueue result has played since the last CreationEnded and
        /// globalSource is still playing. A clip on AudioPlayer does not count.
        /// </summary>
        public bool IsOtherPlaying()
        {
            if (current == null)
            {
                return false;
            }

            if (globalSource.isPlaying)
            {
                return true;
            }

            return false;
        }
        private void GetNextVoice()
        {
            if (DisableVoice)
            {
                return;
            }
            // Outside the wait state, a new clip is only considered about every 0.1 s. This timer
            // is shared with PCMVoiceNext while it has clips queued, so the two methods take turns.
            if (!onWaitState)
            {
                m_CurrentFixedUpdateTime += Time.deltaTime;
                if (m_CurrentFixedUpdateTime <= k_FixedUpdatePeriod)
                {
                    return;
                }
                m_CurrentFixedUpdateTime = 0;
            }
            // Both sources must exist and be idle, whichever one the next clip uses. A
            // Streaming-mode session keeps AudioPlayer playing until the session stops.
            if (!AudioPlayer || AudioPlayer.isPlaying || !globalSource || globalSource.isPlaying)
            {
                return;
            }
            // Example: a clip ends, so onWaitState is set and OnWaitState fires once. From then on
            // the poll timer is skipped, and the 0.2 s gap is counted down every frame before the
            // next result is taken. If the queue is still empty, the flag stays set, so a later
            // result plays on the first idle frame.
            if (current != null)
            {
                if (!onWaitState)
                {
                    onWaitState = true;
                    OnWaitState?.Invoke();
                }
                currentInterval -= Time.deltaTime;
                if (currentInterval > 0)
                {
                    return;
                }
            }
            if (voiceQueue.Count == 0)
            {
                return;
            }
            if (voiceQueue.TryDequeue(out VoiceCreationResult next))
            {
                this.current = next;
                OnTaskPlayed?.Invoke(next);
                // A result with no clip still becomes current and restarts the gap, so it takes a
                // silent turn.
                if (next.clip)
                {
                    if (next.global)
                    {
                        if (globalSource)
                        {
                            globalSource.volume = 1;
                            globalSource.clip = next.clip;
                            globalSource.Play();
                        }

                    }
                    else if (AudioPlayer)
                    {
                        AudioPlayer.volume = 1;
                        AudioPlayer.clip = next.clip;
                        AudioPlayer.Play();
                    }
                }
                currentInterval = intervalAudio;
                onWaitState = false;
            }
        }

        /// <summary>
        /// Follows the same steps as GetNextVoice, but it never sets current or raises
        /// OnTaskPlayed. The gap before a PCM clip therefore applies only after a voiceQueue result
        /// has set current.
        /// </summary>
        private void PCMVoiceNext()
        {
            if (DisableVoice || clipFromPCMQueue.Count == 0)
            {
                return;
            }
            if (!onWaitState)
            {
                m_CurrentFixedUpdateTime += Time.deltaTime;
                if (m_CurrentFixedUpdateTime <= k_FixedUpdatePeriod)
                {
                    return;
                }
                m_CurrentFixedUpdateTime = 0;
            }
            if (!AudioPlayer || AudioPlayer.isPlaying || !globalSource || globalSource.isPlaying)
            {
                return;
            }
            if (current != null)
            {
                if (!onWaitState)
                {
                    onWaitState = true;
                    OnWaitState?.Invoke();
                }
                currentInterval -= Time.deltaTime;
                if (currentInterval > 0)
                {
                    return;
                }
            }
            if (clipFromPCMQueue.TryDequeue(out PCMCreationRequest pcmRequest))
            {
                if (pcmRequest.clip)
                {
                    if (pcmRequest.global)
                    {
                        if (globalSource)
                        {
                            globalSource.volume = 1;
                            globalSource.clip = pcmRequest.clip;
                            globalSource.Play();
                        }

                    }
                    else if (AudioPlayer)
                    {   
                        AudioPlayer.volume = 1;
                        AudioPlayer.clip = pcmRequest.clip;
                        AudioPlayer.Play();
                    }
                }
                currentInterval = intervalAudio;
                onWaitState = false;
            }
        }
        public void PlayFromPlayer(AudioClip clip)
        {
            if (AudioPlayer)
            {
                AudioPlayer.volume = 1;
                AudioPlayer.clip = clip;
                AudioPlayer.Play();
            }
        }
        /// <summary>
        /// Keeps CreateVoice to one TTS call at a time. It is set during the await and also cleared
        /// by ForceStop.
        /// </summary>
        public bool isCreating
        {
            set;
            get;
        }


        /// <summary>
        /// Takes one request, awaits TTS for it, and queues the clip unless ForceStop has marked
        /// the request aborted in the meantime. OnComplete runs only when a clip is queued. An
        /// empty message drops the request silently.
        /// </summary>
        public async void CreateVoice()
        {
            if (isCreating)
            {
                return;
            }
            if (voiceChat.Count == 0)
            {
                return;
            }
            if (voiceChat.TryDequeue(out VoiceCreationRequest currentVoice))
            {
                currentRequest = currentVoice;
                if (!string.IsNullOrEmpty(currentVoice.message))
                {
                    isCreating = true;
                    AudioClip clip = await ttsManager.SpeechifyNew(currentVoice.message, currentVoice.voiceID, currentVoice.CancellationTokenSource.Token);
                    // A request that gives no clip is dropped, and the next one in the queue starts.
                    isCreating = false;
                    if (clip)
                    {
                        // ForceStop sets aborted after it cancels, so a clip that still arrives is
                        // discarded.
                        if (currentVoice.aborted)
                        {
                            return;
                        }
                        if (clip)
                        {
                            currentRequest.OnComplete?.Invoke();
                            voiceQueue.Enqueue(new VoiceCreationResult
                            {
                                taskID = currentVoice.taskID,
                                message = currentVoice.message,
                                clip = clip,
                                global = currentVoice.global,
                                actor = currentVoice.actor
                            });
                        }
                    }
                }
            }
        }
        public Action OnWaitState;
        private bool onWaitState;
        private VoiceCreationRequest currentRequest;

        public void EnqueueAudioToPlay(VoiceCreationRequest req)
        {
            // The message is treated as Base64 PCM at 24000 Hz mono, not as text, so the result
            // carries no text to show.
            AudioClip clip = AudioUtilities.CreateAudioClipFromPCMBase64(req.message, 24000, 1, true);
            // Goes straight into voiceQueue, skipping TTS and OnComplete, so this clip plays in
            // order with the generated results.
            voiceQueue.Enqueue(new VoiceCreationResult
            {
                taskID = req.taskID,
                clip = clip,
                global = req.global,
                actor = req.actor
            });
        }


        public void AddVoice(VoiceCreationRequest req)
        {
            this.voiceChat.Enqueue(req);
        }


        public void AddPCMVoice(PCMCreationRequest req)
        {
            this.clipFromPCMQueue.Enqueue(req);
        }
        /// <summary>
        /// Clears current and the gap so the next queued clip plays without waiting, and ends any
        /// streaming session. The queues are left intact.
        /// </summary>
        public void CreationEnded()
        {
            current = null;
            currentInterval = 0;
            onWaitState = false;
            StopPCMStreaming();
        }
        /// <summary>
        /// Stops both sources, cancels the request in conversion and every pending one, replaces
        /// all three queues and ends streaming. Current and the wait state are kept; only
        /// CreationEnded resets those.
        /// </summary>
        public void ForceStop()
        {
            globalSource.Stop();
            if (AudioPlayer)
            {
                AudioPlayer.Stop();
            }

            if (currentRequest != null && currentRequest.CancellationTokenSource != null)
            {
                currentRequest.CancellationTokenSource.Cancel();
                currentRequest.aborted = true;
            }
            while (voiceChat.TryDequeue(out VoiceCreationRequest req))
            {
                if (req.CancellationTokenSource != null)
                {
                    req.CancellationTokenSource.Cancel();
                }
            }
            this.voiceChat = new Queue<VoiceCreationRequest>();
            this.voiceQueue = new Queue<VoiceCreationResult>();
            this.clipFromPCMQueue = new Queue<PCMCreationRequest>();
            this.isCreating = false;
            StopPCMStreaming();
        }

        public PCMStreamingSession streamingSession;
        /// <summary>
        /// Only one session exists at a time, so the previous one is stopped first. Without
        /// AudioPlayer no session is made and later chunks are ignored. Only a mode of exactly
        /// "playback" selects chunked playback; any other value streams.
        /// </summary>
        public void StartPCMStreamingSession(StreamAudioStartRequest req)
        {
            // If there's an existing session, stop it
            StopPCMStreaming();

            if (AudioPlayer)
            {
                AudioPlayer.volume = 1;
                PCMStreamingSession.Mode mode = PCMStreamingSession.Mode.Streaming;
                if (req.mode == "playback")
                {
                    mode = PCMStreamingSession.Mode.Playback;
                }

                streamingSession = new PCMStreamingSession(req.sampleRate, req.channels, req.bufferLength, AudioPlayer, this, mode);
            }
        }

        /// <summary>
        /// Does nothing while no session exists, so chunks sent before StartPCMStreamingSession are
        /// lost.
        /// </summary>
        public void FeedPCMBase64Chunk(string base64PCM)
        {
            streamingSession?.FeedBase64PCM16(base64PCM);
        }

        public void StopPCMStreaming()
        {
            streamingSession?.Stop();
            streamingSession = null;
        }

        /// <summary>
        /// Marks the end of input without stopping the session. Queued audio still plays out, and
        /// then the session stops itself. StopPCMStreaming cuts playback off at once.
        /// </summary>
        public void EndPCMStreaming()
        {
            streamingSession?.EndStream();
        }
    }
}
