using UnityEngine;

/// <summary>
/// Enum representing the new acts.
/// </summary>
public enum NewAct
{
    Entrance,
    Hello,
    Goodbye,
    Idle,
    Talking,
    Hearing,
    Thinking,
    /// <summary>
    /// NoResult is last at 7; inserting an act before it renumbers it and every act after the
    /// insertion point.
    /// </summary>
    NoResult
}

/// <summary>
/// Enum representing the new emotions.
/// </summary>
public enum NewEmotion
{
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

/// <summary>
/// Enum representing the primary emotions.
/// </summary>
public enum PrimaryEmotion
{
    /// <summary>
    /// Names overlap NewEmotion but values differ: Joy is 2 here and 5 there, so convert by name,
    /// not by number.
    /// </summary>
    Neutral,
    Enthusiastic,
    Joy,
    Sadness,
    Trust,
    Surprise,
    Anger,
    Fear,
    Disgust
}

/// <summary>
/// Enum representing the type 01 emotions.
/// </summary>
public enum Type01Emotion
{
    Joy,
    Sadness,
    Anger,
    Disgust,
    Surprised,
    Fear,
    Admiration,
    Bored
}

/// <summary>
/// Enum representing the types of stickers.
/// </summary>
public enum StickerType
{
    Texture,
    Material
}

/// <summary>
/// Struct representing the sticker mesh index.
/// </summary>
[System.Serializable]
public struct StickerMeshIndex
{
    /// <summary>
    /// MaterialIndex is read together with BodyPartType; neither value alone selects a mesh
    /// material.
    /// </summary>
    public BodyPartType BodyPartType;
    public int MaterialIndex;
}
