/*
 * Edits dojo camera settings for a collection, where the numeric inputs, toggles and two dropdowns
 * together form one DojoCameraData snapshot. Init enables every control, gives each numeric input
 * its start value and range, and routes every edit to InternalOnSettingEdit. That method builds a
 * fresh snapshot with GetData and passes it to OnDataEdit. The collection given to
 * SetCollectionData holds one snapshot per orientation. The orientation dropdown decides which
 * slot SetDefaultValues reads and which slot PressSaveButton or GetCollectionData overwrites.
 * Choosing an orientation or focus type reloads the inputs from the stored slot, discarding
 * unsaved edits.
 */
using System;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
public class UIDojoCameraMenu : MonoBehaviour
{

    /// <summary>
    /// Receives a new DojoCameraData built from the current controls after each edit. It is invoked
    /// directly, so it must be assigned before any control is edited.
    /// </summary>
    public Action<DojoCameraData> OnDataEdit;
    /// <summary>
    /// Raised by PressSaveButton with the same collection object passed to SetCollectionData, after
    /// the current snapshot has been written into it.
    /// </summary>
    public Action<CollectionData> OnSaveData;
    /// <summary>
    /// Raised with the new focus-camera state each time IsFocusCamToggled runs. It is null-checked,
    /// so it may stay unassigned.
    /// </summary>
    public Action<bool> OnDojoCamToggled;

    [SerializeField] private UISettingItemValueInput _fovInput;
    [SerializeField] private UISettingItemValueInput _nearClipInput;
    [SerializeField] private UISettingItemValueInput _farClipInput;
    [SerializeField] private UISettingItemValueInput _zoomLevel;
    [SerializeField] private UISettingItemValueInput _minZoomOffset;
    [SerializeField] private UISettingItemValueInput _maxZoomOffset;
    [SerializeField] private UISettingItemValueInput _topRigHeight;
    [SerializeField] private UISettingItemValueInput _topRigRadius;
    [SerializeField] private UISettingItemValueInput _midRigHeight;
    [SerializeField] private UISettingItemValueInput _midRigRadius;
    [SerializeField] private UISettingItemValueInput _botRigHeight;
    [SerializeField] private UISettingItemValueInput _botRigRadius;
    [SerializeField] private UISettingItemValueInput _panXLimit;
    [SerializeField] private UISettingItemValueInput _panYLimit;
    [SerializeField] private UISettingItemValueInput _headYOffset;
    [SerializeField] private UISettingItemValueInput _camZOffset;
    [SerializeField] private UISettingItemValueInput _minZoomTargetOffset;
    [SerializeField] private UISettingItemValueInput _maxZoomTargetOffset;
    [SerializeField] private UISettingItemValueInput _centerFocusX;
    [SerializeField] private UISettingItemValueInput _centerFocusY;
    [SerializeField] private UISettingItemValueInput _rightFocusX;
    [SerializeField] private UISettingItemValueInput _rightFocusY;
    [SerializeField] private UISettingItemValueInput _leftFocusX;
    [SerializeField] private UISettingItemValueInput _leftFocusY;
    [SerializeField] private UISettingItemToggle _canZoomToggle;
    [SerializeField] private UISettingItemToggle _canRotateToggle;
    [SerializeField] private UISettingItemToggle _canPanToggle;
    [SerializeField] private UISettingItemToggle _isFocusCamToggle;
    [SerializeField] private UISettingDropdown _camOrientationDropdown;
    [SerializeField] private UISettingDropdown _focusTypeDropdown;
    [SerializeField] private UISettingButtonSub _saveButton;
    [SerializeField] private UISettingButtonSub _resetButton;

    /// <summary>
    /// Set by SetCollectionData and edited in place. GetCollectionData, PressSaveButton and
    /// SetDefaultValues(false) dereference it directly, so it must be set before they run.
    /// </summary>
    private CollectionData _data;
    

