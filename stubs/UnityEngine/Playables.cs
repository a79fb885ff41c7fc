// Stand-in for UnityEngine.Playables, which the project imports and does not call into.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
}
