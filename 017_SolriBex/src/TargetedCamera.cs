/*
 * Drives a Cinemachine FreeLook camera that orbits, pans and zooms around a target object. Input
 * comes from mouse drags, scroll, one-finger drags and pinches, and values also arrive from
 * presets, the Handle* setters and the direct setters. A TargetedCameraData preset fills the
 * shared zoom, speed, limit and focus state, and then ResetCam moves the view to a mid-range pose.
 * Pan input and the tweened base focus point combine into _currentFocusPoint, which
 * UpdateCamOffset writes into the CinemachineCameraOffset. Zoom moves that offset's depth and the
 * head target between the preset's bounds. Drag, scroll and pinch change the camera only while the
 * matching CanRotateOrbit, CanPan or CanZoom flag is true.
 */
using SolriBex.DataManagement.Enum;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using SolriBex.DataManagement.Data;
using System;

public class TargetedCamera : CameraShowcaseManager
{
    /// <summary>
    /// Filled in the inspector; if it is still empty when AssignTargetTransform runs, it is taken
    /// from a CinemachineFreeLook on this same object.
    /// </summary>
    [SerializeField] private CinemachineFreeLook _freeLookCamera;
    /// <summary>
    /// Several setup paths return early while this is missing. Its m_Offset carries both the pan
    /// focus (x, y) and the zoom depth (z).
    /// </summary>
    [SerializeField] private CinemachineCameraOffset _cameraOffset;
    /// <summary>
    /// Orbit X-axis value that ResetCam rotates to; set by the orientation overload of
    /// AssignTargetedCameraData.
    /// </summary>
    private float yRotOffset;
    /// <summary>
    /// True from a left press that starts off UI until that button is released; mouse drags are
    /// read only while it is set.
    /// </summary>
    private bool _buttonDown;

    public bool IsOverUI => EventSystem.current.IsPointerOverGameObject();

    public CamBasePositionType CamFocusType
    {
        get => _camFocusType;
        // Setting the type restarts the tween of the base focus point toward the matching
        // CamFocusData entry.
        set
        {
            _camFocusType = value;
            UpdateBaseFocusPoint();
        }
    }

    public override void SetCameraFocusType(string type)
    {
        // If parsing fails, camType holds the enum's default value, and that type is still
        // applied.
        Enum.TryParse(type, out CamBasePositionType camType);
        SetCameraFocusType(camType);
    }

    public override void SetCameraFocusType(CamBasePositionType type)
    {
        CamFocusType = type;
    }


    private void Start()
    {
        ResetCam();
    }

