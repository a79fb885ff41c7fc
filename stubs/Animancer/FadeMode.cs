// Stand-in for Animancer: how a Play call fades the new state in and the others out.
namespace Animancer
{
    /// <summary>
    /// The "Normalized" modes take the fade duration as a fraction of the clip's length; the
    /// "FromStart" modes rewind the state to 0 before fading it in.
    /// </summary>
    public enum FadeMode
    {
        /// <summary>Weights move at 1/duration per second, so a state already partly in takes less time.</summary>
        FixedSpeed,
        /// <summary>Every fade takes the whole duration, whatever the current weights.</summary>
        FixedDuration,
        /// <summary>Rewinds the state, then fades over the duration.</summary>
        FromStart,
        NormalizedSpeed,
        NormalizedDuration,
        NormalizedFromStart,
    }
}
