// Stand-in for the REST utilities' audio download (Utilities.WebRequestRest): the answer's bytes are decoded (MPEG through NLayer, WAV as PCM) into a clip.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Utilities.WebRequestRest
{
    /// <summary>An audio download: the clip built from the answer.</summary>
    public sealed class DownloadedAudioClip
    {
        public AudioClip clip;
    }

    public static partial class Rest
    {
        /// <summary>
        /// Downloads audio (a GET, or a JSON POST when <paramref name="postData"/> is given) and builds a
        /// clip from it; null when the request fails or the bytes are no audio of that type.
        /// </summary>
        public static async Task<DownloadedAudioClip> DownloadAudioClipAsync(string url, AudioType audioType, string postData = null, RestParameters parameters = null, CancellationToken cancellationToken = default)
        {
            var response = postData == null
                ? await Send(HttpMethod.Get, url, null, parameters, cancellationToken, null)
                : await Send(HttpMethod.Post, url, Json(postData), parameters, cancellationToken, null);
            Validate(response, false, nameof(DownloadAudioClipAsync));
            if (!response.Successful) return null;
            AudioClip clip;
            try
            {
                clip = Decode(response.Data, audioType, Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath));
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[{nameof(DownloadAudioClipAsync)}] {url} is no {audioType} audio: {e.Message}");
                return null;
            }
            return clip == null ? null : new DownloadedAudioClip { clip = clip };
        }

        private static AudioClip Decode(byte[] data, AudioType audioType, string name)
        {
            switch (audioType)
            {
                case AudioType.MPEG: return DecodeMpeg(data, name);
                case AudioType.WAV: return DecodeWav(data, name);
                default: return null;
            }
        }

        private static AudioClip DecodeMpeg(byte[] data, string name)
        {
            using var mpeg = new NLayer.MpegFile(new MemoryStream(data));
            var samples = new System.Collections.Generic.List<float>();
            var buffer = new float[4096];
            int read;
            while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < read; i++) samples.Add(buffer[i]);
            if (samples.Count < mpeg.Channels || mpeg.Channels <= 0) return null;
            return Clip(name, samples.ToArray(), mpeg.Channels, mpeg.SampleRate);
        }

        /// <summary>RIFF/WAVE with 8, 16, 24 or 32-bit integer PCM, or 32-bit float.</summary>
        private static AudioClip DecodeWav(byte[] data, string name)
        {
            if (data.Length < 12 || System.Text.Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(data, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0, format = 0, pos = 12;
            while (pos + 8 <= data.Length)
            {
                var id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(data, body);
                    channels = BitConverter.ToInt16(data, body + 2);
                    rate = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToInt16(data, body + 14);
                }
                else if (id == "data" && channels > 0)
                {
                    int bytes = bits / 8;
                    size = Math.Min(size, data.Length - body);
                    var samples = new float[size / bytes];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int at = body + i * bytes;
                        samples[i] = format == 3 && bits == 32 ? BitConverter.ToSingle(data, at)
                            : bits == 8 ? (data[at] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(data, at) / 32768f
                            : bits == 24 ? ((data[at] | data[at + 1] << 8 | (sbyte)data[at + 2] << 16)) / 8388608f
                            : BitConverter.ToInt32(data, at) / 2147483648f;
                    }
                    return samples.Length < channels ? null : Clip(name, samples, channels, rate);
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        private static AudioClip Clip(string name, float[] samples, int channels, int rate)
        {
            int frames = samples.Length / channels;
            var clip = AudioClip.Create(name, frames, channels, rate, false);
            if (samples.Length != frames * channels) Array.Resize(ref samples, frames * channels);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
