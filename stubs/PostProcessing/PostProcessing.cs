// Stand-in for UnityEngine.Rendering.PostProcessing (Unity's Post-processing Stack v2): volumes, profiles and
// effect settings hold their values; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    public class ParameterOverride<T>
    {
        public T value;
    }

    public class ColorParameter : ParameterOverride<Color>
    {
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new();

        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
        public float weight = 1f;
    }

    public class PostProcessLayer : MonoBehaviour
    {
    }
}
