/*
 * Drives a Live2D Cubism model from the body controller's emotion events. Awake finds a
 * NewBodyController in the scene, and Start subscribes SetBlendshape to its OnChangeEmotion. Each
 * emotion is then mapped to a Cubism expression by name through a list of emotion settings. Awake
 * also moves the model under the main camera, so the model no longer follows this object and is
 * destroyed explicitly in OnDestroy. StartPose stores a phoneme mapping and a percentage that
 * LateUpdate writes onto model parameters every frame while lipsync is off. The animation-list
 * methods only forward to the body controller when one was found.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using Live2D.Cubism.Rendering;
using Live2D.Cubism.Framework.Expression;
using Sirenix.Utilities;
using System;

/// <summary>
/// Shared by this controller and NewBodyController; here the three list methods forward to the body
/// controller and HandleEmotion only switches the facial expression.
/// </summary>
public interface ICharacterInternalTool
{
    void SetSkippedAnimations(List<AnimationClip> clips);
    void UpdateTemporaryActs(List<NewEmotionRuleSO> rules);
    void ResetActsToDefault();
    void HandleEmotion(NewEmotion emotion, NewAct act, bool deleteStateOnDone = false, bool controlFacial = true, Action OnDone = null);
}
public class TwoDimensionalCharacterController : MonoBehaviour, ICharacterInternalTool, IcharacterController
{
    public Action OnLive2dInitDone;

    [Header("Reference")]
    [SerializeField] CubismModel _mainModel = default;
    [SerializeField] CubismLipsyncController _lipsyncControl = default;
    /// <summary>
    /// Renderers tinted to the background colour by ManualChangeColor.
    /// </summary>
    [SerializeField] CubismRenderer[] _matchWithBg;

    /// <summary>
    /// Searched in order by HandleEmotion; Init can overwrite the fade times of the expression data
    /// these assets reference.
    /// </summary>
    [SerializeField] List<CubismEmotionSettingSO> _cubismEmotionSettings = new List<CubismEmotionSettingSO>();

    NewBodyController _bodyControl = default;

    CubismExpressionController _expressionController;

    [Header("Override Fade Time")]
    [SerializeField] bool _useOverrideFade = false;
    [SerializeField] float _fadeTime = default;

    /// <summary>
    /// Phoneme mapping chosen by StartPose; while it is null, LateUpdate does nothing.
    /// </summary>
    private CubismExtraLipsync.Mapping _tempMappings;
    /// <summary>
    /// Percentage applied to each mapped target value, so 50 halves it.
    /// </summary>
    private float _coef;

    /// <summary>
    /// Scratch reference reused by LateUpdate for each target parameter.
    /// </summary>
    private CubismParameter _param;
    /// <summary>
    /// While true, LateUpdate leaves the model parameters to lipsync.
    /// </summary>
    private bool _isLipsyncPlayed;

    private void Awake()
    {
        if (_lipsyncControl == null)
        {
            _lipsyncControl = GetComponent<CubismLipsyncController>();
        }

        if (_expressionController == null)
        {
            // The expression controller is read from the Cubism model object, not from this
            // object.
            _expressionController = _mainModel.GetComponent<CubismExpressionController>();
        }

        if (_bodyControl == null)
        {
            // Scene-wide search; Init later subscribes to this instance's OnChangeEmotion, so Init
            // needs one to be present.
            _bodyControl = FindAnyObjectByType<NewBodyController>();
        }

        SetMainModelPosition();
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Runs each frame after StartPose has set a mapping, re-applying the stored pose while lipsync
    /// is off. For example, a target value of 1 with _coef 40 writes 0.4.
    /// </summary>
    private void LateUpdate()
    {
        if (_tempMappings == null || _isLipsyncPlayed)
        {
            return;
        }

        for (int i = 0; i < _tempMappings.Targets.Count; i++)
        {
            _param = _mainModel.Parameters.FindById(_tempMappings.Targets[i].Id);
            _param.Value = _tempMappings.Targets[i].Value * (_coef / 100);
        }
    }

    private void OnDestroy()
    {
        // The model was re-parented under the camera in Awake, so it is no longer a child and must
        // be destroyed explicitly.
        Destroy(_mainModel.gameObject);
    }

    /// <summary>
    /// Takes the first setting whose emotionSelected contains the emotion, then finds the
    /// expression object whose name equals that setting's data name and selects its index. If that
    /// name is not found, the search continues with later settings. If nothing matches, the current
    /// expression stays.
    /// </summary>
    public void HandleEmotion(NewEmotion emotion, NewAct act, bool deleteStateOnDone = false, bool controlFacial = true, Action OnDone = null)
    {
        for (int i = 0; i < _cubismEmotionSettings.Count; i++)
        {
            var setting = _cubismEmotionSettings[i];
            foreach (NewEmotion newEmotion in setting.emotionSelected)
            {
                if (newEmotion == emotion)
                {
                    for (int j = 0; j < _expressionController.ExpressionsList.CubismExpressionObjects.Length; j++)
                    {
                        int index = j;
                        if (_expressionController.ExpressionsList.CubismExpressionObjects[index].name.Equals(setting.dataForCharacter.name))
                        {
                            _expressionController.CurrentExpressionIndex = index;
                            return;
                        }
                    }
                }
            }
        }
    }

    public void SetSkippedAnimations(List<AnimationClip> clips)
    {
        if (_bodyControl)
        {
            _bodyControl.SetSkippedAnimations(clips);
        }
    }

    public void UpdateTemporaryActs(List<NewEmotionRuleSO> rules)
    {
        if (_bodyControl)
        {
            _bodyControl.UpdateTemporaryActs(rules);
        }
    }

    public void ResetActsToDefault()
    {
        if (_bodyControl)
        {
            _bodyControl.ResetActsToDefault();
        }
    }

    public void SetLipsyncState(bool state)
    {
        _isLipsyncPlayed = state;
        // Toggling the Ulipsync component together with the flag keeps lipsync and the LateUpdate
        // pose from both driving the parameters.
        _lipsyncControl.Ulipsync.enabled = state;
    }

    public void ManualChangeColor(Color bgColor)
    {
        // An empty array leaves all renderer colours unchanged.
        if (_matchWithBg.Length <= 0)
        {
            return;
        }

        foreach (CubismRenderer target in _matchWithBg)
        {
            target.Color = bgColor;
        }
    }

    public void StartPose(NewEmotion emotion, string phoneme, float value)
    {
        HandleEmotion(emotion, NewAct.Entrance);
        // Find returns null when no mapping has this Id, which turns the LateUpdate pose off.
        _tempMappings = _lipsyncControl.PhonemMappings.Find(x => x.Id == phoneme);
        _coef = value;
    }

    public void SetBlendshape(NewEmotion newEmotion)
    {
        // Subscribed to the body controller's OnChangeEmotion in Init, so body emotion changes
        // select the facial expression.
        HandleEmotion(newEmotion, NewAct.Entrance);
    }

    private void SetMainModelPosition()
    {
        _mainModel.transform.SetParent(null);
        _mainModel.transform.SetParent(Camera.main.transform);
        // Places the model at a fixed local offset of -7 on z in front of the camera, with no
        // local rotation.
        _mainModel.transform.localPosition = new Vector3(0, 0, -7);
        _mainModel.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    private void Init()
    {
        // The settings are assets, so the override is written into the shared expression data for
        // every user of them.
        if (_useOverrideFade)
        {
            foreach (var setting in _cubismEmotionSettings)
            {
                setting.dataForCharacter.FadeInTime = _fadeTime;
                setting.dataForCharacter.FadeOutTime = _fadeTime;
            }
        }

        SetLipsyncState(false);
        _bodyControl.OnChangeEmotion += SetBlendshape;
        // Fired after lipsync is disabled and the emotion subscription is in place, so listeners
        // can start driving emotions.
        OnLive2dInitDone?.Invoke();
    }
}
