/*
 * Asset holding the parameter list that ModelParamExtractor writes from a model.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ModelData", menuName = "Live2DExtra/CubismParamData")]
public class CubismModelData : ScriptableObject
{
    public List<CubismParamData> CubismParameters = new List<CubismParamData>();
}
