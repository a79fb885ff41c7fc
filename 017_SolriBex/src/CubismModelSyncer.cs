/*
 * Makes the separate trait models follow one main Cubism model. Trait models are registered
 * through FillTraitsModelList by CubismTraitsData and FaceTraitsBuilder, and Awake collects
 * eye-blink and mouth controllers only from models registered by then. Each LateUpdate sets every
 * child expression controller to the shared emotion index, advances the lipsync queue when a
 * controller is assigned, then copies the main model's first five parameters by id, plus eye
 * opening, onto the traits. The main model is detached from this object in Awake and destroyed
 * explicitly in OnDestroy.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using Live2D.Cubism.Framework.Expression;
using Live2D.Cubism.Framework.MouthMovement;
using UnityEngine;

public class CubismModelSyncer : MonoBehaviour
{
    [SerializeField] private CubismModel _mainModel;
    [SerializeField] private CubismExpressionController[] _expressionControllers;
    [SerializeField] private CubismEyeBlinkController _baseEyeBlinkController;
    [SerializeField] private CubismMouthController _baseMouthController;
    [SerializeField] private CubismExpressionList _expressionList;
    [SerializeField] private int _emotionIndex;
    [SerializeField] private List<CubismEyeBlinkController> _traitEyeBlinkControllers = new List<CubismEyeBlinkController>();
    [SerializeField] private List<CubismMouthController> _traitMouthControllers = new List<CubismMouthController>();
    [SerializeField] private List<CubismModel> _traitModels = new List<CubismModel>();
    [SerializeField] private CubismLipsyncController _lipsyncController;
    public CubismModel MainModel => _mainModel;
    public CubismExpressionController[] ExpressionControllers => _expressionControllers;
    public int EmotionIndex { get => _emotionIndex; set => _emotionIndex = value; }

    private void Awake()
    {
        if (_mainModel == null)
        {
            // Without an assigned main model, the first one found among the children is used; none
            // found makes the next lines throw.
            _mainModel = GetComponentInChildren<CubismModel>();
        }

        _expressionControllers = GetComponentsInChildren<CubismExpressionController>();
        _baseEyeBlinkController = _mainModel.GetComponent<CubismEyeBlinkController>();
        _baseMouthController = _mainModel.GetComponent<CubismMouthController>();
        
        // Controllers come from _traitModels as it stands now; models added after Awake still
        // receive parameter sync but not eye-blink or mouth copying.
        _traitEyeBlinkControllers.Clear();
        foreach (var model in _traitModels)
        {
            var eyeBlinkController = model.GetComponent<CubismEyeBlinkController>();
            if (eyeBlinkController != null)
            {
                _traitEyeBlinkControllers.Add(eyeBlinkController);
            }
        }

        foreach (var model in _traitModels)
        {
            var mouthController = model.GetComponent<CubismMouthController>();
            if (mouthController != null)
            {
                _traitMouthControllers.Add(mouthController);
            }
        }
        
        // As a root object the main model no longer moves with this transform, and it is not
        // destroyed along with it, which is why OnDestroy destroys it.
        _mainModel.transform.SetParent(null);
    }

    public void FillTraitsModelList(CubismModel model)
    {
        _traitModels.Add(model);
    }

    private void Update()
    {
        // Mouth opening is mirrored only when there is no lipsync controller, since otherwise
        // lipsync drives the mouth parameters.
        if (_lipsyncController == null)
        {
            foreach (var mouthController in _traitMouthControllers)
            {
                mouthController.MouthOpening = _baseMouthController.MouthOpening;
            }
        }
    }

    private void LateUpdate()
    {
        foreach (var expressionController in _expressionControllers)
        {
            expressionController.CurrentExpressionIndex = _emotionIndex;
        }

        if (_lipsyncController != null)
        {
            // Advancing the queue here adds to the call in the controller's own LateUpdate, so up
            // to two results can be consumed per frame.
            _lipsyncController.HandleLipSyncInfoQueue();
        }
        HandleParamSync();
    }

    private void OnDestroy()
    {
        Destroy(_mainModel.gameObject);
    }

    private void HandleParamSync()
    {
        // Only parameters at indices 0 to 4 of the main model are copied; a main model with fewer
        // than five parameters throws here. Traits that lack a matching id are skipped.
        for (int i = 0; i < 5; i++)
        {
            CubismParameter mainModelParameter = _mainModel.Parameters[i];
            foreach (var traitModel in _traitModels)
            {
                CubismParameter traitCubismParameter = traitModel.Parameters.FindById(mainModelParameter.Id);
                if (traitCubismParameter != null)
                {
                    traitCubismParameter.Value = mainModelParameter.Value;
                }
            }
        }

        if (_baseEyeBlinkController != null)
        {
            foreach (var traitController in _traitEyeBlinkControllers)
            {
                traitController.EyeOpening = _baseEyeBlinkController.EyeOpening;    
            }
        }
    
    }
    
    [ContextMenu("FPS To 8")]
    public void SetFPSTo8()
    {
        Application.targetFrameRate = 8;
    }
    
    [ContextMenu("FPS To 60")]
    public void SetFPSTo60()
    {
        Application.targetFrameRate = 60;
    }
    
    [ContextMenu("FPS To Unlimited")]
    public void SetFpsToUnlimited()
    {
        Application.targetFrameRate = 0;
    }
}
