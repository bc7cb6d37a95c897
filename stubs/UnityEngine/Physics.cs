// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// Sphere colliders and the overlap query on them; there is no simulation.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<SphereCollider>())
                .Where(s => Vector3.Distance(s.transform.position, position) <= radius + s.radius).ToArray();
        }
    }
}
