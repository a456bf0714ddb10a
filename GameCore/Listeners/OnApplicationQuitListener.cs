/*
 * Passes Unity's application-quit message on to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnApplicationQuitListener : ListenerComponent
    {
        void OnApplicationQuit()
        {
            InvokeListeners();
        }
    }

}
