/*
 * Calls its listeners once at the end of every frame, from a coroutine started in OnEnable that
 * reuses one WaitForEndOfFrame instance.
 */
using System.Collections;
using UnityEngine;

namespace GameCore
{
    public class EndOfFrameListener : ListenerComponent
    {
        private void OnEnable()
        {
            StartCoroutine(Routine());
        }

        private IEnumerator Routine()
        {
            var inst = new WaitForEndOfFrame();
            while (true)
            {
                yield return inst;
                InvokeListeners();
            }
        }
    }
}
