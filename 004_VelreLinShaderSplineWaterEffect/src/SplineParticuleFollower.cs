/*
 * Scatters particles over a moving window of a spline. Init must run first: it caches the
 * ParticleSystem, the emission interval and the index offset. After that, Update accumulates time
 * and, once per interval, picks random points inside the window, jitters them and emits them one
 * at a time with a randomized lifetime, size and roll.
 */
using UnityEngine;
using UnityEngine.Splines;

namespace VelreLin.Shader.SplineWaterEffect
{
    /// <summary>
    /// Emits particles along a spline at a controlled interval.
    /// </summary>
    public class SplineParticuleFollower : MonoBehaviour
    {
        [SerializeField, Range(100f, 1000f)] private float length = 200f;
        [SerializeField, Range(0, 1000f)] private float slideOffset;
        [SerializeField] private Vector3 randomnessRange = new Vector3(0.5f, 0.5f, 0.5f);
        [SerializeField] private int particlesPerSecond = 10;

        private ParticleSystem _particleSystem;
        private float _emissionInterval;
        private float _elapsedTime;

        private SplineContainer splineContainer { get; set; }
        private float offset;
        public float SlideOffset
        {
            set
            {
                slideOffset = value + offset;
            }
        }
        public float Length
        {
            set { length = value; }
        }
        
        private bool _hasBeenInitialized;

        public void Init(SplineContainer spline, int index = 0)
        {
            splineContainer = spline;
            _particleSystem = GetComponent<ParticleSystem>();
            // A particlesPerSecond of 0 gives an infinite interval, so Update never emits.
            _emissionInterval = 1f / particlesPerSecond;
            _hasBeenInitialized = true;
            // Each index shifts the window by 10 units, which is 1% of the 1000-unit slide range.
            offset = index * 10;
            slideOffset = slideOffset + offset;
        }

        private void Update()
        {
            if (!_hasBeenInitialized) return;
            _elapsedTime += Time.deltaTime;

            // Subtracting the interval keeps the leftover time, but at most one emission happens
            // per frame even if several intervals have passed.
            if (_elapsedTime >= _emissionInterval)
            {
                _elapsedTime -= _emissionInterval;
                EmitParticlesAtInterval();
            }
        }

        private void EmitParticlesAtInterval()
        {
            if (slideOffset > 1000f) slideOffset = slideOffset - 1000f;
            // Slide units are thousandths of the spline's normalized length: slide 900 with length
            // 200 gives a window from 0.9 to 1.1, which the clamp below cuts to 1.0.
            EmitParticleAlongSpline(slideOffset * 0.001f, (slideOffset + length) * 0.001f);
        }

        private void EmitParticleAlongSpline(float start, float end)
        {
            start = Mathf.Clamp01(start);
            end = Mathf.Clamp01(end);

            // The count per call scales with frame time: 10 per second at a 0.016 s frame gives
            // ceil(0.16) = 1 particle.
            int emissionCount = Mathf.CeilToInt(particlesPerSecond * Time.deltaTime);

            float randomnessX = randomnessRange.x;
            float randomnessY = randomnessRange.y;
            float randomnessZ = randomnessRange.z;

            for (int i = 0; i < emissionCount; i++)
            {
                float t = Mathf.Lerp(start, end, Random.value);
                // SplineContainer.EvaluatePosition applies the container's transform, so the point
                // is in world space.
                Vector3 positionOnSpline = splineContainer.EvaluatePosition(t);

                Vector3 randomOffset = GenerateRandomOffset(randomnessX, randomnessY, randomnessZ);

                // Lifetime and size are drawn between the main module's two curve constants.
                // Velocity is zero, and only the Z rotation is random.
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
                {
                    position = positionOnSpline + randomOffset,
                    startLifetime = Random.Range(_particleSystem.main.startLifetime.constantMin,
                        _particleSystem.main.startLifetime.constantMax),
                    startSize = Random.Range(_particleSystem.main.startSize.constantMin,
                        _particleSystem.main.startSize.constantMax),
                    startColor = _particleSystem.main.startColor.color,
                    velocity = Vector3.zero,
                    rotation3D = new Vector3(0, 0, Random.Range(0f, 360f))
                };

                _particleSystem.Emit(emitParams, 1);
            }
        }
        
        private Vector3 GenerateRandomOffset(float rangeX, float rangeY, float rangeZ)
        {
            return new Vector3(
                Random.Range(-rangeX, rangeX),
                Random.Range(-rangeY, rangeY),
                Random.Range(-rangeZ, rangeZ)
            );
        }
    }
}
