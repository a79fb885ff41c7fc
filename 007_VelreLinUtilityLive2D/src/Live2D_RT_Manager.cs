/*
 * Makes a render texture of the set size during Awake, points the Camera on this GameObject at it,
 * and passes it to the material of the renderer tagged "l2d-cam" under "_Add_Live_Render_Texture".
 * The camera and renderer are looked up before the texture is made, so both can be given it.
 */
using UnityEngine;

namespace VelreLin.Utility.Live2D
{
    public class Live2D_RT_Manager : MonoBehaviour
    {
        [Header("Render Texture Settings")]
        [SerializeField] private int width = 1280;
        [SerializeField] private int height = 1280;

        [Header("--- DEBUG ONLY ---")]
        [SerializeField] private Renderer targetRenderer;
        
        private Camera targetCamera;
        private RenderTexture live2DRT;

        private void Awake()
        {
            targetCamera = GetComponent<Camera>();
            
            // Replaces any renderer set in the inspector; a failed lookup leaves null, and the
            // material step is skipped.
            targetRenderer = GetRenderer();

            CreateRT();
        }

        private Renderer GetRenderer()
        {
            GameObject go = GameObject.FindWithTag("l2d-cam");

            if (go == null)
            {
                Debug.LogError("Live2D_RT_Manager: No 'bk_type_human_msh' GameObject found");
                return null;
            }

            Renderer r = go.GetComponent<Renderer>();

            if (r == null)
            {
                Debug.LogError("Live2D_RT_Manager: No renderer found");
            }
            
            return r;
        }

        private void CreateRT()
        {
            // A depth of 0 gives the texture no depth buffer.
            live2DRT = new RenderTexture(width, height, 0, RenderTextureFormat.Default);
            live2DRT.Create();

            if (targetCamera != null)
            {
                targetCamera.targetTexture = live2DRT;
            }
            
            // Reading material gives this renderer its own material instance, so other renderers
            // sharing the asset don't get the texture.
            if (targetRenderer != null && targetRenderer.material != null)
            {
                targetRenderer.material.SetTexture("_Add_Live_Render_Texture", live2DRT);
            }
        }
    }
}
