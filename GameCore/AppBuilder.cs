/*
 * Holds two ordered boolean build options as component fields.
 */
using UnityEngine;

namespace GameCore
{
    public class AppBuilder : TelvirixBehaviour
    {
        [Order(18)]
        public bool sendToSteam;

        [Order(19)]
        public bool autoRun;
    }
}
