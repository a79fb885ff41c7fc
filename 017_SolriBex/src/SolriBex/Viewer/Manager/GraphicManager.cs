/*
 * Drives character rendering settings in the viewer. Material edits go through SolriBexShaderData:
 * AssignShaderData applies one data set to every material under a root and then pushes its
 * casted-shadow fields to the ShadowManager singleton, while GetShaderData reads a data set back
 * from each material that already uses the collection's shader.
 * ConvertCharacterToNewShaderPipeline and the legacy helpers move materials off the old
 * TracebackCell shader graph. The remaining methods read and change MSAA, HDR and the quality
 * level on the active URP asset and QualitySettings. Init must run before the shadow methods have
 * any effect.
 */
using UnityEngine;
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Shader.Shadow;
using UnityEngine.Rendering.Universal;

namespace SolriBex.Viewer.Manager
{
    /// <summary>
    /// Applies SolriBexShaderData to character materials, converts materials to the collection's
    /// shader, forwards casted-shadow settings to ShadowManager and changes URP/quality settings.
    /// </summary>
    public class GraphicManager : MonoBehaviour
    {
        #region Serailized fields

        #endregion

        #region Private Variables

        /// <summary>
        /// Taken from ShadowManager.Instance in Init; until then, or when no instance exists, every
        /// shadow method returns without effect.
        /// </summary>
        ShadowManager ShadowManager;
        /// <summary>
        /// CreateNewMaterialPipelineFromOld compares shader names to this exactly, while the other
        /// legacy helpers only require the name to contain it.
        /// </summary>
        const string SHADER_OLD_TracebackCell = "Shader Graphs/TracebackCell 1.5";

        #endregion

        public void Init()
        {
            ShadowManager = ShadowManager.Instance;
        }

        /// <summary>
        /// Goes through Renderer.materials, so every renderer, inactive ones included, gets
        /// instanced copies, and the data lands on those instances rather than on shared material
        /// assets. Shadow settings are sent once per call, after all materials have been handled.
        /// </summary>
        public void AssignShaderData(NFTGroup collection, GameObject goRoot, SolriBexShaderData data, bool setFromCollectionPreset)
        {
            Renderer[] meshes = goRoot.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer mesh in meshes)
            {
                foreach (Material sharedMaterial in mesh.materials)
                {
                    AssignShaderData(collection, sharedMaterial, data, setFromCollectionPreset);
                }
            }

            SetCastedShadowToManager(data);
        }

        public void AssignShaderData(NFTGroup collection, Material mat, SolriBexShaderData data, bool setFromCollectionPreset)
        {
            data.ApplyToMaterial(collection, mat, setFromCollectionPreset);
        }


        #region Convertion

