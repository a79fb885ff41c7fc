/*
 * Drives a viewer camera rig built from three nested transforms, one each for height, yaw and zoom
 * distance, using per-view settings kept in a dictionary keyed by view type. Init must run first,
 * because it fills that dictionary and adds the input controller. The controller's height and yaw
 * increments feed back into the current view's settings and refresh the UI. The class also manages
 * post-processing volumes on the active Cinemachine virtual camera, keeping a base profile in the
 * first slot and an override in the last. It sets the lens field of view and the background color
 * as well.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using VelreLin.Extension;
using UnityEngine;
using UnityEngine.Rendering;

using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;

namespace SolriBex.Viewer.Manager
{
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// Invoked without a null check after increments and skeleton fitting, so it must be
        /// assigned before those run.
        /// </summary>
        public Action OnRefreshCameraUI;

        /// <summary>
        /// Holds one mutable settings object per view. Setters write into it, so a view keeps its
        /// last height, yaw and zoom when switched away and back.
        /// </summary>
        Dictionary<CameraViewType, CollectionCameraData> dataView = new Dictionary<CameraViewType, CollectionCameraData>();

        [Header("=== Camera Main ===")]
        [SerializeField] Transform trCamera;
        /// <summary>
        /// Height, yaw and zoom are applied to these three transforms, which every view shares.
        /// </summary>
        [SerializeField] Transform trPositionY;
        [SerializeField] Transform trRotationY;
        [SerializeField] Transform trZoom;

        /// <summary>
        /// Slot 0 holds the base profile and the last slot holds the override; the list is filled
        /// lazily from the active virtual camera.
        /// </summary>
        [SerializeField] List<Volume> volumes = new List<Volume>();

        [Header("=== Camera Background ===")]
        [SerializeField] Camera cameraBackground;

        /// <summary>
        /// The view whose settings are on the rig; it starts as FullBody after Init.
        /// </summary>
        CameraViewType currentView;

        Material renderCharacterOutlineMaterial;

        ViewerCameraController viewerCameraController;

        //..................................................
        public void Init()
        {            
            // Viewer camera contoller service
            ViewerCameraInit();
        }

        //..................................................
        #region VIEWER CAMERA
        private void ViewerCameraInit()
        {
            // Controller input is routed to the current view's settings, so drags change whichever
            // view is active.
            viewerCameraController = gameObject.AddComponent<ViewerCameraController>();
            viewerCameraController.OnIncrementPositionY = IncrementPositionY;
            viewerCameraController.OnRotateY = RotateY;

            SetDefaultData();
            SetCameraView(CameraViewType.FullBody);
        }
        private void SetDefaultData()
        {
            // Dictionary.Add throws on an existing key, so calling Init a second time fails here.
            // The Range values are stored, but this class never clamps to them.
            dataView.Add(CameraViewType.FullBody, new CollectionCameraData()
            {
                PosYDefault = 0f,
                PosYRange   = new Vector2(-3f, 3f),
                RotationY   = 0f,
                RotationYRange = new Vector2(-120, 120f),
                ZoomDefault = 12f,
                ZoomRange   = new Vector2(3f, 150f)
            });
            dataView.Add(CameraViewType.Head, new CollectionCameraData()
            {
                PosYDefault    = 0f,
                PosYRange      = new Vector2(0f, 3f),
                RotationY      = 0f,
                RotationYRange = new Vector2(-120, 120f),
                ZoomDefault    = 3f,
                ZoomRange      = new Vector2(1f, 30f)
            });
            dataView.Add(CameraViewType.RecordingStudio, new CollectionCameraData()
            {
                PosYDefault    = 0f,
                PosYRange      = new Vector2(0f, 3f),
                RotationY      = 0f,
                RotationYRange = new Vector2(-120, 120f),
                ZoomDefault    = 3f,
                ZoomRange      = new Vector2(1f, 30f)
            });
        }
        public void ViewerCameraState(bool state)
        {
            Debug.Log("ViewerCameraState(" + state.ToString() + ")");
            viewerCameraController.State(state);
        }

        #endregion

        //..................................................
        #region POST PROCESSING
        public void SetPostProcessingState(bool state)
        {
            Debug.Log("SetPostProcessingState(" + state.ToString() + ")");
            // Looks only under this object, including inactive children, and not at the volumes
            // list kept for the virtual camera.
            Volume volume = gameObject.GetComponentInChildren<Volume>(true);
            if (!volume)
            {
                Debug.LogError("No Volume found below the Camera Manager.");
                return;
            }
            volume.enabled = state;
        }
        public void SetVolumeProfile(VolumeProfile volumeProfile)
        {
            if (!volumeProfile)
            {
                Debug.LogError("VolumeProfile is null.");
                return;
            }

            // A cached base volume gets the new profile straight away. Otherwise the first volume
            // under the active virtual camera is adopted, or a new one with priority 0 is added.
            if (volumes != null && volumes.Count > 0)
            {
                volumes[0].profile = volumeProfile;
                return;
            }

            Volume[] volume = GetVolumes();
            if (volume.Length > 0)
            {                
                volumes.Add(volume[0]);
            }
            else
            {
                volumes.Add(AddVolume(0));
            }

            volumes[0].profile = volumeProfile;
        }
        public void SetVolumeProfileOverride(VolumeProfile volumeProfile)
        {
            // Keeps two volumes: the override goes into the last slot, never into the base slot 0.
            while (volumes.Count < 2)
            {
                // Each added volume takes its list index as its priority. Starting from an empty
                // list, this adds priority 0 and then priority 1, so the override outranks the
                // base.
                volumes.Add(AddVolume(volumes.Count));
            }

            volumes[volumes.Count - 1].profile = volumeProfile;
        }
        public void SetVolumesState(bool state)
        {
            // Switches every cached volume, base and override alike.
            foreach (var item in volumes)
            {
                item.enabled = state;
            }
        }

        #endregion

        public CameraViewType GetViewType()
        {
            return currentView;
        }
        public void SetViewType(CameraViewType view)
        {
            SetCameraView(view);
        }
        //..................................................        
        public Color GetBackgroundColor()
        {
            return cameraBackground.backgroundColor;
        }
        public void SetBackgroundColor(Color color)
        {
            cameraBackground.backgroundColor = color;            
        }

        public void SelectInScene()
        {
            Debug.Log("Editor Feature only.");
        }

        public void SelectVolumeProfile(string profileName)
        {
            Debug.Log("Editor Feature only.");
        }

        //..................................................
        public float GetPositionY()
        {
            return GetData(currentView).PosYDefault;
        }
        /// <summary>
        /// Writes the view's stored height and moves the shared rig at once, even when that view is
        /// not the current one.
        /// </summary>
        public void SetCameraPosition(CameraViewType view, float value)
        {
            CameraPosition(GetData(view), value);
        }
        public void SetCurrentCameraPosition(float value)
        {
            CameraPosition(GetData(currentView), value);
        }
        public void IncrementPositionY(float value)
        {
            CameraIncrementPositionY(GetData(currentView), value);
        }

        //..................................................
        public float GetEulerAngleY()
        {
            return GetData(currentView).RotationY;
        }
        public void SetCameraRotation(CameraViewType view, float value)
        {
            CameraRotation(GetData(view), value);
        }
        //Incremental Y angle rotation
        public void RotateY(float value)
        {
            CameraRotate(GetData(currentView), value);
        }

        //..................................................
        public float GetZoom()
        {
            return GetData(currentView).ZoomDefault;
        }
        public void SetCameraZoom(CameraViewType view, float value)
        {
            CameraZoom(GetData(view), value);
        }


        /// <summary>
        /// Stores the value in the Head and FullBody settings only; both calls set the same active
        /// virtual camera lens.
        /// </summary>
        public void SetCameraFOV(float value)
        {
            CameraFOV(GetData(CameraViewType.Head), value);
            CameraFOV(GetData(CameraViewType.FullBody), value);
        }

        //--------------------------------------------------
        public void SetCameraPositionFromSkeleton(Transform trRoot)
        {
            if (!trRoot) return;

            // The Head view's height becomes the head bone's world height. If that bone is missing
            // nothing changes. If the second bone is missing, the head height is stored but not
            // applied.
            Transform head = trRoot.FindTransform("head");
            if (head)
            {
                dataView[CameraViewType.Head].PosYDefault = head.position.y;
            }
            else
            {
                Debug.LogError("head bone no found");
                return;
            }

            Transform body = trRoot.FindTransform("head_m_end_def");
            if (!body)
            {
                Debug.LogError("head_m_end_def bone no found");
                return;
            }
            // The full-body height is the midpoint between that bone and the root: a root at 0 and
            // a bone at 1.8 give 0.9.
            dataView[CameraViewType.FullBody].PosYDefault = (body.position.y + trRoot.position.y) * 0.5f;

            // Reapplies the current view so a changed height takes effect, then refreshes the UI.
            SetCameraView(currentView);

            OnRefreshCameraUI();
        }

        //..................................................
        public void SetRenderCharacterOutlineWidth(float value)
        {            
            renderCharacterOutlineMaterial.SetFloat("",value);
        }

        //--------------------------------------------------
        #region PRIVATE
        void CameraIncrementPositionY(CollectionCameraData data, float value)
        {            
            // This is a relative move: a height of 1 and an increment of 0.25 leave 1.25 in the
            // settings and on the rig.
            data.PosYDefault += value;
            trPositionY.localPosition = new Vector3(0, data.PosYDefault, 0);

            // Update UI
            OnRefreshCameraUI();
        }
        void CameraPosition(CollectionCameraData data, float value)
        {
            data.PosYDefault = value;
            trPositionY.localPosition = new Vector3(0, value, 0);
        }

        //--------------------------------------------------
        void CameraRotation(CollectionCameraData data, float value)
        {            
            data.RotationY = value;
            trRotationY.localEulerAngles = new Vector3(0, value, 0);
        }
        void CameraRotate(CollectionCameraData data, float value)
        {
            // Angles accumulate without wrapping, so repeated turns can carry the stored value
            // past 360.
            data.RotationY += value;
            trRotationY.localEulerAngles = new Vector3(0, data.RotationY, 0);

            // Update UI
            OnRefreshCameraUI();
        }

        //--------------------------------------------------
        void CameraZoom(CollectionCameraData data, float value)
        {
            data.ZoomDefault = value;
            // Zoom is a distance pulled back along local negative Z, so 12 puts the zoom transform
            // at z = -12.
            trZoom.localPosition = new Vector3(0, 0, -value);
        }
        void CameraFOV(CollectionCameraData data, float value)
        {
            // The value is stored first, so the settings keep it even when the lens is not
            // reached.
            data.FieldOfView = value;

            CinemachineBrain brain = Camera.main.GetComponent<CinemachineBrain>();
            CinemachineVirtualCamera cameraMain = null;

            if (brain == null)
            {
                Debug.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return;
            }
            // Only a CinemachineVirtualCamera has its lens written here; any other kind of virtual
            // camera ends in the error branch.
            cameraMain = brain.ActiveVirtualCamera as CinemachineVirtualCamera;

            if (cameraMain == null)
            {
                Debug.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return;
            }

            cameraMain.m_Lens.FieldOfView = value;
        }

        //--------------------------------------------------
        void SetCameraView(CameraViewType view)
        {
            currentView = view;
            // Changing view only moves the rig; the field of view is not reapplied.
            ApplyData(GetData(view));
        }

        void ApplyData(CollectionCameraData data)
        {
            // Position
            trPositionY.localPosition   = new Vector3(0, data.PosYDefault,0);
            trRotationY.localEulerAngles = new Vector3(0, data.RotationY, 0);
            trZoom.localPosition       = new Vector3(0, 0, -data.ZoomDefault);
        }

        #endregion
        #region PUBLIC
        public Camera MainCamera()
        {
            return Camera.main;
        }
        /// <summary>
        /// Returns null for a view with no entry. The callers above use the result directly, so
        /// only FullBody, Head and RecordingStudio can be passed to them.
        /// </summary>
        public CollectionCameraData GetData(CameraViewType view)
        {
            if (!dataView.ContainsKey(view))
            {
                return null;
            }
            return dataView[view];
        }

        #endregion
        #region VOLUME
        Volume[] GetVolumes()
        {
            CinemachineBrain brain = MainCamera().GetComponent<CinemachineBrain>();
            if (!brain)
            {
                Debug.LogError("CinemachineBrain no found on " + MainCamera()?.ToString() + ".");
                return null;
            }

            if (brain.ActiveVirtualCamera == null)
            {
                Debug.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return null;
            }

            // Includes inactive volumes, and returns null after logging when there is no brain or
            // no active virtual camera.
            return brain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentsInChildren<Volume>(true);
        }
        Volume AddVolume(int priority = 0)
        {
            CinemachineBrain brain = MainCamera().GetComponent<CinemachineBrain>();
            if (!brain)
            {
                Debug.LogError("CinemachineBrain no found on " + MainCamera()?.ToString() + ".");
                return null;
            }

            if (brain.ActiveVirtualCamera == null)
            {
                Debug.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return null;
            }

            Volume volume = brain.ActiveVirtualCamera.VirtualCameraGameObject.AddComponent<Volume>();
            // Where volumes overlap the higher priority wins, which is how the override in the
            // last slot takes precedence.
            volume.priority = priority;
            return volume;
        }
        #endregion

        public void Clear()
        {
            List<Volume> removeVolumes = new List<Volume>();
            // Starts at 1 so the base volume stays. The others are copied out first so the list is
            // not changed while it is being walked; they are then removed and their components
            // destroyed.
            for (int i = 1; i < volumes.Count; i++)
            {
                removeVolumes.Add(volumes[i]);
            }
            foreach (var removeVolume in removeVolumes)
            {
                volumes.Remove(removeVolume);
                Destroy(removeVolume);
            }
        }
    }
}
