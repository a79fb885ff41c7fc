/*
 * Rebuilds textures pixel by pixel to flip, rotate or undo an EXIF orientation. Each helper reads
 * the source with GetPixel, writes into a new texture and calls Apply once, so the source is never
 * modified and must be CPU-readable. AdjustTextureForExifOrientation chains the helpers and
 * returns either the input unchanged or a new texture.
 */
using SolriBex.Dojo.Domain;
using UnityEngine;

namespace SolriBex.Utilities
{
    public static class ImageProcessor
    {
        /// <summary>
        /// Flip a texture horizontally
        /// </summary>
        public static Texture2D FlipTextureHorizontally(Texture2D original)
        {
            int width = original.width;
            int height = original.height;
            // Pixel (x, y) moves to (width - 1 - x, y): in a 4-wide texture, column 0 lands in
            // column 3.
            Texture2D flipped = new Texture2D(width, height);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    flipped.SetPixel(width - x - 1, y, original.GetPixel(x, y));
                }
            }

            flipped.Apply();
            return flipped;
        }

        /// <summary>
        /// Flip a texture vertically
        /// </summary>
        public static Texture2D FlipTextureVertically(Texture2D original)
        {
            int width = original.width;
            int height = original.height;
            // Rows are mirrored: with height 3, row 0 goes to row 2 and row 1 stays where it is.
            Texture2D flipped = new Texture2D(width, height);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    flipped.SetPixel(x, height - y - 1, original.GetPixel(x, y));
                }
            }

            flipped.Apply();
            return flipped;
        }

        /// <summary>
        /// Rotate a texture 90 degrees
        /// </summary>
        public static Texture2D RotateTexture(Texture2D original, bool clockwise)
        {
            int width = original.width;
            int height = original.height;
            // Width and height swap. Clockwise, source (i, j) goes to (j, width - 1 - i): in a 4x2
            // texture, (0, 0) lands at (0, 3) of the 2x4 result, while counter-clockwise it lands
            // at (1, 0).
            Texture2D rotated = new Texture2D(height, width);

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (clockwise)
                        rotated.SetPixel(j, width - i - 1, original.GetPixel(i, j));
                    else
                        rotated.SetPixel(height - j - 1, i, original.GetPixel(i, j));
                }
            }

            // Apply uploads the written pixels; without it the new texture would not show them
            // when rendered.
            rotated.Apply();
            return rotated;
        }

        /// <summary>
        /// Adjust the texture based on EXIF orientation
        /// </summary>
        public static Texture2D AdjustTextureForExifOrientation(Texture2D texture, ExifOrientation orientation)
        {
            switch (orientation)
            {
                case ExifOrientation.TopLeft:
                    break;
                case ExifOrientation.TopRight:
                    texture = FlipTextureHorizontally(texture);
                    break;
                case ExifOrientation.BottomRight:
                    // Two counter-clockwise quarter turns make a half turn.
                    texture = RotateTexture(texture, false);
                    texture = RotateTexture(texture, false);
                    break;
                case ExifOrientation.BottomLeft:
                    texture = FlipTextureVertically(texture);
                    break;
                // In the two-step cases the flip acts on the already rotated texture, so the order
                // of calls matters.
                case ExifOrientation.LeftTop:
                    texture = RotateTexture(texture, true);
                    texture = FlipTextureHorizontally(texture);
                    break;
                case ExifOrientation.RightTop:
                    texture = RotateTexture(texture, true);
                    break;
                case ExifOrientation.RightBottom:
                    texture = RotateTexture(texture, false);
                    texture = FlipTextureHorizontally(texture);
                    break;
                case ExifOrientation.LeftBottom:
                    texture = RotateTexture(texture, false);
                    break;
                default:
                    // Unknown values leave the texture exactly as passed in.
                    Debug.LogWarning("Undefined or unsupported EXIF orientation.");
                    break;
            }

            return texture;
        }
    }
}
