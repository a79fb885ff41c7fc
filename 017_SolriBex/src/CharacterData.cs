/*
 * Defines a ScriptableObject asset, created from the SolriBex asset menu, that bundles one
 * character's identity, prefab references, voices, colors, background, rendering profiles, camera
 * blend settings and wearables.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Sirenix.OdinInspector;
#region Character Data
/// <summary>
/// This is a data for single Avatar
/// </summary>
[CreateAssetMenu(fileName = "New Character Data", menuName = "SolriBex/New Character Data...", order = 0)]
public class CharacterData : ScriptableObject
{
    #region variables
    public string id;
    public string Name;
    public string Description;

    public int assistantID;

    public Loyalty.CollectionConfiguration collection;
    public AssetReferenceGameObject spawnedPrefab;
    public GameObject prefabLocal;

    public Sprite portrait;
    public List<string> voices;
    public string narratorVoice;
    public string noResultStatement = "I can’t hear you, please repeat your statement.";

    public Color colorCode;
    public Color lightColor;

    public bool useBackground;
    /// <summary>
    /// Odin shows backgroundColor only while ShowBGColor is true, that is, while both useColor and
    /// useBackground are set.
    /// </summary>
    [ShowIfGroup("useBackground", Condition = "ShowBGColor", Value = true)]
    public Color backgroundColor = Color.white;
    public Sprite background;

    public bool useColor;
    public VolumeProfile volumeProfile;
    public UniversalRenderPipelineAsset pipelineAsset;
    public CinemachineBlenderSettings blendSettings;

    public List<GameObject> wearables;
    #endregion

    /// <summary>
    /// The ShowIfGroup attribute above reads this by name, rather than any code calling it.
    /// </summary>
    bool ShowBGColor => useColor && useBackground;
}

#endregion
