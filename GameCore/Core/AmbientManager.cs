/*
 * Tints the scene's ambient light toward red and back over unscaled time, pairing each change with
 * an audio transition. The ambient color read in Awake is the base that both fades use, and a new
 * fade stops the one before it.
 */
using UnityEngine;
namespace GameCore
{
    public class AmbientManager : Singleton<AmbientManager>
    {
        public Color initialAmbientColor { get; private set; }
        private Coroutine animateAmbientColorRoutine;

        private void Awake()
        {
            // Read once here, so later tints never move the base color that is restored when the
            // effect ends.
            this.initialAmbientColor = RenderSettings.ambientLight;
        }

        public void SetAmbientColor(Color v)
        {
            RenderSettings.ambientLight = v;
        }

        public void SetBloodAmbientEnabled(bool v)
        {
            // Stopping the running fade first keeps two routines from writing the ambient light on
            // the same frames.
            animateAmbientColorRoutine?.Stop(this);

            if (v)
            {
                animateAmbientColorRoutine = this.StartAnimateFloat(startValue: 0, endValue: 1, duration: 1, getDeltaTime: () => Time.unscaledDeltaTime, onGetValue: x =>
                {
                    this.SetAmbientColor(Color.Lerp(initialAmbientColor, Color.red, x));
                });

                Singleton<AudioManager>.Instance.TransitionToDistortion(1);
            }
            else
            {
                animateAmbientColorRoutine = this.StartAnimateFloat(startValue: 0, endValue: 1, duration: 0.5f, getDeltaTime: () => Time.unscaledDeltaTime, onGetValue: x =>
                {
                    // Lerping from the current light each step still ends exactly on the base
                    // color when x reaches 1.
                    this.SetAmbientColor(Color.Lerp(RenderSettings.ambientLight, initialAmbientColor, x));
                });

                Singleton<AudioManager>.Instance.TransitionToDefault(0.5f);
            }
        }
    }
}
