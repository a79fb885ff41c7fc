using UnityEngine;

public class ScaleAspectFitter : MonoBehaviour
{
    /// <summary>
    /// Scales a plane so its X:Z matches the main texture's width:height, keeping the shorter side
    /// at scale 10. The 10 is a scale factor, not a size.
    /// </summary>
    void Set()
    {
        // Get the renderer attached to the plane
        Renderer planeRenderer = GetComponent<Renderer>();
        if (planeRenderer == null)
        {
            Debug.LogError("No Renderer found on the object!");
            return;
        }

        // Get the material and texture dimensions
        Texture texture = planeRenderer.material.mainTexture;
        // Reading .material above gives this renderer its own material instance.
        if (texture == null)
        {
            Debug.LogError("No texture found on the material!");
            return;
        }

        float textureWidth = texture.width;
        float textureHeight = texture.height;

        // Calculate the aspect ratio
        float aspectRatio = textureWidth / textureHeight;

        // Get the current scale of the plane
        float planeWidth = 10f; // Unity's default plane size in X-axis
        float planeHeight = 10f; // Unity's default plane size in Z-axis (Unity planes are oriented on Z by default)

        // Adjust the scale to preserve the aspect ratio
        Vector3 scale = transform.localScale;

        // Example: a 2048x1024 texture (aspect 2) gives scale (20, y, 10). A square texture takes
        // the else branch and gives (10, y, 10).
        if (aspectRatio > 1)
        {
            // Wider than tall (adjust X scale based on the aspect ratio)
            scale.x = aspectRatio * planeWidth;
            scale.z = planeHeight;
        }
        else
        {
            // Taller than wide (adjust Z scale based on the aspect ratio)
            scale.x = planeWidth;
            scale.z = planeHeight / aspectRatio;
        }

        // Apply the new scale
        transform.localScale = scale;
    }

}