        /// <summary>
        /// Set the material to the new shader pipeline, based on the NFT Group.
        /// Any missing propert will be revert to preset value from SolriBexShaderData.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="goRoot"></param>
        public void ConvertCharacterToNewShaderPipeline(NFTGroup collection, GameObject goRoot)
        {
            UnityEngine.Debug.Log(" (" + collection.ToString() + ", " + goRoot.gameObject.name + ").");

            string shaderName = SolriBexShaderData.ShaderName(collection);


            Renderer[] meshes = goRoot.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer mesh in meshes)
            {
                // Built fresh and assigned back as a whole, because the arrays a renderer returns
                // are copies and editing their elements would not change the renderer. Slots whose
                // material is null are skipped and stay null in the new array.
                Material[] sharedMaterials = new Material[mesh.materials.Length];
                for (int i = 0; i < mesh.sharedMaterials.Length; i++)
                {
                    if (!mesh.sharedMaterials[i])
                    {
                        UnityEngine.Debug.LogWarning("!!!!! Empty material detect in " + mesh.gameObject.name + ". Should be fixed from the prefab.");
                        continue;
                    }

                    // Slots already on the collection's shader are kept as they are. Any other
                    // shader goes through CreateNewMaterialPipelineFromOld, which returns the same
                    // material when it has nothing to convert.
                    if (mesh.sharedMaterials[i].shader.name != shaderName)
                    {
                        sharedMaterials[i] = CreateNewMaterialPipelineFromOld(collection, mesh.materials[i]);

                        // A different reference means a runtime material was built from the legacy
                        // shader. That is logged as an error, but the new material is still
                        // assigned.
                        if (sharedMaterials[i] != mesh.materials[i])
                        {
                            UnityEngine.Debug.LogError("New Material Created: " + mesh.gameObject.name + "/" + sharedMaterials[i].name + ". DO NOT USE THAT FEATURE ANYMORE. Should be fixed to the source in the project.");
                        }
                    }
                    else
                    {
                        sharedMaterials[i] = mesh.sharedMaterials[i];
                    }

                }
                mesh.sharedMaterials = sharedMaterials;
            }
        }

        /// <summary>
        /// Returns one entry per distinct material that uses the collection's shader, read from
        /// sharedMaterials. The dictionary is empty when there is none.
        /// </summary>
        public Dictionary<Material, SolriBexShaderData> GetShaderData(NFTGroup collection, GameObject goRoot)
        {
            UnityEngine.Debug.Log("GetShaderDataFromObject(" + collection.ToString() + ", " + goRoot.gameObject.name + ").");

            Dictionary<Material, SolriBexShaderData> shaderDataByMaterial = new Dictionary<Material, SolriBexShaderData>();

            string shaderName = SolriBexShaderData.ShaderName(collection);

            Renderer[] meshes = goRoot.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer mesh in meshes)
            {
                // activeSelf checks only the renderer's own GameObject, so a renderer under an
                // inactive parent is still read.
                if (!mesh.gameObject.activeSelf)
                {
                    continue;
                }

                Material[] sharedMaterials = new Material[mesh.sharedMaterials.Length];
                foreach (Material sharedMaterial in mesh.sharedMaterials)
                {
                    if (!sharedMaterial)
                    {
                        UnityEngine.Debug.LogWarning("!!!!! Empty material detect in " + mesh.gameObject.name + ". Should be fixed from the prefab.");
                        continue;
                    }

                    if (sharedMaterial.shader.name != shaderName)
                    {
                        continue;
                    }

                    // A material shared by several renderers is read once; later hits only log a
                    // warning.
                    if (shaderDataByMaterial.ContainsKey(sharedMaterial))
                    {
                        UnityEngine.Debug.LogWarning(sharedMaterial.name + " already in dico.");
                        continue;
                    }

                    UnityEngine.Debug.Log(sharedMaterial.name);
                    shaderDataByMaterial.Add(sharedMaterial, GetShaderData(collection, sharedMaterial));
                }
            }

            return shaderDataByMaterial;
        }

        /// <summary>
        /// The property reading is done by the SolriBexShaderData constructor; this wrapper only
        /// forwards its arguments.
        /// </summary>
        public SolriBexShaderData GetShaderData(NFTGroup collection, Material mat)
        {
            SolriBexShaderData data = new SolriBexShaderData(collection, mat);
            return data;
        }

        public void SetCastedShadowResolution(int resolution)
        {
            if (ShadowManager == null) { return; }
            ShadowManager.SetShadowMapResolution(resolution);
        }

        public void SetCastedShadowBlurQuality(int blurQuality)
        {
            if (ShadowManager == null) { return; }
            ShadowManager.SetShadowBlurQuality(blurQuality);
        }

        /// <summary>
        /// Copies three fields: whether casted shadow is on, the fake light direction and the
        /// shadow color. It is private and called only from the root overload of AssignShaderData,
        /// so assigning data to a single material leaves the shadow settings untouched.
        /// </summary>
        void SetCastedShadowToManager(SolriBexShaderData data)
        {
            if (ShadowManager == null) { return; }
            // ShadowManager
            bool useCastedShadow = data.UseCastedShadow;
            ShadowManager.EnableCastedShadow = useCastedShadow;

            Vector3 fakeLightDirection = data.FakeLightDirection;
            ShadowManager.SetLightDirection = fakeLightDirection;


            Color shadowColor = data.CastedShadowColor;
            ShadowManager.SetLightColor = shadowColor;
        }

        #endregion

        #region Set Data to Material

        void SetDataToMaterial(Material mat, SolriBexShaderData data)
        {
        }

        #endregion

        #region Old Shader Convertion

        /// <summary>
        /// NOT USEFUL Anymore. Keeping just in case one asset still use the old system. Maybe to remove in the futur.
        /// Set the same property normal pipeline
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="mat"></param>
        /// <returns></returns>
        public bool ConvertOldMaterialPipelineToNew(NFTGroup collection, Material mat)
        {
          // The returned bool comes only from the in-place shader swap below. It is false when the
          // shader name does not contain the TracebackCell name.
          CreateNewMaterialPipelineFromOld(collection, mat);
            return ShaderConversionFromShaderGraphToNew(collection, mat);
        }

        /// <summary>
        /// NOT USEFUL Anymore. Keeping just in case one asset still use the old system. Maybe to remove in the futur.
        /// replace the shader_graph shader by the new shader.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="mat"></param>
        /// <returns>Was the convertion successfull. /!\ IT DOESNT MEAN THE MATERIAL HAS BEEN CONVERTED. </returns>
        bool ShaderConversionFromShaderGraphToNew(NFTGroup collection, Material mat)
        {
            // Changes the shader on the given material itself rather than on a copy, so every
            // renderer using that material sees the change.
            if (!mat.shader.name.Contains(SHADER_OLD_TracebackCell))
            {
                UnityEngine.Debug.LogError("Source material is not using TracebackCell shader");
                return false;
            }

            mat.shader = UnityEngine.Shader.Find(SolriBexShaderData.ShaderName(collection));

            return true;
        }

        /// <summary>
        /// NOT USEFUL Anymore. Keeping just in case one asset still use the old system. Maybe to remove in the futur.
        /// Create a new material and replace the shader and keeping same properties
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="mat"></param>
        /// <returns>the new material, or source material when not replaceable</returns>
        public Material CreateNewMaterialPipelineFromOld(NFTGroup collection, Material mat)
        {
            UnityEngine.Debug.LogWarning("ConvertMaterialToNewPipeline(" + collection.ToString() + ", " + mat + ")");
            // There are three outcomes. A null or unconvertible material comes back unchanged, one
            // already on the collection's shader comes back as is, and only an exact match on the
            // old shader name produces a new material.
            if (!mat)
            {
                UnityEngine.Debug.LogWarning("ConvertMaterialToNewPipeline(null): null material.");
                return mat;
            }

            if (mat.shader.name == SolriBexShaderData.ShaderName(collection))
            {
                UnityEngine.Debug.Log("CreateNewMaterialPipelineFromOld(" + mat.name + "): Already using proper Shader");
                return mat;
            }

            if (mat.shader.name == SHADER_OLD_TracebackCell)
            {
                return NewMaterialConversionFromShaderGraph(collection, mat);
            }

            UnityEngine.Debug.Log("CreateNewMaterialPipelineFromOld(" + mat.name + "): Conversion ignored.");
            return mat;
        }


        /// <summary>
        /// NOT USEFUL Anymore. Keeping just in case one asset still use the old system. Maybe to remove in the futur.
        /// Change from a material using shader_graph to a new material using the new shader, and keep values.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="mat"></param>
        /// <returns></returns>
        Material NewMaterialConversionFromShaderGraph(NFTGroup collection, Material mat)
        {
            UnityEngine.Debug.LogWarning("NewMaterialConversionFromShaderGraph(" + collection.ToString() + ", " + mat + ")");
            // On the path from CreateNewMaterialPipelineFromOld the name has already matched
            // exactly, so this check passes there. Called with any other shader, it returns null.
            if (!mat.shader.name.Contains(SHADER_OLD_TracebackCell))
            {
                UnityEngine.Debug.LogError("Source material is not using TracebackCell shader");
                return null;
            }

            Shader shader = Shader.Find(SolriBexShaderData.ShaderName(collection));
            if (!shader)
            {
                UnityEngine.Debug.LogError("NewMaterialConversionFromShaderGraph(" + collection.ToString() + ", " + mat.name + "): Matching sader no found.");
                // Returns the source material, not null, so callers still get a usable material
                // when the collection shader cannot be found.
                return mat;
            }

            // The new material starts from the shader's defaults, and only properties present on
            // the old material are copied, so anything absent keeps its default.
            Material newMaterial = new Material(shader);
            newMaterial.name = mat.name + "_AZShader";

            // Each old property is copied only when present, and several are renamed on the way:
            // _MainColor becomes _Color, _RimBright becomes _RimIntensity and _Intensity becomes
            // _SpecularIntensity.
            if (mat.HasProperty("_MainTex"))
                newMaterial.SetTexture("_MainTex", mat.GetTexture("_MainTex"));

            // BASE
            if (mat.HasProperty("_MainColor"))
                newMaterial.SetColor("_Color", mat.GetColor("_MainColor"));
            // RIM
            if (mat.HasProperty("_RimColor"))
                newMaterial.SetColor("_RimColor", mat.GetColor("_RimColor"));
            // Clamp01 keeps values in 0..1, so a _RimPow of 3 becomes 1 and a negative one becomes
            // 0.
            if (mat.HasProperty("_RimPow"))
                newMaterial.SetFloat("_RimPow", Mathf.Clamp01(mat.GetFloat("_RimPow")));
            if (mat.HasProperty("_RimBright"))
                newMaterial.SetFloat("_RimIntensity", Mathf.Clamp01(mat.GetFloat("_RimBright")));
            // SPECULAR
            if (mat.HasProperty("_SpecularColor"))
                newMaterial.SetColor("_SpecularColor", mat.GetColor("_SpecularColor"));
            if (mat.HasProperty("_Intensity"))
                newMaterial.SetFloat("_SpecularIntensity", Mathf.Clamp01(mat.GetFloat("_Intensity")));
            // The old smoothness is divided by ten before clamping, so 4 becomes 0.4 and anything
            // above 10 ends at 1.
            if (mat.HasProperty("_Specular_Smooth"))
                newMaterial.SetFloat("_SpecularSoftness", Mathf.Clamp01(mat.GetFloat("_Specular_Smooth") / 10));
            // SHADOW
            if (mat.HasProperty("_ShadowColor"))
                newMaterial.SetColor("_ShadowColor", mat.GetColor("_ShadowColor"));
            if (mat.HasProperty("_ShadowRange"))
                newMaterial.SetFloat("_ShadowIntensity", Mathf.Clamp01(mat.GetFloat("_ShadowRange")));
            // Copied without clamping, unlike the other shadow values.
            if (mat.HasProperty("_Lambert_Shadow_Smoothness"))
                newMaterial.SetFloat("_ShadowSoftness", mat.GetFloat("_Lambert_Shadow_Smoothness"));
            // ADDITIONAL DRIPPING (sticker)
            if (mat.HasProperty("_UseAdditionalStickers"))
                newMaterial.SetFloat("_UseAdditionalStickers", mat.GetFloat("_UseAdditionalStickers"));
            if (mat.HasProperty("_Add_Sticker_Texture_1"))
                newMaterial.SetTexture("_Add_Sticker_Texture_1", mat.GetTexture("_Add_Sticker_Texture_1"));
            if (mat.HasProperty("_Add_Sticker_Texture_2"))
                newMaterial.SetTexture("_Add_Sticker_Texture_2", mat.GetTexture("_Add_Sticker_Texture_2"));
            // When the old material has _CULL, _CullMode on the new material is set to
            // CullMode.Back.
            if (mat.HasProperty("_CULL"))
            {
                float _CULL = mat.GetFloat("_CULL");
                newMaterial.SetInt("_CullMode", (int)UnityEngine.Rendering.CullMode.Back);
            }

            // OUTLINE
            newMaterial.SetColor("_OutlineColor", Color.black);
            // The outline and textured-feature settings have no counterpart on the old shader, so
            // the same fixed values are written for every converted material.
            newMaterial.SetFloat("_OutlineThickness", 2.5f);
            newMaterial.SetFloat("_OutlineZOffset", 0.1f);
            newMaterial.SetFloat("_OutlineSticklyOutside", 1);

            newMaterial.SetFloat("_UseTexturedRim", 1);
            newMaterial.SetFloat("_UseTexturedSpecular", 1);
            newMaterial.SetFloat("_UseTexturedShadow", 1);


            UnityEngine.Debug.Log("NewMaterialConversionFromShaderGraph(" + mat.name + "): material converted in runtime.");
            return newMaterial;
        }

        #endregion

        #region Graphic Setting

        /// <summary>
        /// The explicit cast throws if the active pipeline asset is not a URP asset. When none is
        /// assigned, this logs and returns null; the getters below then report 0 or false, and the
        /// setters do nothing.
        /// </summary>
        UniversalRenderPipelineAsset GetUrpAsset()
        {
            UniversalRenderPipelineAsset urpAsset = (UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline; // Graphic Projet Settings.
            if (!urpAsset)
            {
                UnityEngine.Debug.LogError("UniversalRenderPipelineAsset no assign from the GraphicsSetting. Process Aborted.");
            }

            return urpAsset;
        }

        public int GetAntiAliasingLevel()
        {
            UniversalRenderPipelineAsset urpAsset = GetUrpAsset();
            if (!urpAsset) { return 0; }

            return urpAsset.msaaSampleCount;
        }
        public bool GetHDRState()
        {
            UniversalRenderPipelineAsset urpAsset = GetUrpAsset();
            if (!urpAsset) { return false; }

            return urpAsset.supportsHDR;
        }

        public void SetAntiAliasingLevel(int level)
        {
            UnityEngine.Debug.Log("SetAntiAliasingLevel(" + level.ToString() + ")");

            UniversalRenderPipelineAsset urpAsset = GetUrpAsset();
            if (!urpAsset) { return; }

            urpAsset.msaaSampleCount = level;
        }

        public void SetHDRState(bool state)
        {
            UnityEngine.Debug.Log("HDRState(" + state.ToString() + ")");

            UniversalRenderPipelineAsset urpAsset = GetUrpAsset();
            if (!urpAsset) { return; }

            urpAsset.supportsHDR = state;
        }

        /// <summary>
        /// A list of all levels name
        /// </summary>
        /// <returns></returns>
        public string[] GetGraphicQualityLevels()
        {
            int length = UnityEngine.QualitySettings.names.Length;
            return UnityEngine.QualitySettings.names;
        }

        public string GetGraphicQualityLevelName()
        {
            // GetQualityLevel returns the index of the active level in QualitySettings.names.
            int index = UnityEngine.QualitySettings.GetQualityLevel();
            return GetGraphicQualityLevels()[index];
        }

        public void SetGraphicQualityLevel(string levelName)
        {
            // IndexOf gives -1 for a name not in the list, which the range check sends to the
            // error branch. With levels Low, Medium and High, "High" selects index 2, while
            // "Ultra" logs "Invalid quality index: -1. Must be between 0 and 2".
            int index = System.Array.IndexOf(GetGraphicQualityLevels(), levelName);
            if (index >= 0 && index < UnityEngine.QualitySettings.names.Length)
            {
                string previousName = UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()];
                // The true argument also applies expensive changes such as anti-aliasing
                // immediately.
                UnityEngine.QualitySettings.SetQualityLevel(index, true);

                string newName = UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()];
                UnityEngine.Debug.Log("Quality changed from '" + previousName + "' to '" + newName + "'");
            }
            else
            {
                UnityEngine.Debug.LogError($"Invalid quality index: {index}. Must be between 0 and {UnityEngine.QualitySettings.names.Length - 1}");
            }
        }

        #endregion


        #region EDITOR ONLY

        public void SelectMaterialInProject(Material material)
        {
        }

        public void ApplyShaderDataToMaterialInProject(NFTGroup collection, Material material, SolriBexShaderData data)
        {
        }

        #endregion
    }
}
