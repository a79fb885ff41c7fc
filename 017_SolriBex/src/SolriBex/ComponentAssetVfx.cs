/*
 * Binds particle systems' shape modules to the body's skinned mesh so the effects emit from the
 * body surface. Init pulls the body renderers through OnGetBodySkinnedMeshes, which the caller
 * must assign first. If it gets none, it logs an error and stops. Otherwise it points each listed
 * particle system at the first body renderer.
 */
using System;
using VelreLin.Extension;
using UnityEngine;

namespace SolriBex
{
    public class ComponentAssetVfx : MonoBehaviour
    {
        public Func<SkinnedMeshRenderer[]> OnGetBodySkinnedMeshes;

        /// <summary>
        /// Particle systems whose shape module receives the body mesh. Null slots are logged and
        /// skipped.
        /// </summary>
        [SerializeField] private ParticleSystem[] setSkinnedMeshRenderer;

        [Header("===== DEBUG ONLY ! =====")]
        [SerializeField] private SkinnedMeshRenderer[] bodySkinnedMeshes;

        public void Init()
        {
            Debug.Log("ComponentAssetVfx.Init()");

            if (OnGetBodySkinnedMeshes == null)
            {
                DebugLog("Init(): Not initialized properly. Process aborded.", true);
                return;
            }

            bodySkinnedMeshes = OnGetBodySkinnedMeshes.Invoke();

            // The check guarantees at least one renderer, which the index 0 access below depends
            // on.
            if (bodySkinnedMeshes == null || bodySkinnedMeshes.Length == 0)
            {
                DebugLog("Init(): bodySkinnedMeshes is null or empty. Vfx Initialization cancelled.", true);
                return;
            }

            AssignSkinMeshRenderToParticle(bodySkinnedMeshes, setSkinnedMeshRenderer);
        }

        private void AssignSkinMeshRenderToParticle(SkinnedMeshRenderer[] smrLs, ParticleSystem[] psLs)
        {
            DebugLog("AssignSkinMeshRenderToPartice(x" + smrLs.Length + " SkinnedMeshRenderer, x" + psLs.Length + ")");

            foreach (var ps in psLs)
            {
                if (!ps)
                {
                    DebugLog("Empty Particle System", true);
                    continue;
                }

                // shape is a struct wrapper around the particle system. Setting properties on this
                // copy writes straight through, so it does not need to be assigned back.
                var shape = ps.shape;
                // Only the first renderer is used. With three body renderers, every particle
                // system still takes renderer 0 and its shared mesh.
                shape.mesh = smrLs[0].sharedMesh;
                shape.skinnedMeshRenderer = smrLs[0];
            }
        }

        private void DebugLog(string log, bool isError = false)
        {
            log = gameObject.name + ".ComponentAssetVfx." + log;
            if (isError)
                Debug.LogError(log);
            else
                Debug.Log(log);
        }
    }
}
