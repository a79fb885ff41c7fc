// Stand-in for UnityEngine.Video: a VideoPlayer that holds its values, prepares on the player loop and advances its time while playing; nothing is decoded or shown.
using System;

namespace UnityEngine.Video
{
    /// <summary>A clip's frame count and rate (clips are assets in the engine: the host sets them).</summary>
    public sealed partial class VideoClip : Object
    {
        public double length => frameRate > 0 ? frameCount / frameRate : 0d;
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30d;
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [NonSerialized] private bool preparing;
        [NonSerialized] private bool prepared;
        [NonSerialized] private bool playing;
        [NonSerialized] private double position;

        public event EventHandler prepareCompleted;

        public VideoClip clip { get; set; }

        public double length => clip != null ? clip.length : 0d;

        private double frameRate => clip != null ? clip.frameRate : 0d;

        public double time
        {
            get => position;
            set => position = Math.Max(0d, Math.Min(value, length));
        }

        public long frame
        {
            get => (long)Math.Floor(position * frameRate);
            set => time = frameRate > 0 ? value / frameRate : 0d;
        }

        /// <summary>Preparation completes on the next frame of the player loop, when there is a clip.</summary>
        public void Prepare()
        {
            if (clip == null) return;
            if (prepared) { prepareCompleted?.Invoke(this); return; }
            preparing = true;
            Hook();
        }

        public void Play()
        {
            if (clip == null) return;
            bool wasPrepared = prepared;
            prepared = true;
            preparing = false;
            playing = true;
            if (!wasPrepared) prepareCompleted?.Invoke(this);
            Hook();
        }

        public void Pause() { if (prepared) playing = false; }

        public void Stop()
        {
            playing = false;
            prepared = false;
            preparing = false;
            position = 0d;
        }

        private void Hook()
        {
            EngineHost.OnFrame -= Step;
            EngineHost.OnFrame += Step;
        }

        private void Step()
        {
            if (destroyed) { EngineHost.OnFrame -= Step; return; }
            if (preparing)
            {
                preparing = false;
                prepared = true;
                EngineCallbacks.Run(() => prepareCompleted?.Invoke(this));
            }
            if (!playing || !isActiveAndEnabled) return;
            position += Time.deltaTime;
            if (length > 0 && position + 1e-5 >= length) { position = length; playing = false; }
        }
    }
}
