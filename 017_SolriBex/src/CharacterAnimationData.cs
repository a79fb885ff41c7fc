/*
 * Defines an editor-creatable asset that pairs a character name with a list of animation clips,
 * both exposed read-only through properties.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterAnimationData", menuName = "Character Animation Data")]
public class CharacterAnimationData : ScriptableObject
{
    [SerializeField]
    private string _characterName;
    public string CharacterName => _characterName;
    public List<AnimationClip> CharacterAnimations => _characterAnimations;

    [SerializeField] private List<AnimationClip> _characterAnimations = new();
}
