/*
 * Lets the user pick one of three camera views (full body, head, recording studio) and tune that
 * view's height, Y rotation and zoom. The owner supplies one CollectionCameraData per view through
 * SetCameraData. SelectCameraView then disables the active view's button and re-initialises the
 * three inputs from that view's stored values and ranges. Each input change is written back into
 * the stored object for the current view and then reported through OnCameraPosition,
 * OnCameraRotation or OnCameraZoom, so the objects handed in by the owner are edited in place.
 * SetCameraData must have run for a view before that view is selected.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UICameraMenu : UIDialog
    {
        /// <summary>
        /// Raised by BtnSelectCamera. This and the other callbacks are invoked directly, so each
        /// must be set before its button or input is used.
        /// </summary>
        public Action OnSelectCamera;
        public Action<CameraViewType> OnSetCameraView;
        public Action<CameraViewType, float> OnCameraPosition;
        public Action<CameraViewType, float> OnCameraRotation;
        public Action<CameraViewType, float> OnCameraZoom;
        
        [Header("=== UI ===")] 
        [SerializeField] private UISettingButtonSub uiBtnBody;
        [SerializeField] private UISettingButtonSub uiBtnHead;
        [SerializeField] private UISettingButtonSub uiBtnRecordingStudio;
        [SerializeField] private UISettingItemValueInput uiTransformUpDown;
        [SerializeField] private UISettingItemValueInput uiTransformRotationY;
        [SerializeField] private UISettingItemValueInput uiTransformZoom;

        /// <summary>
        /// Until a view is selected this holds the enum's default value. RefreshSetting reselects
        /// whatever it holds.
        /// </summary>
        private CameraViewType currentView;
        private Dictionary<CameraViewType, CollectionCameraData> dataView = new Dictionary<CameraViewType, CollectionCameraData>();
        private CollectionCameraData dataBody;
        private CollectionCameraData dataHead;
        private CollectionCameraData dataRecordingStudio;
        
        /// <summary>
        /// Button handlers are assigned with =, so calling Init again replaces them instead of
        /// adding more.
        /// </summary>
        public void Init()
        {
            uiBtnBody.OnPressed = InternalOnSelectCameraBody;
            uiBtnHead.OnPressed = InternalOnSelectCameraHead;
            uiBtnRecordingStudio.OnPressed = InternalOnSelectCameraRecording;

            uiTransformUpDown.Enabled(true);
            uiTransformRotationY.Enabled(true);
            uiTransformZoom.Enabled(true);
        }

        /// <summary>
        /// Views other than the three handled ones are ignored. The object is kept by reference, so
        /// later input edits change the caller's data.
        /// </summary>
        public void SetCameraData(CameraViewType view, CollectionCameraData data)
        {
            switch (view)
            {
                case CameraViewType.FullBody:
                    dataBody = data;
                    break;
                case CameraViewType.Head:
                    dataHead = data;
                    break;
                case CameraViewType.RecordingStudio:
                    dataRecordingStudio = data;
                    break;
            }
        }
        
        public void RefreshSetting()
        {
            SelectCameraView(currentView);
        }
        
        /// <summary>
        /// Each button is disabled only while its own view is active, so the current view cannot be
        /// pressed again. A view whose data was never set leaves cameraData null in the switch
        /// below.
        /// </summary>
        public void SelectCameraView(CameraViewType view)
        {
            currentView = view;
            
            uiBtnBody.Enabled(view != CameraViewType.FullBody);
            uiBtnHead.Enabled(view != CameraViewType.Head);
            uiBtnRecordingStudio.Enabled(view != CameraViewType.RecordingStudio);

            CollectionCameraData cameraData = null;
            switch (currentView)
            {
                case CameraViewType.FullBody:   cameraData = dataBody; break;
                case CameraViewType.Head:   cameraData = dataHead; break;
                case CameraViewType.RecordingStudio:   cameraData = dataRecordingStudio; break;
            }
            
            // Each input gets the stored value and the range's x and y. Because edits are written
            // back into the stored data, reselecting a view starts from its last edited values.
            uiTransformUpDown.Init(cameraData.PosYDefault, cameraData.PosYRange.x, cameraData.PosYRange.y, InternalOnMoveY);
            uiTransformRotationY.Init(cameraData.RotationY, cameraData.RotationYRange.x, cameraData.RotationYRange.y, InternalOnRotateY);
            uiTransformZoom.Init(cameraData.ZoomDefault, cameraData.ZoomRange.x, cameraData.ZoomRange.y, InternalOnZoom);
        }

        /// <summary>
        /// Returns the stored zoom, which already includes edits made through the zoom input. An
        /// unhandled view returns 0.
        /// </summary>
        public float GetZoomValue(CameraViewType view)
        {
            switch (view)
            {
                case CameraViewType.FullBody:   return dataBody.ZoomDefault;
                case CameraViewType.Head:   return dataHead.ZoomDefault;
                case CameraViewType.RecordingStudio:   return dataRecordingStudio.ZoomDefault;
            }

            return 0;
        }
        
        /// <summary>
        /// The owner is told about the new view before the menu updates its buttons and inputs.
        /// </summary>
        public void InternalOnSelectCameraBody()
        {
            OnSetCameraView(CameraViewType.FullBody);
            SelectCameraView(CameraViewType.FullBody);
        }

        public void InternalOnSelectCameraHead()
        {
            OnSetCameraView(CameraViewType.Head);
            SelectCameraView(CameraViewType.Head);
        }
        
        public void InternalOnSelectCameraRecording()
        {
            OnSetCameraView(CameraViewType.RecordingStudio);
            SelectCameraView(CameraViewType.RecordingStudio);
        }

        /// <summary>
        /// The argument is discarded and the input's current value is read instead. That value is
        /// stored for the current view before OnCameraPosition is raised.
        /// </summary>
        void InternalOnMoveY(float value)
        {
            value = uiTransformUpDown.GetValue();
            
            switch (currentView)
            {
                case CameraViewType.FullBody:   dataBody.PosYDefault = value; break;
                case CameraViewType.Head:   dataHead.PosYDefault = value; break;
                case CameraViewType.RecordingStudio:   dataRecordingStudio.PosYDefault = value; break;
            }
            
            OnCameraPosition(currentView, value);
        }

        /// <summary>
        /// Same pattern as InternalOnMoveY, but writes RotationY and raises OnCameraRotation.
        /// </summary>
        void InternalOnRotateY(float value)
        {
            value = uiTransformRotationY.GetValue();
            
            switch (currentView)
            {
                case CameraViewType.FullBody:   dataBody.RotationY = value; break;
                case CameraViewType.Head:   dataHead.RotationY = value; break;
                case CameraViewType.RecordingStudio:   dataRecordingStudio.RotationY = value; break;
            }
            
            OnCameraRotation(currentView, value);
        }
        
        /// <summary>
        /// The zoom is stored before OnCameraZoom fires, so a handler calling GetZoomValue already
        /// gets the new value.
        /// </summary>
        void InternalOnZoom(float value)
        {
            value = uiTransformZoom.GetValue();

            switch (currentView)
            {
                case CameraViewType.FullBody:   dataBody.ZoomDefault = value; break;
                case CameraViewType.Head:   dataHead.ZoomDefault = value; break;
                case CameraViewType.RecordingStudio:   dataRecordingStudio.ZoomDefault = value; break;
            }
            
            OnCameraZoom(currentView, value);
        }
        
        public void BtnSelectCamera()
        {
            OnSelectCamera();
        }
    }
}
