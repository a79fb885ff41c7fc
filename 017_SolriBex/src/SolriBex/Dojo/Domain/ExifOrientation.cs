namespace SolriBex.Dojo.Domain
{
    /// <summary>
    /// The EXIF orientation of an image, numbered as the EXIF tag numbers it (1 to 8), so a header
    /// holding either the name or the number parses.
    /// </summary>
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }
}
