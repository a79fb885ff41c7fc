/*
 * Wires a focus button and two sliders to the camera of the currently loaded body model. Awake
 * enables each control and registers its callback. Every callback resolves the camera again
 * through CheckCamera and does nothing when no camera is found, so the controls can be used before
 * a model exists.
 */
using SolriBex.Viewer;
using SolriBex.Viewer.Manager;
using VelreLin.Tool.UI;
using UnityEngine;

public class CameraSetupInternalTool : MonoBehaviour
{
   [SerializeField] AssetBuilder assetBuilder;
   [SerializeField] UISettingButtonSub focusCamBtn;
   [SerializeField] UISettingItemValueInput zAxisSlider;
   [SerializeField] UISettingItemValueInput yAxisSlider;
   private void Awake()
   {
      focusCamBtn.Enabled(true);
      zAxisSlider.Enabled(true);
      yAxisSlider.Enabled(true);

      focusCamBtn.OnPressed = SetFocusCam;
      zAxisSlider.Init(0, 0, 1, SetZAxisValue);
      yAxisSlider.Init(0, -2, 2, SetYAxisValue);
   }

   private void SetFocusCam()
   {
      var camera = CheckCamera();
      if (camera == null) return;
      // Besides making this camera the focus camera, it also allows zooming, which the Z slider
      // relies on.
      camera.SetTargetedCamAsFocusCam(true);
      camera.CanZoom = true;
   }

   private void SetZAxisValue(float val)
   {
      var camera = CheckCamera();
      if (camera == null) return;
      camera.HandleZoomValue(val);
   }
   
   private void SetYAxisValue(float val)
   {
      var camera = CheckCamera();
      if (camera == null) return;
      camera.HandleYAxisCamOffset(val);
   }

   /// <summary>
   /// Returns null when no body model is loaded. Otherwise it returns the targetedCamera from the
   /// model's CharacterEntity.
   /// </summary>
   private CameraShowcaseManager CheckCamera()
   {
      if (assetBuilder.CurrentBodyModel == null) return null;
      return assetBuilder.CurrentBodyModel.GetComponent<CharacterEntity>().targetedCamera;
   }
}
