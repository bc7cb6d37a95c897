using UnityEngine;
using UnityEngine.AI;

public class NavigationBaker : MonoBehaviour
{
    public void BakeNavigation()
    {
        NavMeshSurface surface = SceneContainer.instance.root.GetComponent<NavMeshSurface>();
        // Layer 8 holds the objects whose collider flag is 0; they stay out of the navmesh.
        surface.layerMask = ~(1 << 8);
        surface.BuildNavMesh();
    }

    public void ClearNavigationData()
    {
        NavMesh.RemoveAllNavMeshData();
    }
}
