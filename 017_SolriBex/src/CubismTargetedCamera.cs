/*
 * Drives a Cinemachine virtual camera that frames a target from mouse and touch input: dragging
 * pans, and the scroll wheel and a two-finger pinch zoom by changing the lens orthographic size.
 * CameraShowcaseManager holds the shared tuning fields and permission flags, with virtual hooks
 * that do nothing until CubismTargetedCamera overrides them. Each frame, Update reads input and
 * turns drags into an additional pan offset, clamped by zoom-scaled limits. That offset is added
 * to a base focus point, tweened with DOTween toward the preset for the current focus type, then
 * multiplied by the aspect ratio and written into the CinemachineCameraOffset. Presets
 * (TargetedCameraData) and DojoCameraData push in new lens, zoom, pan and toggle values, and
 * applying a preset ends with ResetCam, which recentres zoom and pan.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SolriBex.DataManagement.Enum;
using SolriBex.DataManagement.Data;

/// <summary>
/// Base class holding the tuning state for showcase cameras; most hooks here are empty, so a plain
/// instance reacts to little beyond SetShowcaseData's zoom toggle.
/// </summary>
public class CameraShowcaseManager : MonoBehaviour
{
    [SerializeField] protected Transform _targetTransform;
    [SerializeField] protected Transform _targetParent;

    /// <summary>
    /// The pressing flags persist between frames and record whether a drag began earlier, so the
    /// next frame pans by the delta instead of starting over.
    /// </summary>
    [SerializeField] protected bool _isTouchPressing;
    [SerializeField] protected bool _isMousePressing;
    [SerializeField] protected bool _isFocus;

    [Space(8)]
    [SerializeField] protected TargetedCameraData _initialCameraData;
    [SerializeField] protected TargetedCameraData _initialPotraitCameraData;

    [Space(8)]
    [SerializeField] protected float _zoomLevel;
    [SerializeField] protected Vector3 _minZoomTargetPos;
    [SerializeField] protected Vector3 _maxZoomTargetPos;
    [SerializeField] protected Vector3 _minZoomOffset;
    [SerializeField] protected Vector3 _maxZoomOffset;
    [SerializeField] protected Vector3 _camZoomOffset;

    [Space(8)]
    protected Vector2 currentRotation;
    [SerializeField] protected float _rotationSpeed;
    [SerializeField] protected float _xRotationSens;
    [SerializeField] protected float _yRotationSens;

    [Space]
    [SerializeField] protected CinemachineOrbitType _camOrbitType;
    [SerializeField] protected float _topRigHeight;
    [SerializeField] protected float _topRigRadius;
    [SerializeField] protected float _midRigHeight;
    [SerializeField] protected float _midRigRadius;
    [SerializeField] protected float _botRigHeight;
    [SerializeField] protected float _botRigRadius;

    [Space(8)]
    [SerializeField] protected float _panSpeed;
    [SerializeField] protected float _xPanSens;
    [SerializeField] protected float _yPanSens;
    [SerializeField] protected CamBasePositionType _camFocusType;
    [SerializeField] protected List<CamFocusData> _camFocusDatas;
    /// <summary>
    /// The camera offset is (base + additional) times the aspect ratio: base comes from the focus
    /// preset through a tween, additional from dragging.
    /// </summary>
    [SerializeField] protected Vector2 _basePanPosition;
    [SerializeField] protected Vector2 _additionalPanPosition;
    [SerializeField] protected Vector2 _currentFocusPoint;
    [SerializeField] protected float _panXLimit;
    [SerializeField] protected float _panYLimit;

    [Space(4)]
    [SerializeField] protected float _screenWidth;
    [SerializeField] protected float _screenHeight;
    [SerializeField] protected float _aspectRatio;

    [SerializeField] protected bool _canZoom;
    [SerializeField] protected bool _canRotateOrbit;
    [SerializeField] protected bool _canPan;

    /// <summary>
    /// Preset-driven disables that override the matching _can* toggles in the properties below.
    /// </summary>
    protected bool disableZoom;
    protected bool disableRotation;
    protected bool disablePan;

    public Action OnZoomHandled;
    public Action OnPanHandled;

    public Action OnZoom;
    public Action OnPan;
    public Action OnRotate;

    /// <summary>
    /// True only when the toggle is on and the preset does not disable it; for example, _canZoom
    /// true with disableZoom true gives false. The setter writes only the toggle.
    /// </summary>
    public bool CanZoom { 
        get { return _canZoom && !disableZoom; }
        set { _canZoom = value; }
    }
    public bool CanRotateOrbit
    {
        get { return _canRotateOrbit && !disableRotation; }
        set { _canRotateOrbit = value; }
    }

    public bool CanPan
    {
        get { return _canPan && !disablePan;}
        set { _canPan = value; }
    }

    public float ZoomLevel { get { return _zoomLevel; } set { _zoomLevel = value; } }
    public Vector2 CurrentAdditionalPanPosition { get { return _additionalPanPosition; } set { _additionalPanPosition = value; } }
    public Vector2 CurrentRotation { get { return currentRotation; } set { currentRotation = value; } } 

    /// <summary>
    /// The base version copies only the zoom toggle; the subclass override applies the full set of
    /// values.
    /// </summary>
    public virtual void SetShowcaseData(DojoCameraData data)
    {
        _canZoom = data.CanZoomToggled;
    }

    protected virtual void UpdateBaseFocusPoint()
    {
    }

    protected virtual void HandleZoomLevelChanged()
    {
    }

    public virtual void HandlePanXLimitChange(float val)
    {
    }
    public virtual void HandlePanYLimitChange(float val)
    {
    }
    public virtual void HandleCamOffsetChange(float val)
    {
    }
    public virtual void HandleMinZoomTargetChange(float val)
    {
    }

    public virtual void HandleMaxZoomTargetChange(float val)
    {

    }

    public virtual void HandleSetMinZoomValue(float value)
    {
    }
    public virtual void HandleSetMaxZoomValue(float value)
    {
    }
    public virtual void HandleClipPlane(float value, bool isNear)
    {
    }
    public virtual void HandleFOVChanges(float value)
    {
    }

    public virtual void HandleHeadOffsetValue(float val)
    {

    }

    public virtual void HandleOrbitRigHeightValue(CinemachineOrbitType type, float value)
    {

    }
    public virtual void HandleOrbitRigRadiusValue(CinemachineOrbitType type, float value)
    {

    }
    public virtual void HandleFocusTypeXAxisValue(CamBasePositionType type, float value)
    {

    }
    public virtual void HandleFocusTypeYAxisValue(CamBasePositionType type, float value)
    {

    }

    public virtual void AssignTargetTransform(Transform target)
    {

    }
    public virtual void AssignTargetedCameraData(TargetedCameraData cameraData)
    {

    }

    internal virtual void CreateNewTargetCamera(Transform parent)
    {

    }

    public virtual void AssignTargetedCameraData(string cameraOrientation, float yRotOffset = 0)
    {

    }
    public virtual void AssignTargetedCameraData(CameraOrientation cameraOrientation, float yRotOffset = 0)
    {

    }

    public virtual void SetTargetedCamAsFocusCam(bool value)
    {

    }

    public virtual void HandleZoomValue(float value)
    {
    }

    public virtual void HandleYAxisCamOffset(float value)
    {
    }

    public virtual void SetCameraFocusType(string type)
    {
    }

    public virtual void SetCameraFocusType(CamBasePositionType type)
    {
    }

    public virtual void ResetCam()
    {
    }

    public virtual void SetPosition(Vector2 pan, Vector2 rotation, float zoom)
    {
    }

    public virtual bool IsOnOrigin()
    {
        return true;
    }
    public virtual void Check()
    {
        Debug.LogWarning("Parent Object");
    }

    /// <summary>
    /// Orthographic size range used by zoom: ZoomCamera maps level 0 to _minOrthoZoomSize and level
    /// 1 to _maxOrthoZoomSize, and HandleCameraPan uses their ratio to widen the pan limits.
    /// </summary>
    [SerializeField] protected Vector2 _touchPosition = Vector2.zero;
    [SerializeField] protected float _minOrthoZoomSize = 5f;
    [SerializeField] protected float _maxOrthoZoomSize = 20f;
    [SerializeField] protected float _zoomSpeed = 1f;
}

/// <summary>
/// Pairs a focus type with the base pan point the camera tweens to when that type is selected;
/// because it is a class, SetFocusTypeAxis can edit list entries in place.
/// </summary>
[Serializable]
public class CamFocusData
{
    public CamBasePositionType Type;
    public Vector2 FocusPoint;
}

public class CubismTargetedCamera : CameraShowcaseManager
{
    [SerializeField] private CinemachineVirtualCamera _vcam;
    [SerializeField] private CinemachineCameraOffset _cameraOffset;

    private float yRotOffset;

    /// <summary>
    /// Setting the type starts a tween of the base pan point toward the matching preset entry.
    /// </summary>
    public CamBasePositionType CamFocusType {
        get { return _camFocusType;}
        set{ _camFocusType = value; UpdateBaseFocusPoint();}
    }

    /// <summary>
    /// Begins from a centred state: half zoom, no drag offset and the current screen size.
    /// </summary>
    private void Start()
    {
        ResetCam();
    }

    /// <summary>
    /// Creates an empty child GameObject under parent and adopts it as the target when a camera
    /// offset is assigned, so OnDestroy later destroys it along with this component.
    /// </summary>
    internal override void CreateNewTargetCamera(Transform parent)
    {
        GameObject target = new GameObject("HeadLevel");
        target.transform.parent = parent;

        AssignTargetTransform(target.transform);
    }

    /// <summary>
    /// Does nothing without a CinemachineCameraOffset. Both target fields end up pointing at the
    /// same transform, which is the one OnDestroy destroys.
    /// </summary>
    public override void AssignTargetTransform(Transform target)
    {
        if (_cameraOffset == null)
        {
            return;
        }

        _targetTransform = target;
        _targetParent = target;

        _targetTransform.parent = _targetParent;
    }

    /// <summary>
    /// Applies each value through its Handle method, so the same refreshes run as for individual
    /// edits, then sets the three toggles; the toggles take effect only where the preset's disable
    /// flags are off.
    /// </summary>
    public override void SetShowcaseData(DojoCameraData data)
    {
        HandlePanXLimitChange(data.PanXLimit);
        HandlePanYLimitChange(data.PanYLimit);
        HandleCamOffsetChange(data.CamZOffset);
        HandleMinZoomTargetChange(data.MinZoomTargetOffset);
        HandleMaxZoomTargetChange(data.MaxZoomTargetOffset);
        HandleSetMinZoomValue(data.MinZoomOffset);
        HandleSetMaxZoomValue(data.MaxZoomOffset);
        HandleClipPlane(data.NearClip, true);
        HandleClipPlane(data.FarClip, false);
        HandleFOVChanges(data.Fov);
        HandleHeadOffsetValue(data.HeadYOffset);

        HandleZoomValue(data.ZoomAmount);

        CanZoom = data.CanZoomToggled;
        CanRotateOrbit = data.CanRotateToggled;
        CanPan = data.CanPanToggled;

        Debug.Log("Can Zoom " + CanZoom);
    }

    /// <summary>
    /// Skipped entirely while no CinemachineCameraOffset is assigned. Mouse and touch are both
    /// polled every frame, and the screen size is compared each frame so that a resize or rotation
    /// refreshes the aspect ratio and focus offset.
    /// </summary>
    private void Update()
    {
        if (_cameraOffset == null)
        {
            return;
        }

        HandleMouseInput();
        HandleTouchInput();

        if (Screen.width != _screenWidth ||
            Screen.height != _screenHeight)
        {
            UpdateScreenSize();
        }
    }

    /// <summary>
    /// If the string names no CameraOrientation value, TryParse leaves orientation at the enum's
    /// default value, and that orientation is applied.
    /// </summary>
    public override void AssignTargetedCameraData(string value, float yRotOffset = 0)
    {
        CameraOrientation orientation;
        Enum.TryParse<CameraOrientation>(value, out orientation);
        AssignTargetedCameraData(orientation);
    }

    /// <summary>
    /// Any orientation other than Landscape applies the portrait preset.
    /// </summary>
    public override void AssignTargetedCameraData(CameraOrientation value, float yRotOffset = 0)
    {
        if (value == CameraOrientation.Landscape)
        {
            AssignTargetedCameraData(_initialCameraData);
        }
        else
        {
            // Applying a preset overwrites _initialCameraData, so the landscape preset is saved
            // first and restored afterwards; without this, a later Landscape call would reapply
            // the portrait preset.
            var landscapeData = _initialCameraData;
            AssignTargetedCameraData(_initialPotraitCameraData);
            _initialCameraData = landscapeData;
        }

        this.yRotOffset = yRotOffset;
    }

    /// <summary>
    /// Copies every preset value into the camera and fields, then ResetCam recentres zoom and pan
    /// within the new ranges. Returns without change if no CinemachineCameraOffset is assigned;
    /// _targetTransform must already be set.
    /// </summary>
    public override void AssignTargetedCameraData(TargetedCameraData cameraData)
    {
        if (_cameraOffset == null)
        {
            return;
        }

        _targetTransform.transform.localPosition = new Vector3(0,cameraData.YHeadOffset, 0);
        // The applied preset becomes _initialCameraData, so UseInitialTargetedCamData reapplies the
        // last applied non-portrait preset.
        _initialCameraData = cameraData;

        _cameraOffset.m_Offset = new Vector3(0, 0, cameraData.ZCamOffset);
        _vcam.m_Lens.FieldOfView = cameraData.LensFieldOfView;
        _minZoomTargetPos = cameraData.MinZoomTargetPos;
        _maxZoomTargetPos = cameraData.MaxZoomTargetPos;
        _minZoomOffset = cameraData.MinZoomOffset;
        _maxZoomOffset = cameraData.MaxZoomOffset;
        _minOrthoZoomSize = cameraData.MinZoomOrtho;
        _maxOrthoZoomSize = cameraData.MaxZoomOrtho;
        _zoomSpeed = cameraData.ZoomSpeed;
        _panSpeed = cameraData.PanSpeed;
        _xPanSens = cameraData.XPanSens;
        _yPanSens = cameraData.YPanSens;
        _camFocusDatas = cameraData.CamFocusDatas;
        _panXLimit = cameraData.PanXLimit;
        _panYLimit = cameraData.PanYLimit;
        // The disable flags are written before ResetCam, so a preset that disables zoom or pan
        // also stops ResetCam's own zoom and pan calls from applying.
        disablePan = cameraData.DisablePan;
        disableRotation = cameraData.DisableRotation;
        disableZoom = cameraData.DisableZoom;
        ResetCam();
    }

    private void UseInitialTargetedCamData()
    {
        AssignTargetedCameraData(_initialCameraData);
    }

    /// <summary>
    /// Zoom and pan are switched on only for the two recentring calls, because ZoomCamera and
    /// HandleCameraPan do nothing while they are off. Both toggles are left off afterwards, so
    /// input cannot zoom or pan until CanZoom or CanPan is set true again. With sizes 5 and 20,
    /// zoom 0.5 gives an orthographic size of 12.5.
    /// </summary>
    public override void ResetCam()
    {
        _touchPosition = Vector2.zero;

        _isMousePressing = false;
        _isTouchPressing = false;

        CanZoom = true;
        CanPan = true;

        ZoomCamera(0.5f);
        HandleCameraPan(Vector2.zero);

        CanZoom = false;
        CanPan = false;

        // The screen size is updated before the focus tween starts, so the aspect ratio the tween
        // multiplies by is current.
        UpdateScreenSize();
        UpdateBaseFocusPoint();
        UpdateCamOffset();
    }


    /// <summary>
    /// Cinemachine makes the highest-priority active virtual camera live, so 100 versus 10 lets
    /// this camera take over from others below priority 100.
    /// </summary>
    public override void SetTargetedCamAsFocusCam(bool value)
    {
        _isFocus = value;
        _vcam.Priority = _isFocus ? 100 : 10;
    }

    /// <summary>
    /// The aspect ratio is width over height; for example, 1920 by 1080 gives about 1.78. It scales
    /// both offset axes and divides the vertical drag speed.
    /// </summary>
    public void UpdateScreenSize()
    {
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
        _aspectRatio = _screenWidth/ _screenHeight;

        HandleScreenSizeUpdated();
    }

    public override void HandleFOVChanges(float value)
    {
        _vcam.m_Lens.FieldOfView = value;
    }

    public override void HandlePanXLimitChange(float val)
    {
        _panXLimit = val;
    }
    public override void HandlePanYLimitChange(float val)
    {
        _panYLimit = val;
    }
    /// <summary>
    /// Replaces the whole offset and zeroes x and y; the next UpdateCamOffset writes the focus
    /// point and _camZoomOffset.z over it.
    /// </summary>
    public override void HandleCamOffsetChange(float val)
    {
        _cameraOffset.m_Offset = new Vector3(0, 0, val);
    }
    /// <summary>
    /// Only the y component of the target position changes; the orthographic size is then
    /// recomputed from the current zoom level.
    /// </summary>
    public override void HandleMinZoomTargetChange(float val)
    {
        _minZoomTargetPos.y = val;
        HandleZoomLevelChanged();
    }

    public override void HandleMaxZoomTargetChange(float val)
    {
        _maxZoomTargetPos.y = val;
        HandleZoomLevelChanged();
    }

    public void HandleScreenSizeUpdated()
    {
        UpdateFocusPosition();
    }

    public override void HandleZoomValue(float value)
    {
        ZoomCamera(value);
    }

    /// <summary>
    /// Sets only y; UpdateCamOffset replaces it with the focus point's y on the next pan, resize or
    /// tween step.
    /// </summary>
    public override void HandleYAxisCamOffset(float value)
    {
        _cameraOffset.m_Offset.y = value;
    }

    /// <summary>
    /// Stored as a forward vector, so a value of 3 becomes (0, 0, 3).
    /// </summary>
    public override void HandleSetMinZoomValue(float value)
    {
        _minZoomOffset = Vector3.forward * value;
        HandleZoomLevelChanged();
    }

    public override void HandleSetMaxZoomValue(float value)
    {
        _maxZoomOffset = Vector3.forward * value;
        HandleZoomLevelChanged();
    }

    public override void HandleClipPlane(float value, bool isNear)
    {
        if (isNear)
        {
            _vcam.m_Lens.NearClipPlane = value;
        }
        else
        {
            _vcam.m_Lens.FarClipPlane = value;
        }
    }


    public override void HandleFocusTypeXAxisValue(CamBasePositionType type, float value)
    {
        SetFocusTypeAxis(type, value,true);
    }
    public override void HandleFocusTypeYAxisValue(CamBasePositionType type, float value)
    {
        SetFocusTypeAxis(type, value, false );
    }

    /// <summary>
    /// Moves the LookAt object in world space to x and z of 0 at the given height; does nothing
    /// when the camera has no LookAt.
    /// </summary>
    public override void HandleHeadOffsetValue(float val)
    {
        if(_vcam.LookAt == null)
        {
            return;
        }

        _vcam.LookAt.gameObject.transform.position = new Vector3(0, val, 0);
    }


    /// <summary>
    /// Writes the pressing flag through out and, on press, records the start position so the first
    /// drag frame measures from it; a position must be passed whenever isTouching is true, because
    /// Value is read.
    /// </summary>
    private void ToggleIsTouching(out bool flagParam, bool isTouching, Vector2? touchPosition = null)
    {
        flagParam = isTouching;

        if (flagParam)
        {
            _touchPosition = touchPosition.Value;
        }
    }

    /// <summary>
    /// Converts the pixel movement since the last frame into a fraction of the screen and subtracts
    /// it from the drag offset, so the content follows the pointer. On a 1920 by 1080 screen with
    /// speed and sensitivity 1, a 192 px move right lowers x by 0.1, and a 108 px move up lowers y
    /// by 0.1 divided by about 1.78, roughly 0.056.
    /// </summary>
    private void UpdateTouchedPosition(Vector2 touchPosition)
    {
        Vector2 newPos = touchPosition;
        Vector2 deltaPos = newPos - _touchPosition;

        float moveRatioX = deltaPos.x / _screenWidth;
        float moveRatioY = deltaPos.y / _screenHeight;

        HandleCameraPan(new Vector2(_additionalPanPosition.x - (moveRatioX * _panSpeed * _xPanSens),
            _additionalPanPosition.y - (moveRatioY * _panSpeed * _yPanSens / _aspectRatio)));

        // Storing the new position makes the next frame measure only its own movement.
        _touchPosition = newPos;
    }

    /// <summary>
    /// Every entry of the given type is edited, so duplicate entries all change; the base point
    /// then tweens to the first match.
    /// </summary>
    private void SetFocusTypeAxis( CamBasePositionType type, float value, bool isX)
    {
        foreach(CamFocusData data in _camFocusDatas)
        {
            if(data.Type == type)
            {
                if (isX)
                {
                    data.FocusPoint.x = value;
                }
                else
                {
                    data.FocusPoint.y = value;
                }
            }
        }

        UpdateBaseFocusPoint();
    }

    /// <summary>
    /// Pan limits grow with zoom by the ratio between the orthographic sizes. With sizes 5 and 20
    /// at zoom 0.5, the ratio is 1 + 3 × 0.5 = 2.5, so a limit of 1 allows offsets from -2.5 to
    /// 2.5. Ignored while panning is off or no virtual camera is set.
    /// </summary>
    private void HandleCameraPan(Vector2 panPosition)
    {
        if (CanPan && _vcam != null)
        {
            float xLimit = _panXLimit;
            float yLimit = _panYLimit;

            float ratio = Mathf.Lerp(1, _maxOrthoZoomSize / _minOrthoZoomSize, _zoomLevel);

            xLimit = xLimit * ratio;
            yLimit = yLimit * ratio;

            _additionalPanPosition = new Vector2(Mathf.Clamp(panPosition.x, -xLimit, xLimit),
                Mathf.Clamp(panPosition.y, -yLimit, yLimit));

            UpdateFocusPosition();
        }
    }

    /// <summary>
    /// Returns without change when no entry matches the current focus type. Otherwise the base
    /// point moves over 0.5 seconds and each tween step refreshes the offset, so the camera glides
    /// instead of jumping.
    /// </summary>
    protected override void UpdateBaseFocusPoint()
    {
        CamFocusData updatedData =
            _camFocusDatas.Find(data=> {
                return data.Type == _camFocusType;
                });

        if (updatedData == null)
        {
            return;
        }

        DOTween.To(() => _basePanPosition, x => _basePanPosition = x, updatedData.FocusPoint, 0.5f).OnUpdate(UpdateFocusPosition);
    }

    /// <summary>
    /// Both axes are scaled by the aspect ratio: base (0, 0.5) plus additional (0.1, 0) at 1.78
    /// gives (0.178, 0.89).
    /// </summary>
    private void UpdateFocusPosition()
    {
        _currentFocusPoint = new Vector2((_basePanPosition.x + _additionalPanPosition.x)* _aspectRatio, (_basePanPosition.y + _additionalPanPosition.y)* _aspectRatio);
        UpdateCamOffset();
    }

    /// <summary>
    /// The z component comes from _camZoomOffset, so any z written by the offset handlers is
    /// replaced here.
    /// </summary>
    private void UpdateCamOffset()
    {
        if(_vcam == null)
        {
            return;
        }

        _cameraOffset.m_Offset = new Vector3(_currentFocusPoint.x, _currentFocusPoint.y, _camZoomOffset.z);
    }

    /// <summary>
    /// On the frame the button goes down, only the start position is recorded; panning begins on
    /// the next held frame. Scrolling moves the zoom level by the scroll amount times _zoomSpeed,
    /// and ZoomCamera still clamps it to 0 to 1.
    /// </summary>
    private void HandleMouseInput()
    {
        if (!_isMousePressing)
        {
            if (Input.GetMouseButton(0))
            {
                ToggleIsTouching(out _isMousePressing, true, Input.mousePosition);
            }
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                UpdateTouchedPosition(Input.mousePosition);
            }
            else
            {
                ToggleIsTouching(out _isMousePressing, false);
            }
        }

        float scrollWheel = Input.GetAxis("Mouse ScrollWheel");

        if (scrollWheel != 0)
        {
            ZoomCamera(_zoomLevel + scrollWheel * _zoomSpeed);
        }
    }

    /// <summary>
    /// One finger drags like the mouse. With two or more touches, the pressing flag is left as it
    /// is and no pan is applied; the flag clears only once no touches remain.
    /// </summary>
    private void HandleTouchInput()
    {
        if (!_isTouchPressing)
        {
            if (Input.touchCount == 1)
            {
                ToggleIsTouching(out _isTouchPressing, true, Input.GetTouch(0).position);
            }
        }
        else
        {
            if (Input.touchCount == 1)
            {
                UpdateTouchedPosition(Input.GetTouch(0).position);
            }

            else if (Input.touchCount <= 0)
            {
                ToggleIsTouching(out _isTouchPressing, false);
            }
        }

        if (Input.touchCount >= 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            float currentTouchDist = Vector2.Distance(touchZero.position, touchOne.position);
            // Previous finger distance minus current distance: spreading from 200 to 250 px gives
            // -50, so with _zoomSpeed 1 the zoom level rises by 0.5.
            float distanceDelta = Vector2.Distance(touchZero.position - touchZero.deltaPosition, touchOne.position - touchOne.deltaPosition) - currentTouchDist;

            ZoomCamera(_zoomLevel + (-1) * (distanceDelta * _zoomSpeed * 0.01f));
        }
    }

    /// <summary>
    /// Maps the zoom level to an orthographic size between the limits: with sizes 5 and 20, level
    /// 0.25 gives 20 + (5 − 20) × 0.75 = 8.75. Mathf.Lerp clamps its fraction, so an out-of-range
    /// amount still lands at an end. Does nothing while zooming is off or no virtual camera is set.
    /// </summary>
    private void ZoomCamera(float zoomAmount)
    {
        if (CanZoom && _vcam != null)
        {
            _zoomLevel = Mathf.Clamp01(zoomAmount);
            float ortho = Mathf.Lerp(_maxOrthoZoomSize, _minOrthoZoomSize, 1- zoomAmount);

            _vcam.m_Lens.OrthographicSize = Mathf.Clamp(ortho, _minOrthoZoomSize, _maxOrthoZoomSize);
        }
    }

    /// <summary>
    /// Uses the same mapping as ZoomCamera but reads the stored level and is not gated by CanZoom,
    /// so edits to the zoom settings refresh the lens even while zooming is disabled.
    /// </summary>
    protected override void HandleZoomLevelChanged()
    {
        float ortho = Mathf.Lerp(_maxOrthoZoomSize, _minOrthoZoomSize, 1 - _zoomLevel);

        _vcam.m_Lens.OrthographicSize = Mathf.Clamp(ortho, _minOrthoZoomSize, _maxOrthoZoomSize);
    }

    /// <summary>
    /// Destroys the adopted target object along with this component, including one made by
    /// CreateNewTargetCamera.
    /// </summary>
    private void OnDestroy()
    {
        if (_targetParent != null)
        {
            Destroy(_targetParent.gameObject);
        }
    }
}
