/*
 * A sticker asset that fills the IEquippable members from inspector-set fields: sticker
 * parameters, a blendshape data asset, disabled body parts and a blink flag. It adds its own
 * sticker parameter list. CustomActs always returns null, so callers must handle a null list.
 */
using System;
using System.Collections.Generic;
using TigerForge;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(fileName = "StickerData", menuName = "Sticker Data")]
public class StickerData : ScriptableObject, IEquippable
{
    [SerializeField] private List<StickerParameter> _stickerParameters = new List<StickerParameter>();
    public List<StickerParameter> StickerParameters => _stickerParameters;

    [SerializeField] private TraitBlendShapeData data;
    public TraitBlendShapeData BlendshapeData => data;

    [SerializeField] private List<BodyPartType> disabledParts;
    public List<BodyPartType> DisabledParts
    {
        get => disabledParts;
        set => disabledParts = value;
    }

    [SerializeField] private bool disableBlink;
    public bool DisableBlink
    {
        get => disableBlink;
        set => disableBlink = value;
    }

    public List<NewEmotionRuleSO> CustomActs => null;
}
