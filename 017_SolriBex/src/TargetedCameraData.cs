/*
 * Stores one camera preset as a Unity asset, created from the Assets menu.
 * TargetedCamera.AssignTargetedCameraData copies it into a FreeLook camera and into its zoom, pan
 * and rotation state. Serialized private fields are exposed through read-only properties, while
 * the three Disable flags are public fields. Each min and max pair gives the values the camera
 * lerps between for zoom levels 0 and 1.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TargetedCamData", menuName = "Targeted Camera Data")]
public class TargetedCameraData : ScriptableObject
{


    /// <summary>
    /// Copied by AssignTargetedCameraData into the camera's matching disable fields.
    /// </summary>
    public bool DisableZoom;

    public bool DisableRotation;

    public bool DisablePan;

    [SerializeField] private float _lensFieldOfView;
    [SerializeField] private float _yHeadOffset;
    [SerializeField] private float _zCamOffset;
    /// <summary>
    /// MinZoomOrtho is applied at zoom 0.
    /// </summary>
    [SerializeField] private float _minOrthoZoomSize = 5;
    /// <summary>
    /// Orthographic size at zoom level 1; its ratio to the min size also scales the pan limits.
    /// </summary>
    [SerializeField] private float _maxOrthoZoomSize = 20;
    [Space, SerializeField] private bool _isCamOrthographic;

    /// <summary>
    /// Written into FreeLook orbit slots 0, 1 and 2.
    /// </summary>
    [SerializeField] private CinemachineFreeLook.Orbit _topRig;
    [SerializeField] private CinemachineFreeLook.Orbit _middleRig;
    [SerializeField] private CinemachineFreeLook.Orbit _bottomRig;


    [SerializeField] private Vector3 _minZoomTargetPos;
    [SerializeField] private Vector3 _maxZoomTargetPos;
    [SerializeField] private Vector3 _minZoomOffset;
    [SerializeField] private Vector3 _maxZoomOffset;

    [SerializeField] private float _zoomSpeed;
    [SerializeField] private float _rotationSpeed;
    [SerializeField] private float _xRotationSens;
    [SerializeField] private float _yRotationSens;
    [SerializeField] private float _panSpeed;
    [SerializeField] private float _xPanSens;
    [SerializeField] private float _yPanSens;

    /// <summary>
    /// Handed over as the same list object, so focus edits made by the camera change this asset's
    /// entries.
    /// </summary>
    [SerializeField] private List<CamFocusData> _camFocusData;
    [SerializeField] private float _panXLimit;
    [SerializeField] private float _panYLimit;

    public float LensFieldOfView => _lensFieldOfView;
    public bool IsCamOrthographic => _isCamOrthographic;
    public CinemachineFreeLook.Orbit TopRig => _topRig;
    public CinemachineFreeLook.Orbit MiddleRig => _middleRig;
    public CinemachineFreeLook.Orbit BottomRig => _bottomRig;
    public Vector3 MinZoomTargetPos => _minZoomTargetPos;
    public Vector3 MaxZoomTargetPos => _maxZoomTargetPos;

    public float MinZoomOrtho => _minOrthoZoomSize;
    public float MaxZoomOrtho => _maxOrthoZoomSize;

    public Vector3 MinZoomOffset => _minZoomOffset;
    public Vector3 MaxZoomOffset => _maxZoomOffset;
    public float ZoomSpeed => _zoomSpeed;
    public float YHeadOffset => _yHeadOffset;
    public float ZCamOffset => _zCamOffset;

    public float RotationSpeed => _rotationSpeed;
    public float XRotationSens => _xRotationSens;
    public float YRotationSens => _yRotationSens;
    public float PanSpeed => _panSpeed;
    public float XPanSens => _xPanSens;
    public float YPanSens => _yPanSens;

    public List<CamFocusData> CamFocusDatas => _camFocusData;


    public float PanXLimit => _panXLimit;
    public float PanYLimit => _panYLimit;
}
