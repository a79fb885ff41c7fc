/*
 * Registers this trait's Cubism model, taken from the field or the same GameObject, with the first
 * CubismModelSyncer in the scene during Awake; without a syncer nothing is registered.
 */
using CubismExtraLipsync;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Expression;
using TMPro;
using UnityEngine;

public class CubismTraitsData : MonoBehaviour
{
    [SerializeField] protected CubismModel _thisModel;
    protected CubismModelSyncer _syncer;

    private void Awake()
    {
        if (_thisModel == null)
        {
            _thisModel = GetComponent<CubismModel>();
        }

        _syncer = FindObjectOfType<CubismModelSyncer>();

        if (_syncer != null)
        {
            _syncer.FillTraitsModelList(_thisModel);
        }
    }
}
