/*
 * Stores one scenario document as a Unity asset; ToString yields null when none is assigned.
 */
using UnityEngine;

namespace GameCore
{
    public class ScenarioAsset : ScriptableObject
    {
        public ScenarioDocData scenarioDoc;

        public override string ToString()
        {
            return scenarioDoc?.ToString();
        }
    }
}
