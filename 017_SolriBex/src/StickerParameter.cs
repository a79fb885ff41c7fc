/*
 * Serializable description of one sticker: its type, its texture or material, and the body-part
 * material slots it targets.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StickerParameter
{
    public StickerType StickerType;
    public Texture StickerTexture;
    public Material StickerMaterial;
    public List<StickerMeshIndex> StickerMeshIndices = new List<StickerMeshIndex>();
}
