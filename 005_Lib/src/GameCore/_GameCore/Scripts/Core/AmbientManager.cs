using UnityEngine;
namespace GameCore
{
    public class AmbientManager : Singleton<AmbientManager>
    {
        public Color initialAmbientColor { get; private set; }
        private Coroutine animateAmbientColorRoutine;

        private void Awake()
        {
            this.initialAmbientColor = RenderSettings.ambientLight;
        }

        public void SetAmbientColor(Color v)
        {
            RenderSettings.ambientLight = v;
        }

        public void SetBloodAmbientEnabled(bool v)
        {
            animateAmbientColorRoutine?.Stop(this);

            if (v)
            {
                animateAmbientColorRoutine = this.StartAnimateFloat(initialValue: 0, finalValue: 1, duration: 1, deltaTimeFunc: () => Time.unscaledDeltaTime, onUpdate: x =>
                {
                    this.SetAmbientColor(Color.Lerp(initialAmbientColor, Color.red, x));
                });

                Singleton<AudioManager>.Instance.TransitionToDistortion(1);
            }
            else
            {
                animateAmbientColorRoutine = this.StartAnimateFloat(initialValue: 0, finalValue: 1, duration: 0.5f, deltaTimeFunc: () => Time.unscaledDeltaTime, onUpdate: x =>
                {
                    this.SetAmbientColor(Color.Lerp(RenderSettings.ambientLight, initialAmbientColor, x));
                });

                Singleton<AudioManager>.Instance.TransitionToDefault(0.5f);
            }
        }
    }
}