    public void Init()
    {
        
        _nearClipInput.Enabled(true);
        _farClipInput.Enabled(true);
        _topRigHeight.Enabled(true);
        _topRigRadius.Enabled(true);
        _midRigHeight.Enabled(true);
        _midRigRadius.Enabled(true);
        _botRigHeight.Enabled(true);
        _botRigRadius.Enabled(true);
        _centerFocusX.Enabled(true);
        _centerFocusY.Enabled(true);
        _rightFocusX.Enabled(true);
        _rightFocusY.Enabled(true);
        _leftFocusX.Enabled(true);
        _leftFocusY.Enabled(true);
        _zoomLevel.Enabled(true);
        _minZoomOffset.Enabled(true);
        _maxZoomOffset.Enabled(true);
        _fovInput.Enabled(true);
        _canZoomToggle.Enabled(true);
        _isFocusCamToggle.Enabled(true);
        _camOrientationDropdown.Enabled(true);
        _focusTypeDropdown.Enabled(true);
        _canRotateToggle.Enabled(true);
        _canPanToggle.Enabled(true);
        _resetButton.Enabled(true);
        _saveButton.Enabled(true);
        _panXLimit.Enabled(true);
        _panYLimit.Enabled(true);
        _headYOffset.Enabled(true);
        _camZOffset.Enabled(true);
        _minZoomTargetOffset.Enabled(true);
        _maxZoomTargetOffset.Enabled(true);

        // Each call passes a start value, a minimum and a maximum. Near clip starts at 0.2 within
        // 0.1 to 100, far clip at 100 within 1 to 1000, zoom level at 0 within 0 to 1, and field
        // of view at 45 within 0.1 to 300. The callbacks are null because edits are picked up
        // through the OnEdit handlers below.
        _nearClipInput.Init(0.2f, 0.1f, 100, null);
        _farClipInput.Init(100, 1, 1000, null);
        _zoomLevel.Init(0, 0, 1, null);
        _minZoomOffset.Init(-0.75f, -100, 100, null);
        _maxZoomOffset.Init(0.25f, -100, 100, null);
        _fovInput.Init(45, 0.1f, 300, null);
        _panXLimit.Init(1, -5, 5, null);
        _panYLimit.Init(1, -5, 5, null);
        _headYOffset.Init(0, -5, 5, null);
        _camZOffset.Init(0, -5, 5, null);
        _minZoomTargetOffset.Init(0, -5, 5, null);
        _maxZoomTargetOffset.Init(0, -5, 5, null);
        _topRigHeight.Init(0, -10, 10, null);
        _topRigRadius.Init(0, -10, 10, null);
        _midRigHeight.Init(0, -10, 10, null);
        _midRigRadius.Init(0, -10, 10, null);
        _botRigHeight.Init(0, -10, 10, null);
        _botRigRadius.Init(0, -10, 10, null);
        _centerFocusX.Init(0, -5, 5, null);
        _centerFocusY.Init(0, -5, 5, null);
        _rightFocusX.Init(0, -5, 5, null);
        _rightFocusY.Init(0, -5, 5, null);
        _leftFocusX.Init(0, -5, 5, null);
        _leftFocusY.Init(0, -5, 5, null);

        //bool
        _isFocusCamToggle.Init(false, IsFocusCamToggled);

        //Type
        _camOrientationDropdown.OnDropdownSelected = SelectCameraOrientation;
        // Selection handlers are assigned before the dropdowns' Init. Picking an orientation runs
        // SelectCameraOrientation, which reloads the inputs from that orientation's stored slot.
        _camOrientationDropdown.Init();

        _focusTypeDropdown.OnDropdownSelected = SelectFocusType;
        _focusTypeDropdown.Init();
        
        // Turning zoom on writes the zoom input's current value back into it, while turning it off
        // does nothing here. The separate OnEdit handler below reports the change in both cases.
        _canZoomToggle.Init(false, (bool val) =>
        {
            if (val) _zoomLevel.SetValue(_zoomLevel.GetValue());           
        });

        #region EditSettings
        // Every OnEdit handler ignores its argument and rebuilds the whole snapshot, so each edit
        // reports all settings together.
        _canZoomToggle.OnEdit = (bool value) =>
        {
            InternalOnSettingEdit();
        };
        _fovInput.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _nearClipInput.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _farClipInput.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _zoomLevel.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _minZoomOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _maxZoomOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _topRigHeight.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _topRigRadius.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _midRigHeight.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _midRigRadius.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _botRigHeight.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _botRigRadius.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _panXLimit.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _panYLimit.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _headYOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _camZOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _minZoomTargetOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _maxZoomTargetOffset.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _centerFocusX.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _centerFocusY.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _rightFocusX.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _rightFocusY.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _leftFocusX.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };
        _leftFocusY.OnEdit = (float value) =>
        {
            InternalOnSettingEdit();
        };

