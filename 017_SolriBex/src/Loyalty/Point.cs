namespace Loyalty
{
    /// <summary>
    /// One pose point of a frame read from the pose JSON.
    /// </summary>
    public class Point
    {
        public float x { get; set; }
        public float y { get; set; }
        public float z { get; set; }
    }
}
