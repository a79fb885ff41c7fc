namespace FrostweepGames.Plugins.GoogleCloud.SpeechRecognition
{
    public interface IVoiceDetectionManager
    {
        bool HasDetectedVoice(float[] data);
        /// <summary>
        /// Callers that omit durationSec get 3; the default is bound at each call site.
        /// </summary>
        void DetectThreshold(int durationSec = 3);
    }
}
