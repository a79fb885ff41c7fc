namespace Tracking4All
{
    public interface IMPUImageSourceSolution
    {
        MPUCameraSettings CameraSettings { get; }
        /// <summary>
        /// Returns a bool, so callers should check it rather than assume the source restarted.
        /// </summary>
        bool Restart();
    }
}
