// Stand-in for Unity's Animation Rigging package (UnityEngine.Animations.Rigging): rigs hold their weights; nothing is solved.
namespace UnityEngine.Animations.Rigging
{
    public partial class Rig : Behaviour
    {
        private float m_Weight = 1f;

        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}
