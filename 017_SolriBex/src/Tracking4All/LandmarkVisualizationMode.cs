namespace Tracking4All
{
    public enum LandmarkVisualizationMode
    {
        /// <summary>
        /// Normal is 0, the value of an unset visualization mode.
        /// </summary>
        Normal,
        Presense,
        Visibility
    }
}
