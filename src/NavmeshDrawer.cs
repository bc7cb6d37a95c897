/*
 * Copies the current navmesh triangulation into a mesh on a new NavMesh object, which is active
 * only when render is set, and destroys that object on request; 32-bit indices let the mesh go
 * past 65535 vertices.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavmeshDrawer : MonoBehaviour
{
    public bool isRendered;
    GameObject navMeshObject;

    public void GenerateNavMeshGameObject(bool render)
    {
        NavMeshTriangulation triangulation = NavMesh.CalculateTriangulation();
        Mesh mesh = new Mesh();
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = triangulation.vertices;
        mesh.triangles = triangulation.indices;

        navMeshObject = new GameObject("NavMesh");
        navMeshObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        navMeshObject.AddComponent<MeshRenderer>();
        navMeshObject.SetActive(render);
        isRendered = render;
    }

    public void DestroyNavMeshGameObject()
    {
        Destroy(navMeshObject);
    }
}
