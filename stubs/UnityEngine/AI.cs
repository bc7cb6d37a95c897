// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// The navmesh is the triangles of the walkable layers' meshes, not a real bake; agents do not move.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
    }

    public static class NavMesh
    {
        internal static List<Vector3> vertices = new List<Vector3>();
        internal static List<int> indices = new List<int>();

        public static NavMeshTriangulation CalculateTriangulation()
        {
            return new NavMeshTriangulation { vertices = vertices.ToArray(), indices = indices.ToArray() };
        }

        public static void RemoveAllNavMeshData()
        {
            vertices.Clear();
            indices.Clear();
        }
    }

    public class NavMeshAgent : Behaviour
    {
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public LayerMask layerMask = -1;

        public void BuildNavMesh()
        {
            foreach (MeshFilter filter in gameObject.GetComponentsInChildren<MeshFilter>())
            {
                if ((layerMask & (1 << filter.gameObject.layer)) == 0)
                    continue;
                int offset = NavMesh.vertices.Count;
                NavMesh.vertices.AddRange(filter.sharedMesh.vertices.Select(v => v + filter.transform.position));
                NavMesh.indices.AddRange(filter.sharedMesh.triangles.Select(i => i + offset));
            }
        }
    }
}
