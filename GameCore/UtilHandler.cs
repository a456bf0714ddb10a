/*
 * On Awake, registers an updater named UpdateUtil that copies Time.unscaledTime into a global
 * shader float, so shaders get a clock that Time.timeScale does not slow or pause.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameCore
{
    public class UtilHandler : Singleton<UtilHandler>
    {
        /// <summary>
        /// The property ID is looked up once and cached in a static field, so the callback never
        /// looks up the string.
        /// </summary>
        private static int id_UnscaledTime = Shader.PropertyToID("UnscaledTime");

        private void Awake()
        {
            // 更新着色器所需的值
            AgsUtil.SetUpdater(this, "UpdateUtil", () =>
            {
                Shader.SetGlobalFloat(id_UnscaledTime, UnityEngine.Time.unscaledTime);
            });
        }
    }
}
