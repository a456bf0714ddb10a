/*
 * Empties the attached TrailRenderer whenever this object is enabled, dropping any old trail.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore
{
    [RequireComponent(typeof(TrailRenderer))]
    public class ClearTrailRendererOnEnable : MonoBehaviour
    {
        private TrailRenderer tr;
        
        void Awake()
        {
            tr = GetComponent<TrailRenderer>();
        }

        void OnEnable()
        {
            // Awake runs before the first OnEnable, so tr is already set here.
            tr.Clear();
        }
    }
}
