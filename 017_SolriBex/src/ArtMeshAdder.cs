/*
 * When the component starts, this creates a child GameObject under the Cubism model and gives it a
 * Cubism drawable and renderer. The renderer's material shows the assigned texture with the
 * Cubism/Unlit shader. CreateQuadMesh separately builds a textured quad sized to that texture.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Models;
using Live2D.Cubism.Rendering;
using UnityEngine;

public class ArtMeshAdder : MonoBehaviour
{
    public Texture2D textureToUse;
    public GameObject cubismModelObject;

    void Start()
    {
        CreateQuadMesh(textureToUse.width, textureToUse.height);
        // Create a new GameObject to host the new ArtMesh.
        var newArtMeshGO = new GameObject("NewCubismDrawable");
       
        // Add necessary components.
        newArtMeshGO.AddComponent<CubismDrawable>();
        var renderer = newArtMeshGO.AddComponent<CubismRenderer>();
       
        // Shader.Find returns null for a shader that is neither included in the build nor loaded,
        // so Cubism/Unlit has to be available at runtime.
        renderer.Material = new Material(Shader.Find("Cubism/Unlit"))
        {
            mainTexture = textureToUse
        };

        // Set the parent of the new ArtMesh to the model object.
        newArtMeshGO.transform.SetParent(cubismModelObject.transform, false);
    }
    
    /// <summary>
    /// Builds a flat quad in local units, one unit per pixel. For example, a 256x128 texture gives
    /// corners (0,0), (256,0), (0,128) and (256,128).
    /// </summary>
    Mesh CreateQuadMesh(float width, float height)
    {
        Mesh mesh = new Mesh();
       
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(0, 0, 0),
            new Vector3(width, 0, 0),
            new Vector3(0, height, 0),
            new Vector3(width, height, 0)
        };
       
        // The indices reuse vertices 1 and 2 so the two triangles share the diagonal. The order of
        // each triple sets the winding that decides which side faces the camera.
        int[] triangles = new int[]
        {
            0, 2, 1, // first triangle
            1, 2, 3  // second triangle (flipped)
        };
       
        // Each UV matches the vertex at the same index, so the whole texture stretches over the
        // quad with its origin at the bottom-left corner.
        Vector2[] uv = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };

       
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
       
        return mesh;
    }
}
