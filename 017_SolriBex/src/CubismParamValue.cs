/*
 * Holds an editable value for one described parameter and a callback that OnValueChanged passes it
 * to.
 */
using System;
using UnityEngine;

[Serializable]
public class CubismParamValue
{
    private CubismParamData ParameterData;
    [SerializeField] private string ParameterName;

    public float PropertyValue;

    private float _minValue => ParameterData != null ? ParameterData.MinValue : 0f;
    private float _maxValue => ParameterData != null ? ParameterData.MaxValue : 0f;

    private Action<float> OnValueChangedMethod;

    public CubismParamValue(CubismParamData paramData, Action<float> onValueChangedMethod)
    {
        ParameterData = paramData;
        ParameterName = paramData.ParamName;
        // Starts at the middle of the range: -30 to 30 gives 0, and 0 to 1 gives 0.5.
        PropertyValue = (_minValue + _maxValue) / 2;
        OnValueChangedMethod = onValueChangedMethod;
    }

    private void OnValueChanged()
    {
        OnValueChangedMethod?.Invoke(PropertyValue);
    }
}
