// Stand-in for the speech service (text to speech): answers a text with audio whose length follows the text.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// POST {"text": "...", "voice": "..."}: silent speech, SecondsPerCharacter a character (at least MinSeconds), as MPEG
    /// audio (MPEG-1 layer III frames, mono, 44.1 kHz), or as WAV (16-bit mono, 24 kHz) when the body's "format" or
    /// "response_format" says wav or the Accept header asks for audio/wav.
    /// </summary>
    public class TtsServer : HttpStandIn
    {
        public const double SecondsPerCharacter = 0.06, MinSeconds = 0.3;

        public override string Name => "tts";
        public override int DefaultPort => 8703;

        public static double Seconds(string text) => Math.Max(MinSeconds, text.Length * SecondsPerCharacter);

        protected override Response Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST") return null;
            JObject json;
            try { json = JObject.Parse(body ?? ""); }
            catch (Exception) { return Response.Text(400, "the body is no JSON"); }
            string text = (string)json["text"] ?? (string)json["input"];
            if (string.IsNullOrWhiteSpace(text)) return Response.Text(400, "no text");
            string format = ((string)json["format"] ?? (string)json["response_format"] ?? "").ToLowerInvariant();
            bool wav = format == "wav" || (request.Headers["Accept"] ?? "").Contains("audio/wav");
            double seconds = Seconds(text);
            Log(Name + ": " + seconds.ToString("0.00") + " s of " + (wav ? "wav" : "mpeg") + " for \"" + text + "\" (voice " + ((string)json["voice"] ?? "-") + ")");
            return wav ? Response.Bytes(Wav(seconds), "audio/wav") : Response.Bytes(Mpeg(seconds), "audio/mpeg");
        }

        /// <summary>Silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, mono): 1152 samples, 417 bytes each.</summary>
        static byte[] Mpeg(double seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 44100 / 1152);
            var data = new byte[frames * 417];
            for (int i = 0; i < frames; i++)
            {
                data[i * 417] = 0xFF;
                data[i * 417 + 1] = 0xFB;
                data[i * 417 + 2] = 0x90;
                data[i * 417 + 3] = 0xC0;
            }
            return data;
        }

        static byte[] Wav(double seconds)
        {
            int rate = 24000, samples = (int)(seconds * rate);
            using var stream = new MemoryStream();
            using var w = new BinaryWriter(stream);
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(samples * 2); w.Write(new byte[samples * 2]);
            w.Flush();
            return stream.ToArray();
        }
    }
}
