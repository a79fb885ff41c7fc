// Stand-in for the Live2D Cubism SDK framework (eye blink, mouth and expression controllers): they hold their values; the auto blink input blinks on the player loop.
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    /// <summary>How open a model's eyes are, 0 (shut) to 1 (open).</summary>
    public class CubismEyeBlinkController : MonoBehaviour
    {
        [SerializeField] private float eyeOpening = 1f;

        public float EyeOpening
        {
            get => eyeOpening;
            set => eyeOpening = Mathf.Clamp01(value);
        }
    }

    /// <summary>Blinks the eye blink controller on the same object every few seconds while enabled.</summary>
    public class CubismAutoEyeBlinkInput : MonoBehaviour
    {
        /// <summary>Seconds between the start of one blink and the next.</summary>
        [SerializeField] private float interval = 2.5f;

        /// <summary>Seconds one blink takes, shut then open again.</summary>
        [SerializeField] private float blinkDuration = 0.2f;

        private CubismEyeBlinkController controller;
        private float elapsed;

        private void Update()
        {
            if (controller == null)
            {
                controller = GetComponent<CubismEyeBlinkController>();
                if (controller == null) return;
            }

            elapsed += Time.deltaTime;
            if (elapsed >= interval)
            {
                elapsed -= interval;
            }

            // Inside a blink the opening goes 1 -> 0 -> 1; between blinks the eyes stay open.
            if (elapsed < blinkDuration && blinkDuration > 0f)
            {
                float t = elapsed / blinkDuration;
                controller.EyeOpening = Mathf.Abs(1f - 2f * t);
            }
            else
            {
                controller.EyeOpening = 1f;
            }
        }
    }
}

namespace Live2D.Cubism.Framework.MouthMovement
{
    /// <summary>How open a model's mouth is, 0 (shut) to 1 (open).</summary>
    public class CubismMouthController : MonoBehaviour
    {
        [SerializeField] private float mouthOpening;

        public float MouthOpening
        {
            get => mouthOpening;
            set => mouthOpening = Mathf.Clamp01(value);
        }
    }
}

namespace Live2D.Cubism.Framework.Expression
{
    /// <summary>One expression of a model and how long it takes to fade in and out.</summary>
    public class CubismExpressionData : ScriptableObject
    {
        public float FadeInTime = 1f;
        public float FadeOutTime = 1f;
    }

    /// <summary>The expressions a model can show.</summary>
    public class CubismExpressionList : ScriptableObject
    {
        public CubismExpressionData[] CubismExpressionObjects = new CubismExpressionData[0];
    }

    /// <summary>Shows one expression of its list at a time; -1 shows none.</summary>
    public class CubismExpressionController : MonoBehaviour
    {
        public CubismExpressionList ExpressionsList;

        [SerializeField] private int currentExpressionIndex = -1;

        public int CurrentExpressionIndex
        {
            get => currentExpressionIndex;
            set => currentExpressionIndex = value;
        }
    }
}
