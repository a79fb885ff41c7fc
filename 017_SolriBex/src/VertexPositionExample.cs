using UnityEngine;

/// <summary>
/// Logs world positions for a fixed range of vertices in the skinned mesh's current pose.
/// </summary>
public class VertexPositionExample : MonoBehaviour
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
    private Mesh mesh;

    /// <summary>
    /// Start allocates the Mesh that Check reuses for baking.
    /// </summary>
    void Start()
    {
        // Create a temporary mesh to hold the baked mesh
        mesh = new Mesh();

        // Bake the current pose of the mesh
        skinnedMeshRenderer.BakeMesh(mesh);
    }

    public void Check()
    {
        // Bake the current pose of the mesh
        skinnedMeshRenderer.BakeMesh(mesh);

        // Access the vertices
        Vector3[] vertices = mesh.vertices;
        Debug.Log("Checking");

        // Convert local vertex positions to world positions
        for (int i = 0; i < vertices.Length; i++)
        {
            // Only indices 2220 through 2230 inclusive are logged, which is 11 vertices. A smaller
            // mesh logs none.
            if (i >= 2220 && i <= 2230)
            {
                // Baked vertices are local to the renderer's transform, so they are converted with
                // its TransformPoint.
                Vector3 worldPos = skinnedMeshRenderer.transform.TransformPoint(vertices[i]);
                Debug.Log($"Vertex {i} world position: {worldPos}");
            }
        }
    }
}