    /// <summary>
    /// Applies values in the listed order. The zoom bounds are set before HandleZoomValue, so its
    /// lerp uses them. The Can* flags change only after it, so that zoom takes effect only if
    /// zooming was already enabled.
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
        // Each rig call rebuilds a whole orbit from the cached height and radius, so height and
        // radius are set in pairs for each rig.
        HandleOrbitRigHeightValue(CinemachineOrbitType.Top, data.TopRigHeight);
        HandleOrbitRigRadiusValue(CinemachineOrbitType.Top, data.TopRigRadius);
        HandleOrbitRigHeightValue(CinemachineOrbitType.Middle, data.MiddleRigHeight);
        HandleOrbitRigRadiusValue(CinemachineOrbitType.Middle, data.MiddleRigRadius);
        HandleOrbitRigHeightValue(CinemachineOrbitType.Bottom, data.BottomRigHeight);
        HandleOrbitRigRadiusValue(CinemachineOrbitType.Bottom, data.BottomRigRadius);
    }
    
    /// <summary>
    /// Creates an empty HeadLevel child under parent to serve as the follow and look-at target;
    /// OnDestroy later destroys that object.
    /// </summary>
    internal override void CreateNewTargetCamera(Transform parent)
    {
        GameObject head = new GameObject("HeadLevel");
        head.transform.parent = parent;
        AssignTargetTransform(head.transform);
    }

    public override void AssignTargetTransform(Transform target)
    {
        if(_cameraOffset == null)
        {
            return;
        }
        if(_freeLookCamera == null)
        {
            _freeLookCamera = GetComponent<CinemachineFreeLook>();
        }
        _targetTransform = target;
        _targetParent = target;
        _targetTransform.parent = _targetParent;
        _freeLookCamera.Follow = _targetTransform;
        _freeLookCamera.LookAt = _targetTransform;
        // Empty axis names stop Cinemachine from reading input axes itself, so the orbit moves
        // only through the values this class writes.
        _freeLookCamera.m_XAxis.m_InputAxisName = "";
        _freeLookCamera.m_YAxis.m_InputAxisName = "";
        // Starts the orbit at 180 on the X axis; a later ResetCam replaces this with yRotOffset.
        _freeLookCamera.m_XAxis.Value = 180;

    }

    public override void Check()
    {
        base.Check();
        Debug.LogWarning("Child Object");
    }

    private void Update()
    {
        // Handled once a frame. HandleMouseInput ignores presses and scrolls over UI itself but
        // still sees a release there, so a drag ends; touch is handled only off UI.
        HandleMouseInput();
        if(!IsPointerOverUI())
        {
            HandleTouchInput();
        }

        if (_cameraOffset == null)
        {
            return;
        }



        // Re-caching the size when the window changes keeps two things current: the pixel
        // normalisation in UpdateTouchedPosition and the aspect scaling of the focus point.
        if (Screen.width != _screenWidth || Screen.height != _screenHeight)
        {
            UpdateScreenSize();
        }
    }
    bool IsPointerOverUI()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }
    public override void AssignTargetedCameraData(string value, float yRotOffset = 0)
    {
        Enum.TryParse(value, out CameraOrientation orientation);
        AssignTargetedCameraData(orientation);
    }

    public override void AssignTargetedCameraData(CameraOrientation cameraOrientation, float yRotOffset = 0)
    {
        if (cameraOrientation == CameraOrientation.Landscape)
        {
            AssignTargetedCameraData(_initialCameraData);
        }
        else
        {
            // The preset overload overwrites _initialCameraData, so the landscape preset is saved
            // here and restored afterwards; a later landscape switch therefore still gets it.
            var landscapeData = _initialCameraData;
            AssignTargetedCameraData(_initialPotraitCameraData);
            _initialCameraData = landscapeData;

        }

        // The offset is stored only after the preset call. The ResetCam inside that call therefore
        // still rotates with the previous offset.
        this.yRotOffset = yRotOffset;
    }

    /// <summary>
    /// Copies a preset into the live camera and into the zoom, speed, limit and focus fields, then
    /// ResetCam re-applies rotation, zoom and pan with them.
    /// </summary>
    public override void AssignTargetedCameraData(TargetedCameraData cameraData)
    {
        if (_cameraOffset == null)
        {
            return;
        }
        if(_freeLookCamera == null)
        {
            return;
        }
        // Places the target at the preset's head height in local space; _targetTransform must
        // already be assigned.
        _targetTransform.transform.localPosition = new Vector3(0, cameraData.YHeadOffset, 0);

        // The applied preset becomes the initial data, so a later landscape switch reuses the most
        // recently applied non-portrait preset.
        _initialCameraData = cameraData;
        _cameraOffset.m_Offset = new Vector3(0, 0, cameraData.ZCamOffset);
        _freeLookCamera.m_Lens.FieldOfView = cameraData.LensFieldOfView;
        // Orthographic presets start at MinZoomOrtho, the size for zoom level 0.
        if (cameraData.IsCamOrthographic)
        {
            _freeLookCamera.m_Lens.ModeOverride = LensSettings.OverrideModes.Orthographic;
            _freeLookCamera.m_Lens.OrthographicSize = cameraData.MinZoomOrtho;

        }
        else
        {
            _freeLookCamera.m_Lens.ModeOverride = LensSettings.OverrideModes.Perspective;

        }
        // Orbit slots 0, 1 and 2 are top, middle and bottom, the same slots
        // SetFreelookOrbitalRigValue indexes by CinemachineOrbitType.
        _freeLookCamera.m_Orbits[0] = cameraData.TopRig;
        _freeLookCamera.m_Orbits[1] = cameraData.MiddleRig;
        _freeLookCamera.m_Orbits[2] = cameraData.BottomRig;

        _minZoomTargetPos = cameraData.MinZoomTargetPos;
        _maxZoomTargetPos = cameraData.MaxZoomTargetPos;

        _minZoomOffset = cameraData.MinZoomOffset;
        _maxZoomOffset = cameraData.MaxZoomOffset;

        _minOrthoZoomSize = cameraData.MinZoomOrtho;
        _maxOrthoZoomSize = cameraData.MaxZoomOrtho;
        _zoomSpeed = cameraData.ZoomSpeed;
        _rotationSpeed = cameraData.RotationSpeed;
        _xRotationSens = cameraData.XRotationSens;
        _yRotationSens = cameraData.YRotationSens;
        _panSpeed = cameraData.PanSpeed;
        _xPanSens = cameraData.XPanSens;
        _yPanSens = cameraData.YPanSens;

        // This is the preset's own List object, so edits made by SetFocusTypeAxis change the
        // preset's entries.
        _camFocusDatas = cameraData.CamFocusDatas;

        _panXLimit = cameraData.PanXLimit;
        _panYLimit = cameraData.PanYLimit;


        disablePan = cameraData.DisablePan;
        disableRotation = cameraData.DisableRotation;
        disableZoom = cameraData.DisableZoom;

        // ResetCam runs with the new bounds and speeds, so zoom 0.5 lands midway between the
        // preset's min and max.
        ResetCam();
    }

    private void UseInitialTargetedCamData()
    {
        AssignTargetedCameraData(_initialCameraData);
    }

    public override void ResetCam()
    {
        _touchPosition = Vector2.zero;
        _isMousePressing = false;
        _isTouchPressing = false;
        // Every Can* flag is turned on just long enough to pass the gates in
        // HandleCameraOrbitRotate, ZoomCamera and HandleCameraPan. Afterwards all are turned off,
        // so input moves nothing until a caller enables them again.
        CanRotateOrbit = true;
        CanZoom = true;
        CanPan = true;
        // Y axis 0.5 is the middle of the FreeLook's vertical range. Zoom 0.5 puts a perspective
        // camera halfway between the zoom offsets: min z -2 and max z -6 give -4.
        HandleCameraOrbitRotate(new Vector2(yRotOffset, 0.5f));
        ZoomCamera(0.5f);
        HandleCameraPan(Vector2.zero);
        CanRotateOrbit = false;
        CanZoom = false;
        CanPan = false;
        // The last three calls recompute the aspect ratio, restart the focus tween and rebuild the
        // offset from the reset pan.
        UpdateScreenSize();
        UpdateBaseFocusPoint();
        UpdateCamOffset();
    }

    public override void SetTargetedCamAsFocusCam(bool value)
    {
        _isFocus = value;
        // Cinemachine blends to the live virtual camera with the highest priority, so 100 makes
        // this camera win over cameras at 10.
        _freeLookCamera.Priority = _isFocus ? 100 : 10;
    }

    public void UpdateScreenSize()
    {
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
        // _aspectRatio scales the focus point in UpdateFocusPosition and divides vertical pan in
        // UpdateTouchedPosition.
        _aspectRatio = _screenWidth / _screenHeight;
        HandleScreenSizeUpdated();
    }

    public override void HandleFOVChanges(float value)
    {
        _freeLookCamera.m_Lens.FieldOfView = value;
    }

    public override void HandlePanXLimitChange(float val)
    {
        _panXLimit = val;
    }

    public override void HandlePanYLimitChange(float val)
    {
        _panYLimit = val;
    }

    public override void HandleCamOffsetChange(float val)
    {
        // Replaces the whole offset, so pan x and y are cleared until UpdateCamOffset next
        // rewrites them.
        _cameraOffset.m_Offset = new Vector3(0, 0, val);
    }

    public override void HandleMinZoomTargetChange(float val)
    {
        // Only the y of the zoom target endpoint changes; then the current zoom level is
        // re-applied.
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

    public override void HandleYAxisCamOffset(float value)
    {
        _cameraOffset.m_Offset.y = value;
    }

    public override void HandleSetMinZoomValue(float value)
    {
        // The value becomes a depth along z only: -3 gives (0, 0, -3).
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
            _freeLookCamera.m_Lens.NearClipPlane = value;
        }
        else
        {
            _freeLookCamera.m_Lens.FarClipPlane = value;
        }
    }

    public override void HandleOrbitRigHeightValue(CinemachineOrbitType type, float value)
    {
        SetFreelookOrbitalRigValue(type, value, false);
    }

    public override void HandleOrbitRigRadiusValue(CinemachineOrbitType type, float value)
    {
        SetFreelookOrbitalRigValue(type, value, true);
    }
    
    public override void HandleFocusTypeXAxisValue(CamBasePositionType type, float value)
    {
        SetFocusTypeAxis(type, value, true);
    }
    
    public override void HandleFocusTypeYAxisValue(CamBasePositionType type, float value)
    {
        SetFocusTypeAxis(type, value, false);
    }

    public override void HandleHeadOffsetValue(float val)
    {
        if (_freeLookCamera.LookAt == null)
        {
            return;
        }

        // Sets the look-at object's world position, not its local one, with x and z forced to 0.
        _freeLookCamera.LookAt.gameObject.transform.position = new Vector3(0, val, 0);
    }

    /// <summary>
    /// Writes the pressing flag through the out parameter. Starting a press needs touchPosition,
    /// which becomes the reference point for the next drag delta.
    /// </summary>
    private void ToggleIsTouching(out bool flagParam, bool isTouching, Vector2? touchPosition = null)
    {
        flagParam = isTouching;

        if (flagParam)
        {
            _touchPosition = touchPosition.Value;
        }
    }

    private void UpdateTouchedPosition(Vector2 touchPosition)
    {
        // Pixel movement since the last frame is divided by the screen size, so the same fraction
        // of the screen turns the camera equally at any resolution: 100 px on a 1000 px screen
        // gives 0.1.
        Vector2 delta = touchPosition - _touchPosition;

        float normalizedDeltaX = delta.x / _screenWidth;
        float normalizedDeltaY = delta.y / _screenHeight;

        // One drag feeds both orbit and pan, and CanRotateOrbit and CanPan decide which one moves.
        // With delta x 0.1, rotation speed 100 and sensitivity 1, the X axis gains 10. Pan x drops
        // by 0.1 times pan speed and sensitivity, and pan y is also divided by the aspect ratio.
        HandleCameraOrbitRotate(new Vector2(_freeLookCamera.m_XAxis.Value + normalizedDeltaX * _rotationSpeed * _xRotationSens,
            _freeLookCamera.m_YAxis.Value - normalizedDeltaY * _rotationSpeed * _yRotationSens));
        HandleCameraPan(new Vector2(_additionalPanPosition.x - normalizedDeltaX * _panSpeed * _xPanSens,
            _additionalPanPosition.y - normalizedDeltaY * _panSpeed * _yPanSens / _aspectRatio));

        // Storing the new position makes the next delta relative to this frame, not to the start
        // of the drag.
        _touchPosition = touchPosition;
    }

    private void HandleCameraOrbitRotate(Vector2 orbitValue)
    {
        if (CanRotateOrbit && _freeLookCamera != null)
        {
            _freeLookCamera.m_XAxis.Value = orbitValue.x;
            _freeLookCamera.m_YAxis.Value = orbitValue.y;

            // currentRotation and OnRotate change only when the rotation is actually applied.
            currentRotation = orbitValue;
            OnRotate?.Invoke();
        }
    }

    /// <summary>
    /// Updates the cached height or radius of one rig, then writes a fresh orbit built from both
    /// cached values. The other value comes from the cache, not from the orbit a preset set.
    /// </summary>
    private void SetFreelookOrbitalRigValue(CinemachineOrbitType type, float value, bool isRadius)
    {
        CinemachineFreeLook.Orbit topRig = new CinemachineFreeLook.Orbit();
        switch (type)
        {
            case CinemachineOrbitType.Top:
                if (isRadius)
                {
                    _topRigRadius = value;
                }
                else
                {
                    _topRigHeight = value;
                }

                topRig.m_Height = _topRigHeight;
                topRig.m_Radius = _topRigRadius;
                break;
            case CinemachineOrbitType.Middle:
                if (isRadius)
                {
                    _midRigRadius = value;
                }
                else
                {
                    _midRigHeight = value;
                }

                topRig.m_Height = _midRigHeight;
                topRig.m_Radius = _midRigRadius;
                break;
            case CinemachineOrbitType.Bottom:
                if (isRadius)
                {
                    _botRigRadius = value;
                }
                else
                {
                    _botRigHeight = value;
                }

                topRig.m_Height = _botRigHeight;
                topRig.m_Radius = _botRigRadius;
                break;
        }

        // The enum value is cast to the m_Orbits slot index.
        _freeLookCamera.m_Orbits[(int)type] = topRig;
    }
    
    /// <summary>
    /// Edits every entry of the given type in place, which works because entries are reference
    /// objects, then re-tweens toward the possibly moved focus point.
    /// </summary>
    private void SetFocusTypeAxis(CamBasePositionType type, float value, bool isX)
    {
        foreach (var focusDatas in _camFocusDatas)
        {
            if (focusDatas.Type == type)
            { 
                if (isX)
                {
                    focusDatas.FocusPoint.x = value;
                }
                else
                {
                    focusDatas.FocusPoint.y = value;
                }
            }
        }
        UpdateBaseFocusPoint();
    }

    private void HandleCameraPan(Vector2 panPosition)
    {
        if (CanPan && _freeLookCamera != null)
        {
            float xLimit = _panXLimit;
            float yLimit = _panYLimit;
            if (_freeLookCamera.m_Lens.Orthographic)
            {
                // Orthographic limits grow with zoom by the ratio of max to min size. Sizes 5 and
                // 20 at zoom 0.5 give Lerp(1, 4, 0.5) = 2.5, so a limit of 1 becomes 2.5.
                float val = Mathf.Lerp(1f, _maxOrthoZoomSize / _minOrthoZoomSize, _zoomLevel);
                xLimit *= val;
                yLimit *= val;
            }

            // Pan is clamped to plus or minus the limit on each axis before it enters the focus
            // point.
            _additionalPanPosition =
                new Vector2(Mathf.Clamp(panPosition.x, -xLimit, xLimit), Mathf.Clamp(panPosition.y, -yLimit, yLimit));
            UpdateFocusPosition();
            
            OnPanHandled?.Invoke();
            OnPan?.Invoke();
        }
    }

    protected override void UpdateBaseFocusPoint()
    {
        var focusData = _camFocusDatas.Find(data => data.Type == _camFocusType);
        if (focusData == null)
        {
            return;
        }

        // Tweens _basePanPosition to the first entry matching the current focus type over 0.5
        // seconds, rebuilding the offset on every tween step; with no match, the base stays where
        // it is.
        DOTween.To(() => _basePanPosition, x => _basePanPosition = x,
            focusData.FocusPoint, 0.5f).OnUpdate(UpdateFocusPosition);
    }

    private void UpdateFocusPosition()
    {
        // Base and pan are added, then scaled by the aspect ratio: base (0.1, 0.2), pan (0.1, 0)
        // and aspect 2 give (0.4, 0.4).
        _currentFocusPoint = new Vector2(_basePanPosition.x + _additionalPanPosition.x,
                    _basePanPosition.y + _additionalPanPosition.y) * _aspectRatio;
        UpdateCamOffset();
    }

    private void UpdateCamOffset()
    {
        if(_freeLookCamera == null)
        {
            return;
        }
        if (_freeLookCamera.m_Lens.Orthographic)
        {
            // Orthographic mode keeps the full focus offset, since zoom there changes the lens
            // size instead.
            _cameraOffset.m_Offset = new Vector3(_currentFocusPoint.x, _currentFocusPoint.y, _camZoomOffset.z);
        }
        else
        {
            // Perspective mode shrinks the sideways offset as zoom rises, to x times (1 - zoom /
            // 2): focus x 0.4 at zoom 1 gives 0.2. In both modes z comes from the zoom lerp.
            _cameraOffset.m_Offset = new Vector3(_currentFocusPoint.x - _currentFocusPoint.x * _zoomLevel * 0.5f,
                _currentFocusPoint.y - _currentFocusPoint.y * _zoomLevel * 0.5f, _camZoomOffset.z);
        }
    }

    /// <summary>
    /// Unlike the drag path, this skips CanRotateOrbit, currentRotation and OnRotate.
    /// </summary>
    public void HandleDirectRotation(float x, float y)
    {
        _freeLookCamera.m_XAxis.Value = x;
        _freeLookCamera.m_YAxis.Value = y;
    }

    /// <summary>
    /// Skips CanPan, the orthographic limit scaling and the pan events.
    /// </summary>
    public void HandleDirectPan(float x, float y)
    {
        _additionalPanPosition =
            new Vector2(Mathf.Clamp(x, -_panXLimit, _panXLimit), Mathf.Clamp(y, -_panYLimit, _panYLimit));
        UpdateFocusPosition();
    }

    /// <summary>
    /// Skips CanZoom and works in both lens modes through HandleZoomLevelChanged.
    /// </summary>
    public void HandleDirectZoom(float zoomLevel)
    {
        _zoomLevel = Mathf.Clamp(zoomLevel, 0, 1);
        HandleZoomLevelChanged();
    }

    private void HandleMouseInput()
    {
        if(Input.GetMouseButtonDown(0))
        {
            if(!IsOverUI)
            {

                _buttonDown = true;
            }
        }
        // Scroll adds to the zoom level, scaled by zoom speed: level 0.5, scroll 0.1 and speed 2
        // give 0.7.
        float scrollWheelValue = Input.GetAxis("Mouse ScrollWheel");
        if (scrollWheelValue != 0 && !IsOverUI)
        {
            ZoomCamera(_zoomLevel + scrollWheelValue * _zoomSpeed);
            OnZoomHandled?.Invoke();
        }

        if(!_buttonDown)
        {
            return;
        }
        // The first held frame only records the start point, so the first delta is measured from
        // there. On the release frame GetMouseButton is already false, so the pressing flag clears
        // before _buttonDown does.
        if (_isMousePressing == false)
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
        if(Input.GetMouseButtonUp(0))
        {
            _buttonDown = false;
        }
    }

    private void HandleTouchInput()
    {
        if (_isTouchPressing == false)
        {
            // A one-finger drag starts on a frame with exactly one touch. With two or more fingers
            // the drag is neither updated nor ended, and it ends only once every finger is lifted.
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
                ToggleIsTouching( out _isTouchPressing, false);
            }
        }

        if (Input.touchCount >= 2)
        {
            Touch touch0 = Input.GetTouch(0);
            Touch touch1 = Input.GetTouch(1);
            float currentDistance = Vector2.Distance(touch0.position, touch1.position);
            // offsetDistance is the previous finger distance minus the current one, so spreading
            // the fingers gives a negative value and raises the level. Going from 300 to 320 px
            // with zoom speed 1 adds 0.2.
            float offsetDistance = Vector2.Distance(touch0.position - touch0.deltaPosition,
                touch1.position - touch1.deltaPosition) - currentDistance;

            ZoomCamera(_zoomLevel + (-1) * offsetDistance * _zoomSpeed * 0.01f);
        }
    }

    private void ZoomCamera(float zoomAmount)
    {
        if (CanZoom && _freeLookCamera != null)
        {
            if (_freeLookCamera.m_Lens.Orthographic)
            {
                // With zoomAmount 0 the size is min.
                _zoomLevel = Mathf.Clamp(zoomAmount, 0, 1);
                // Sizes 5 and 20 at level 0.25 give Lerp(20, 5, 0.75) = 8.75.
                float size = Mathf.Lerp(_maxOrthoZoomSize, _minOrthoZoomSize,
                    1f - _zoomLevel);
                // The orthographic branch stores _zoomLevel too, so later zoom steps start from
                // the new level.
                _freeLookCamera.m_Lens.OrthographicSize = Mathf.Clamp(size, _minOrthoZoomSize, _maxOrthoZoomSize);
            }
            else
            {
                // Perspective zoom moves the offset depth and the target rather than the lens.
                _zoomLevel = Mathf.Clamp(zoomAmount, 0, 1);
                HandleZoomLevelChanged();
            }
        }
    }

    /// <summary>
    /// Re-applies the stored _zoomLevel; the zoom-bound setters call this so new bounds show at
    /// once.
    /// </summary>
    protected override void HandleZoomLevelChanged()
    {
        if (_freeLookCamera.m_Lens.Orthographic)
        {
            float size = Mathf.Lerp(_maxOrthoZoomSize, _minOrthoZoomSize,
                1f - _zoomLevel);
            _freeLookCamera.m_Lens.OrthographicSize = Mathf.Clamp(size, _minOrthoZoomSize,
                _maxOrthoZoomSize);
        }
        else
        {
            if (_cameraOffset != null)
            {
                // At zoom 0 the offset and target sit at their min values, and at zoom 1 at their
                // max values.
                _camZoomOffset = Vector3.Lerp(_minZoomOffset, _maxZoomOffset, _zoomLevel);
                UpdateCamOffset();
            }

            if (_targetTransform != null)
            {
                _targetTransform.localPosition = Vector3.Lerp(_minZoomTargetPos, _maxZoomTargetPos,
                    _zoomLevel);
            }
        }

        OnZoom?.Invoke();
    }

    private void OnDestroy()
    {
        // Destroys the object that AssignTargetTransform set as target and parent, such as the
        // HeadLevel object made by CreateNewTargetCamera.
        if (_targetParent != null)
        {
            Destroy(_targetParent.gameObject);
        }
    }

    public override void SetPosition(Vector2 pan, Vector2 rotation, float zoom)
    {
        // Zoom goes last, so its offset rebuild uses the new pan.
        HandleDirectPan(pan.x, pan.y);
        HandleDirectRotation(rotation.x, rotation.y);
        HandleDirectZoom(zoom);
    }

    public override bool IsOnOrigin()
    {
        // The cast drops z, so only the pan part of the offset is checked, using Unity's
        // approximate Vector2 equality.
        return (Vector2)_cameraOffset.m_Offset == Vector2.zero;
    }
}
