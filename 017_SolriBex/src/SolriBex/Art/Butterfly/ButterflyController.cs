/*
 * Spawns spawnCount butterfly prefabs as children at random points inside a sphere of spawnRadius
 * around this object, and rejects points in an inner zone of radius spawnRadius × spawnThickness.
 * The inner zone is a sphere, or a vertical cylinder when thicknessIncludeHeight is set. Each new
 * butterfly is positioned before Setup, because Setup takes its orbit from its position relative
 * to this parent. It then gets either a random speed or minSpeed. OnValidate applies the speed
 * settings again to live butterflies, and the gizmos draw both zones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace SolriBex.Art.Butterfly
{
    public class ButterflyController : MonoBehaviour
    {
        [SerializeField] private GameObject butterflyPrefab;
        private List<ButterflyObject> butterflyList = new List<ButterflyObject>();

        [Header("SPAWN")] [SerializeField] private float spawnRadius;
        /// <summary>
        /// Fraction of spawnRadius that forms the inner zone; with radius 10 and thickness 0.3,
        /// points closer than 3 units are rejected.
        /// </summary>
        [Range(0,1)]
        [SerializeField] private float spawnThickness;
        /// <summary>
        /// Measures only horizontal distance, so the inner zone becomes a vertical cylinder instead
        /// of a sphere.
        /// </summary>
        [SerializeField] private bool thicknessIncludeHeight;
        [SerializeField] private int spawnCount;
        
        [Header("SETTING")] [SerializeField] private bool randomSpeed;
        [SerializeField] private float minSpeed;
        [SerializeField] private float maxSpeed;
        
        [Header("DEBUG")]
        [SerializeField] private bool displayGizmos;

        private void Awake()
        {
            Spawn();
        }

        private void Spawn()
        {
            for (var i = 0; i < spawnCount; i++)
            {
                var spawnPos = transform.position + Random.insideUnitSphere * spawnRadius;
                // Caps resampling: once safe passes 512 the loop gives up and keeps the last
                // sample, even inside the inner zone. With thickness 1 and no height option, no
                // point can pass, so the cap is always reached.
                var safe = 0;
                while (!SpawnIsValid(spawnPos))
                {
                    spawnPos = transform.position + Random.insideUnitSphere * spawnRadius;
                    if (safe > 512) break;
                    safe++;
                }

                var tempButterfly = Instantiate(butterflyPrefab, transform);
                // Must come before Setup, which reads this position to derive the orbit radius and
                // start angle.
                tempButterfly.transform.position = spawnPos;
                var tempButterflyObj = tempButterfly.GetComponent<ButterflyObject>();
                tempButterflyObj.Setup();
                // Random.Range with floats can return either bound; without randomSpeed every
                // butterfly uses minSpeed.
                if (randomSpeed)
                {
                    tempButterflyObj.SetSpeed(Random.Range(minSpeed, maxSpeed));
                }
                else
                {
                    tempButterflyObj.SetSpeed(minSpeed);
                }
                butterflyList.Add(tempButterflyObj);
            }
        }

        /// <summary>
        /// A point passes when it lies farther from the centre than spawnRadius × spawnThickness.
        /// With radius 10, thickness 0.5 and a centre at the origin, (0,8,1) passes as a sphere
        /// (about 8.06 &gt; 5) but fails as a cylinder (horizontal distance 1).
        /// </summary>
        private bool SpawnIsValid(Vector3 spawnPos)
        {
            if (thicknessIncludeHeight)
            {
                var pos = transform.position;
                pos.y = spawnPos.y;
                return Vector3.Distance(pos, spawnPos) > spawnRadius * spawnThickness;
            }
            return Vector3.Distance(transform.position, spawnPos) >  spawnRadius * spawnThickness;
        }

        /// <summary>
        /// butterflyList is not serialized and fills only in Awake, so inspector edits change
        /// speeds only while butterflies exist during play.
        /// </summary>
        private void OnValidate()
        {
            foreach (var butterfly in butterflyList)
            {
                if (randomSpeed)
                {
                    butterfly.SetSpeed(Random.Range(minSpeed, maxSpeed));
                }
                else
                {
                    butterfly.SetSpeed(minSpeed);
                }
            }
        }

        private void Respawn()
        {
            // Destroy takes effect at the end of the frame, so the old butterflies still exist
            // while the new set is spawned.
            foreach (var butterfly in butterflyList)
            {
                Destroy(butterfly.gameObject);
            }
            butterflyList.Clear();
            Spawn();
        }

        private void OnDrawGizmosSelected()
        {
            if (!displayGizmos) return;
            if (thicknessIncludeHeight)
            {
                Gizmos.color = Color.yellow;
                DrawCylinder();
            }
            else
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireSphere(transform.position, spawnRadius * spawnThickness);
            }

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, spawnRadius);
        }

        /// <summary>
        /// Draws the cylinder as two wire spheres of the inner radius, placed spawnRadius above and
        /// below the centre, joined by a central line.
        /// </summary>
        private void DrawCylinder()
        {
            var bottomPos = transform.position;
            bottomPos.y -= spawnRadius;
            var topPos = transform.position;
            topPos.y += spawnRadius;
            
            Gizmos.DrawWireSphere(bottomPos, spawnRadius * spawnThickness);
            Gizmos.DrawWireSphere(topPos, spawnRadius * spawnThickness);

            Gizmos.DrawLine(topPos, bottomPos);
        }
    }
}