        _saveButton.OnPressed = PressSaveButton;
        // Reset reloads the inputs from the stored slot for the current orientation, not from the
        // start values set in Init.
        _resetButton.OnPressed = () =>
        {
            SetDefaultValues(false);
        };
        #endregion
    }

    public void SetCollectionData(CollectionData data)
    {
        _data = data;
    }

    /// <summary>
    /// Writes the current controls into the slot chosen by the orientation dropdown and returns the
    /// same collection object. Calling it therefore changes the stored data just as saving does,
    /// only without raising OnSaveData.
    /// </summary>
    public CollectionData GetCollectionData()
    {
        // With no stored camera data, the settings start from a collection's defaults.
        _data.DojoCameraData ??= new CollectionData().DojoCameraData;

        // Any dropdown value other than exactly "Landscape" writes to the portrait slot.
        if (_camOrientationDropdown.GetValue() == "Landscape")
        {
            _data.DojoCameraData.LandscapeData = GetData();
        }
        else
        {
            _data.DojoCameraData.PotraitData = GetData();
        }

        return _data;
    }

    /// <summary>
    /// With true, it selects Landscape, which reloads the stored landscape slot, then reports the
    /// focus camera as off through IsFocusCamToggled without setting the toggle control. With
    /// false, it copies the current orientation's stored slot into the numeric inputs and sends one
    /// snapshot. Only numeric inputs are loaded, so the four toggles keep their states. Nothing
    /// happens when the collection has no camera data.
    /// </summary>
    public void SetDefaultValues(bool isSetToDefault = false)
    {
        if (isSetToDefault)
        {
            SelectCameraOrientation("Landscape");
            IsFocusCamToggled(false);
            return;
        }

        if (_data.DojoCameraData == null)
        {
            return;
        }

        DojoCameraData cameraData;

        if (_camOrientationDropdown.GetValue() == "Landscape")
        {
            cameraData = _data.DojoCameraData.LandscapeData;
        }
        else
        {
            cameraData = _data.DojoCameraData.PotraitData;
        }

        _fovInput.SetValue(cameraData.Fov);
        _nearClipInput.SetValue(cameraData.NearClip);
        _farClipInput.SetValue(cameraData.FarClip);
        _camZOffset.SetValue(cameraData.CamZOffset);
        _zoomLevel.SetValue(cameraData.ZoomAmount);
        _headYOffset.SetValue(cameraData.HeadYOffset);
        _maxZoomOffset.SetValue(cameraData.MaxZoomOffset);
        _minZoomOffset.SetValue(cameraData.MinZoomOffset);
        _maxZoomTargetOffset.SetValue(cameraData.MaxZoomTargetOffset);
        _minZoomTargetOffset.SetValue(cameraData.MinZoomTargetOffset);
        _centerFocusX.SetValue(cameraData.CenterFocusX);
        _centerFocusY.SetValue(cameraData.CenterFocusY);
        _leftFocusX.SetValue(cameraData.LeftFocusX);
        _leftFocusY.SetValue(cameraData.LeftFocusY);
        _rightFocusX.SetValue(cameraData.RightFocusX);
        _rightFocusY.SetValue(cameraData.RightFocusY);
        _topRigHeight.SetValue(cameraData.TopRigHeight);
        _topRigRadius.SetValue(cameraData.TopRigRadius);
        _midRigHeight.SetValue(cameraData.MiddleRigHeight);
        _midRigRadius.SetValue(cameraData.MiddleRigRadius);
        _botRigHeight.SetValue(cameraData.BottomRigHeight);
        _botRigRadius.SetValue(cameraData.BottomRigRadius);
        _panXLimit.SetValue(cameraData.PanXLimit);
        _panYLimit.SetValue(cameraData.PanYLimit);

        InternalOnSettingEdit();
    }

    /// <summary>
    /// Performs the same write as GetCollectionData, then hands the collection to OnSaveData, which
    /// is invoked directly and must be assigned.
    /// </summary>
    public void PressSaveButton()
    {
        // With no stored camera data, the settings start from a collection's defaults.
        _data.DojoCameraData ??= new CollectionData().DojoCameraData;

        if (_camOrientationDropdown.GetValue() == "Landscape")
        {
            _data.DojoCameraData.LandscapeData = GetData();
        }
        else
        {
            _data.DojoCameraData.PotraitData = GetData();
        }

        

        OnSaveData(_data);
    }

    /// <summary>
    /// Only changes the toggle control and does not call IsFocusCamToggled itself.
    /// </summary>
    public void SetDojoCamState(bool state)
    {
        _isFocusCamToggle.SetValue(state);
    }
    public void AddCamOrientationDropdownList(string[] item)
    {
        _camOrientationDropdown.SetValues(item);
    }

    /// <summary>
    /// Also serves as the orientation dropdown's handler. The value is written into the dropdown
    /// first because SetDefaultValues reads the dropdown to pick the slot.
    /// </summary>
    public void SelectCameraOrientation(string value)
    {
        _camOrientationDropdown.SetValue(value, false);
        SetDefaultValues();
    }

    /// <summary>
    /// The focus type is not part of GetData's snapshot. Selecting one only reloads the numeric
    /// inputs from the stored slot for the current orientation.
    /// </summary>
    public void SelectFocusType(string value)
    {
        _focusTypeDropdown.SetValue(value, false);
        SetDefaultValues();
    }

    public void AddFocusTypeDropdownList(string[] item)
    {
        _focusTypeDropdown.SetValues(item);
    }

    /// <summary>
    /// Notifies the owner first. When the focus camera is on, it then clears the zoom, rotate and
    /// pan toggles. Only after that does it send a snapshot, so the snapshot shows those three as
    /// off.
    /// </summary>
    void IsFocusCamToggled(bool value)
    {
        OnDojoCamToggled?.Invoke(value);

        if (value)
        {
            _canZoomToggle.SetValue(false);
            _canRotateToggle.SetValue(false); 
            _canPanToggle.SetValue(false);
        }

        InternalOnSettingEdit();
    }
    /// <summary>
    /// Builds a new object on each call from the current control values alone. It does not read
    /// _data, so it works before SetCollectionData.
    /// </summary>
    private DojoCameraData GetData()
    {
        return new DojoCameraData
        {
            CanZoomToggled = _canZoomToggle.GetValue(),
            CanPanToggled = _canPanToggle.GetValue(),
            CanRotateToggled = _canRotateToggle.GetValue(),
            FocusCamToggled = _isFocusCamToggle.GetValue(),
            Fov = _fovInput.GetValue(),
            NearClip = _nearClipInput.GetValue(),
            FarClip = _farClipInput.GetValue(),
            CamZOffset = _camZOffset.GetValue(),
            ZoomAmount = _zoomLevel.GetValue(),
            HeadYOffset = _headYOffset.GetValue(),
            MaxZoomOffset = _maxZoomOffset.GetValue(),
            MinZoomOffset = _minZoomOffset.GetValue(),
            MaxZoomTargetOffset = _maxZoomTargetOffset.GetValue(),
            MinZoomTargetOffset = _minZoomTargetOffset.GetValue(),
            CenterFocusX = _centerFocusX.GetValue(),
            CenterFocusY = _centerFocusY.GetValue(),
            LeftFocusX = _leftFocusX.GetValue(),
            LeftFocusY = _leftFocusY.GetValue(),
            RightFocusX = _rightFocusX.GetValue(),
            RightFocusY = _rightFocusY.GetValue(),
            TopRigHeight = _topRigHeight.GetValue(),
            TopRigRadius = _topRigRadius.GetValue(),
            MiddleRigHeight = _midRigHeight.GetValue(),
            MiddleRigRadius = _midRigRadius.GetValue(),
            BottomRigHeight = _botRigHeight.GetValue(),
            BottomRigRadius = _botRigRadius.GetValue(),
            PanXLimit = _panXLimit.GetValue(),
            PanYLimit = _panYLimit.GetValue()
        };
    }

    void InternalOnSettingEdit()
    {
        OnDataEdit(GetData());
    }
}
}
