/*
 * Makes matching materials on one renderer blink by setting their _Transparency float to 0 and
 * then back to 1 at random intervals. Start collects those materials once and launches an endless
 * scheduler, which every 0.1 to 0.5 seconds starts a flicker on a random material that is not
 * already in one. A per-material flag in a dictionary, set when a flicker begins and cleared when
 * it ends, keeps cycles on one material from overlapping.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace VelreLin.Shader.RandomTransparency
{
    public class RandomMaterialTransparencyFlicker : MonoBehaviour
    {
        [SerializeField] private Renderer targetRenderer;
        [SerializeField] private string targetShaderName = "HologramScreen_SpriteSheetAnim";
        /// <summary>
        /// Each range is read as (min, max) by Random.Range; with the defaults one full off-plus-on
        /// cycle lasts between 1.1 and 3.5 seconds.
        /// </summary>
        [SerializeField] private Vector2 flickerOffDurationRange = new Vector2(0.1f, 0.5f);
        [SerializeField] private Vector2 flickerOnDurationRange = new Vector2(1f, 3f);

        private List<Material> targetMaterials = new List<Material>();
        private List<Coroutine> runningFlickers = new List<Coroutine>();
        private Dictionary<Material, bool> flickerStates = new Dictionary<Material, bool>();

        private void Start()
        {
            if (targetRenderer == null)
            {
                Debug.LogError("Target renderer is not assigned.");
                return;
            }

            foreach (var mat in targetRenderer.materials)
            {
                // Matching is a substring test, so any shader whose name includes targetShaderName
                // is picked up.
                if (mat.shader.name.Contains(targetShaderName))
                {
                    targetMaterials.Add(mat);
                }
            }

            if (targetMaterials.Count == 0)
            {
                Debug.LogWarning("No matching materials found with shader: " + targetShaderName);
                return;
            }

            StartCoroutine(ScheduleFlickers());
        }

        private IEnumerator ScheduleFlickers()
        {
            while (true)
            {
                // Rebuilt on every tick so that materials finishing a cycle become eligible again.
                List<Material> availableMaterials = new List<Material>();
                foreach (var mat in targetMaterials)
                {
                    if (!IsFlickering(mat))
                    {
                        availableMaterials.Add(mat);
                    }
                }

                if (availableMaterials.Count > 0)
                {
                    Material randomMat = availableMaterials[Random.Range(0, availableMaterials.Count)];
                    Coroutine flickerCoroutine = StartCoroutine(FlickerMaterial(randomMat));
                    runningFlickers.Add(flickerCoroutine);
                }

                // If every material is busy, this tick starts nothing and only waits.
                yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
            }
        }

        private IEnumerator FlickerMaterial(Material mat)
        {
            SetMaterialFlickering(mat, true);

            mat.SetFloat("_Transparency", 0f);
            float offDuration = Random.Range(flickerOffDurationRange.x, flickerOffDurationRange.y);
            yield return new WaitForSeconds(offDuration);

            mat.SetFloat("_Transparency", 1f);
            float onDuration = Random.Range(flickerOnDurationRange.x, flickerOnDurationRange.y);
            yield return new WaitForSeconds(onDuration);

            // Cleared only after the on phase, so a material stays unavailable for its whole
            // cycle.
            SetMaterialFlickering(mat, false);
        }

        private bool IsFlickering(Material mat)
        {
            // Materials that have never flickered have no entry and count as idle.
            return flickerStates.ContainsKey(mat) && flickerStates[mat];
        }

        private void SetMaterialFlickering(Material mat, bool isFlickering)
        {
            flickerStates[mat] = isFlickering;
        }
    }
}
