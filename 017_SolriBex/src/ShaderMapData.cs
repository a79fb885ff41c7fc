/*
 * Serializable record pairing a shader with the names of its sticker parameters: one enabling flag
 * name, lists of flag and texture parameter names, and a list of disabled parameter names. Only
 * the disabled list can be replaced through its property.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ShaderMapData
{
    [SerializeField]
    private Shader _shader;
    public Shader Shader => _shader;

    [SerializeField]
    private string enableStickerBoolParam;
    public string EnableStickerBoolParam => enableStickerBoolParam;

    [SerializeField]
    private List<string> stickerBoolParams = new();
    public List<string> StickerBoolParams => stickerBoolParams;

    [SerializeField]
    private List<string> stickerTextureParams = new();
    public List<string> StickerTextureParams => stickerTextureParams;

    [SerializeField]
    private List<string> disabledParams = new();
    public List<string> DisabledParams { get => disabledParams; set => disabledParams = value; }
}
