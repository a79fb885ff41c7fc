/*
 * Maps each emotion to the milder emotions the body controller steps down to once a rule's play
 * count is used up, or when a rule yields no clip. The emotions form families of up to three
 * levels, for example Rage to Anger, then Anger to Neutral or Annoyance, then Annoyance to
 * Neutral. Every returned entry has weight 1, and each call builds a new list, so callers may
 * modify it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EmotionLogicHandler
{
    /// <summary>
    /// Returns an empty list only for Neutral, which ends the step-down chain. For every other
    /// emotion the result is non-empty.
    /// </summary>
    public static List<WeightedEmotion> GetLowerEmotion(NewEmotion currentEmotion)
    {
        switch (currentEmotion)
        {
            case NewEmotion.Neutral:
                // No lower level exists, so a random pick from this list fails and the caller
                // stops descending.
                return new List<WeightedEmotion>();
            case NewEmotion.Excitement:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Enthusiastic, weight=1f},
                };
            case NewEmotion.Enthusiastic:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Interest, weight=1f},
                };
            case NewEmotion.Interest:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Ecstasy:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Joy, weight=1f},
                };
            case NewEmotion.Joy:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Peaceful, weight=1f},
                };
            case NewEmotion.Peaceful:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Grief:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Sadness, weight=1f}
                };
            case NewEmotion.Sadness:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Contemplation, weight=1f},
                };
            case NewEmotion.Contemplation:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Admiration:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Trust, weight=1f},
                };
            case NewEmotion.Trust:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f}, 
                    new WeightedEmotion{emotion=NewEmotion.Acceptance, weight=1f}, 
                };
            case NewEmotion.Acceptance:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Amazement:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Surprise, weight=1f},
                };
            case NewEmotion.Surprise:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Distraction, weight=1f},
                };
            case NewEmotion.Distraction:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Rage:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Anger, weight=1f},
                };
            case NewEmotion.Anger:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Annoyance, weight=1f},
                };
            case NewEmotion.Annoyance:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Terror:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Fear, weight=1f},
                };
            case NewEmotion.Fear:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Anxiety, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Anxiety:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
            case NewEmotion.Loathing:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Disgust, weight=1f},
                };
            case NewEmotion.Disgust:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                    new WeightedEmotion{emotion=NewEmotion.Boredom, weight=1f},
                };
            case NewEmotion.Boredom:
                return new List<WeightedEmotion>()
                {
                    new WeightedEmotion{emotion=NewEmotion.Neutral, weight=1f},
                };
        }

        // Any emotion without a case falls back to Neutral.
        return new List<WeightedEmotion>
        {
            new WeightedEmotion { emotion = NewEmotion.Neutral, weight=1f},
        };
    }
}
