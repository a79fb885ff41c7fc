/*
 * Names primary emotion categories; Undefined is 0 and is the default, and Neutral and Idle come
 * before the emotions.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum EmotionPrimaryType
    {
        Undefined,
        Neutral,
        Idle,
        Enthusiastic,
        Joy,
        Sadness,
        Trust,
        Surprise,
        Anger,
        Fear,
        Disgust
    }
}
