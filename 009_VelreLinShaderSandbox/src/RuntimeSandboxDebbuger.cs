/*
 * Mirrors a UI toggle onto a skinned mesh's material, keeping a rim float property and a matching
 * shader keyword in step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Shader.Sandbox
{
    public class RuntimeSandboxDebbuger : MonoBehaviour
    {
        public Material targetMaterial;
        public SkinnedMeshRenderer targetSMR;
        public Toggle toggle;
        const string propertyName = "_UseTexturedRim";
        void Start()
        {
            // Missing references stop setup here, so no listener is attached.
            if(targetSMR == null || toggle == null)
            {
                Debug.LogError("Assign both targetMaterial and toggle.");
                return;
            }
            targetMaterial = targetSMR.material;
            // Runs before AddListener, so syncing the toggle fires no callback; any value above
            // 0.5 counts as on.
            toggle.isOn = targetMaterial.GetFloat(propertyName) > 0.5f;
            toggle.onValueChanged.AddListener(OnToggleChanged);
        }

        void OnToggleChanged(bool isOn)
        {
            // Writes 1 or 0, matching the keyword state set below.
            targetMaterial.SetFloat(propertyName, isOn ? 1f : 0f);
            string keyword = "USE_TEXTURED_RIM";
            if (isOn)
                targetMaterial.EnableKeyword(keyword);
            else
                targetMaterial.DisableKeyword(keyword);
        }
    }
}
