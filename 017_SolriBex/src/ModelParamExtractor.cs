/*
 * Replaces a CubismModelData asset's list with one entry per parameter of the chosen model,
 * recording name, array index and range; does nothing if either reference is missing.
 */
using Live2D.Cubism.Core;
using UnityEngine;

public class ModelParamExtractor : MonoBehaviour
{
    [SerializeField] private CubismModel _modelToExtract;
    [SerializeField] private CubismModelData _modelDataTarget;

    public void Extract()
    {
        if (_modelToExtract == null || _modelDataTarget == null)
            return;

        _modelDataTarget.CubismParameters.Clear();
        if (_modelToExtract.Parameters.Length > 0)
        {
            for (int i = 0; i < _modelToExtract.Parameters.Length; i++)
            {
                var param = _modelToExtract.Parameters[i];
                // Records the parameter's Unity object name, not its Id, and the loop index as
                // ParamIndex.
                _modelDataTarget.CubismParameters.Add(new CubismParamData(param.name, i, param.MinimumValue, param.MaximumValue));
            }
        }
    }
}
