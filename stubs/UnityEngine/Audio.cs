// Stand-in for the Unity engine's audio: AudioClip (keeps its samples), AudioSource (plays on the player loop, outputs nothing), UnityEngine.Audio's AudioMixer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    /// <summary>A clip of interleaved float samples; a streamed clip pulls its samples from its reader callback as it plays.</summary>
    public sealed partial class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        private float[] data = new float[0];
        private PCMReaderCallback reader;

        /// <summary>Frames (samples per channel).</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        internal bool stream { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples <= 0) throw new ArgumentException("Length must be greater than zero.");
            var clip = new AudioClip
            {
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                stream = stream,
                reader = pcmreadercallback,
                data = new float[lengthSamples * channels],
            };
            clip.name = name;
            return clip;
        }

        /// <summary>Copies samples from offsetSamples (frames) into data; reads past the end wrap to the start, as the engine does.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }

        internal void Pull(int frames, int fromFrame)
        {
            if (reader == null || frames <= 0) return;
            var buf = new float[frames * channels];
            EngineCallbacks.Run(() => reader(buf));
            SetData(buf, fromFrame % Math.Max(1, samples));
        }
    }

    /// <summary>
    /// Plays clips on the player loop: time advances by deltaTime × pitch while playing; at the clip's end it stops
    /// (or wraps, when looping). A streamed clip's reader is called for the frames played. Nothing is heard.
    /// </summary>
    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float position;
        [NonSerialized] private readonly List<float> oneShotsLeft = new List<float>();

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioClip clip
        {
            get => m_audioClip;
            set
            {
                if (ReferenceEquals(m_audioClip, value)) return;
                m_audioClip = value;
                if (playing) { playing = false; paused = false; position = 0f; }
            }
        }

        public bool isPlaying => (playing && !paused) || oneShotsLeft.Count > 0;

        public void Play()
        {
            if (m_audioClip == null) return;
            if (!paused) position = 0f;
            playing = true;
            paused = false;
            Hook();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            oneShotsLeft.Add(clip.length);
            Hook();
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShotsLeft.Clear();
        }

        public void Pause() { if (playing) paused = true; }

        private void Hook()
        {
            EngineHost.OnFrame -= Step;
            EngineHost.OnFrame += Step;
        }

        private void Step()
        {
            if (destroyed || !isActiveAndEnabled)
            {
                // A disabled or destroyed source stops, as in the engine.
                Stop();
                EngineHost.OnFrame -= Step;
                return;
            }
            float dt = Time.deltaTime * Mathf.Abs(pitch);
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
            {
                oneShotsLeft[i] -= dt;
                if (oneShotsLeft[i] <= 1e-5f) oneShotsLeft.RemoveAt(i);
            }
            if (playing && !paused && m_audioClip != null)
            {
                float len = m_audioClip.length;
                if (m_audioClip.stream)
                {
                    int from = (int)(position * m_audioClip.frequency);
                    int to = (int)((position + dt) * m_audioClip.frequency);
                    m_audioClip.Pull(to - from, from);
                }
                if (!playing) { if (!isPlaying) EngineHost.OnFrame -= Step; return; }
                position += dt;
                if (position + 1e-5f >= len)
                {
                    if (loop && len > 0f) position = Math.Max(0f, position - len);
                    else { playing = false; position = 0f; }
                }
            }
            if (!isPlaying && !paused) EngineHost.OnFrame -= Step;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer whose exposed parameters hold the values set on them.</summary>
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name ?? "", out value);
    }

    public partial class AudioMixerGroup : Object
    {
        /// <summary>The mixer the group belongs to (mixers are assets in the engine: the host joins them).</summary>
        public AudioMixer audioMixer { get; set; }
    }
}
