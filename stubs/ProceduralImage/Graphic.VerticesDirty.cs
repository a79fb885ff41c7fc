// Stand-in for uGUI's Graphic.SetVerticesDirty, which the Procedural Image modifiers call: nothing is drawn here, so there is no mesh to rebuild.
namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        public virtual void SetVerticesDirty()
        {
        }
    }
}
