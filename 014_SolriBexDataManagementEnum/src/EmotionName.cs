/*
 * Names 25 emotions plus None, which is 0 and is the default. Names shared with EmotionPrimaryType
 * do not share integers: Joy is 6 here and 4 there, so a cast between the two enums does not keep
 * the name.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum EmotionName
    {
        None,
        Neutral,
        Excitement,
        Enthusiastic,
        Interest,
        Ecstasy,
        Joy,
        Peaceful,
        Grief,
        Sadness,
        Contemplation,
        Admiration,
        Trust,
        Acceptance,
        Amazement,
        Surprise, 
        Distraction,
        Rage, 
        Anger,
        Annoyance,
        Terror,
        Fear,
        Anxiety,
        Loathing,
        Disgust,
        Boredom
    }
}
