/*
 * While enabled, adds the assigned NavMeshData to the navigation system at this object's position
 * and rotation, and removes it on disable; every enabled instance is also kept in the static all
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace GameCore
{
    public class NavMeshPrefabInstance : MonoBehaviour
    {
        public static List<NavMeshPrefabInstance> all = new List<NavMeshPrefabInstance>();
        [SerializeField]
        private NavMeshData m_navMeshData;

        public NavMeshData navMeshData
        {
            get { return m_navMeshData; }
            set { m_navMeshData = value; }
        }
        private NavMeshDataInstance m_instance = default;

        private void OnEnable()
        {
            // Without data nothing is added, yet the instance is still listed in all.
            if (navMeshData)
            {
                // The returned handle is kept so OnDisable removes exactly this added data.
                m_instance = NavMesh.AddNavMeshData(navMeshData, transform.position, transform.rotation);
            }
            all.Add(this);
        }

        private void OnDisable()
        {
            m_instance.Remove();
            all.Remove(this);
        }
    }
}
