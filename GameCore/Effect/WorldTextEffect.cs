/*
 * TextMeshPro floating text that rises and fades over one unscaled second. Spawn sets the string,
 * colour and a random offset, then calls Init. Update eases the text toward (0, 2, 0) plus that
 * offset and applies the stored colour with its alpha scaled by alphaCurve. SpawnLimitRate puts
 * Spawn behind Util.LimitRateInvoke and returns null when the call is refused, so its callers must
 * accept null.
 */
using TMPro;
using UnityEngine;

namespace GameCore;

public class WorldTextEffect : Effect
{
    public AnimationCurve alphaCurve = new AnimationCurve
    {
        keys = new Keyframe[]
        {
            new Keyframe(0, 0, 0, 0),
            new Keyframe(0.1f, 1, 0, 0),
            new Keyframe(0.5f, 1, 0, 0),
            new Keyframe(1, 0, 0, 0),
        }
    };

    private TMP_Text _textMesh;

    public TMP_Text textMesh => this.FindChild(ref _textMesh);

    private Vector3 offset;
    private Color color;

    protected override void Update()
    {
        base.Update();

        if (textMesh == null)
        {
            return;
        }

        var n = normalizedTime;

        textMesh.transform.localPosition =
            Vector3.Lerp(Vector3.zero, new Vector3(0, 2, 0) + offset, Easings.CubicEaseOut(n));
        
        // The stored spawn colour is used each frame, so the fade never builds on an already faded
        // value.
        textMesh.SetColor(color.MultiplyA(alphaCurve.Evaluate(n)));

    }

    public void SetText(string str)
    {
        // A reused instance that already shows this string is left untouched instead of having its
        // text reassigned.
        if (textMesh.text == str)
        {
            return;
        }

        textMesh.text = str;
    }

    const float limitInterval = 1;
    const int limitCount = 20;

    public static WorldTextEffect SpawnLimitRate(string str, Color color, Vector3 position)
    {
        // A refused call spawns nothing and returns null.
        if (!Util.LimitRateInvoke(typeof(WorldTextEffect), limitInterval, limitCount))
        {
            return null;
        }

        return Spawn(str, color, position);
    }

    public static WorldTextEffect Spawn(string str, Color color, Vector3 position)
    {
        var effect = Effect.Spawn<WorldTextEffect>("worldTextEffect", position);

        effect.transform.position = position + new Vector3(0, 0, -0.01f);
        effect.duration = 1;
        effect.useUnscaledTime = true;
        effect.textMesh.transform.localPosition = Vector3.zero;
        effect.textMesh.transform.localEulerAngles = new Vector3(0, 1, 0);
        effect.SetText(str);
        effect.color = color;
        // The drift offset falls between -1 and 1 on x and between -0.4 and 0.4 on y, with z left
        // at 0.
        effect.offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-0.4f, 0.4f));
        effect.Init();

        return effect;
    }
}
