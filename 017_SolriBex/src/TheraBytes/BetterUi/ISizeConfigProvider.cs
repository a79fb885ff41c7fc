namespace TheraBytes.BetterUi
{
    public interface ISizeConfigCollection
    {
        string GetCurrentConfigName();
        void MarkDirty();
        bool IsDirty { get; }
        void Sort();
    }

    public enum AspectRatio
    {
        Portrait21To9,
        Portrait16To9,
        Portrait5To3,
        Portrait16To10,
        Portrait3To2,
        Portrait4To3,
        Portrait5To4,
        /// <summary>
        /// The placeholder _ at 7 splits the orientations: Portrait21To9 is 0, Landscape21To9 is
        /// 14, and each matching pair sums to 14.
        /// </summary>
        _,
        Landscape5To4,
        Landscape4To3,
        Landscape3To2,
        Landscape16To10,
        Landscape5To3,
        Landscape16To9,
        Landscape21To9

    }
}
