// Stand-in for UnityEngine.AI (Unity's navigation module): no navmesh is baked; an agent walks in a straight
// line to its destination at its speed on the frame loop, obstacles only hold their values.
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public enum NavMeshObstacleShape { Capsule, Box }

    public class NavMeshData : Object
    {
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;

        public void Remove() => data = null;
    }

    public static class NavMesh
    {
        public static int pathfindingIterationsPerFrame = 100;

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
            => new NavMeshDataInstance { data = navMeshData };
    }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape;
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public float radius = 0.5f;
        public float height = 2f;
    }

    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float radius = 0.5f;
        public float height = 2f;
        public bool autoBraking = true;
        public int avoidancePriority = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        Vector3? destination;

        public bool isOnNavMesh => isActiveAndEnabled;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            destination = target;
            return true;
        }

        public void ResetPath() => destination = null;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            destination = null;
            return true;
        }

        void Update()
        {
            if (destination == null) return;
            transform.position = Vector3.MoveTowards(transform.position, destination.Value, speed * Time.deltaTime);
            if (transform.position == destination.Value) destination = null;
        }
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;

    public class NavMeshSurface : MonoBehaviour
    {
        public void BuildNavMesh() { }
    }
}
