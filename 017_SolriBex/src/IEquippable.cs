using System.Collections.Generic;

/// <summary>
/// Anything that changes the body when equipped: its blend shape overrides, the body parts it
/// hides, whether it stops blinking, and its own emotion acts (null when it has none).
/// </summary>
public interface IEquippable
{
    TraitBlendShapeData BlendshapeData { get; }
    List<BodyPartType> DisabledParts { get; set; }
    bool DisableBlink { get; set; }
    List<NewEmotionRuleSO> CustomActs { get; }
}
