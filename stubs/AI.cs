// Stand-in for the Unity engine (not Unity itself): navigation. No NavMesh is baked in a
// stand-in scene, so sampling finds nothing and agents are never on one; the scripts then take
// their own no-NavMesh paths. Agents keep their settings.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public bool isStopped;

        public bool isOnNavMesh => false;
        public bool pathPending => false;
        public float remainingDistance => 0f;
        public Vector3 velocity => Vector3.zero;

        public bool SetDestination(Vector3 target)
        {
            return false;
        }
    }
}
