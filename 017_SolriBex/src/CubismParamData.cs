/*
 * One Cubism parameter's name, index in the model's parameter array and value range, as recorded
 * by ModelParamExtractor.
 */
using System;
using UnityEngine;

[Serializable]
public class CubismParamData
{
    public string ParamName;
    public int ParamIndex;
    public float MinValue;
    public float MaxValue;

    public CubismParamData(string paramName, int paramIndex, float minValue, float maxValue)
    {
        ParamName = paramName;
        ParamIndex = paramIndex;
        MinValue = minValue;
        MaxValue = maxValue;
    }
}
