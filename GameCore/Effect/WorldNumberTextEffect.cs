/*
 * Floats a number upward from a world position with a random drift and fades it over one unscaled
 * second. Spawn nudges the position on z and scales the text by a camera factor times scale. It
 * then sets the number and colour, randomizes the offset and calls Init. Update eases the text
 * toward (0, 2, 0) plus that offset and fades it by alphaCurve scaled by the stored alpha.
 */
using UnityEngine;

namespace GameCore;

public class WorldNumberTextEffect : Effect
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

    private NumberTextMesh _numberTextMesh;

    public NumberTextMesh text => this.FindChildOrAddComponent(ref _numberTextMesh, "text");

    private Vector3 offset;
    private Color color;
    private double number;

    public void SetNumber(double number, Color color)
    {
        this.number = number;
        this.color = color;

        text.number = number;
        text.color = color;

        // The number and colour are always assigned, but Refresh runs only when
        // Util.LimitRateInvoke allows it for this type (with arguments 1 and 20), or when the last
        // refresh was more than 5 seconds ago.
        if (Util.LimitRateInvoke(typeof(WorldNumberTextEffect), limitInterval, limitCount) || Time.time - text.lastRefreshTime > 5)
        {
            text.Refresh();
        }
    }

    protected override void Update()
    {
        base.Update();

        if (text == null)
        {
            return;
        }

        var n = normalizedTime;

        text.transform.localPosition =
            Vector3.Lerp(Vector3.zero, new Vector3(0, 2, 0) + offset, Easings.CubicEaseOut(n));
        
        // Alpha comes from the stored colour rather than the current text colour, so fading does
        // not compound; for example, 0.6 times a curve value of 0.5 gives 0.3.
        text.SetColor(text.color.SetA(color.a * alphaCurve.Evaluate(n)));

    }

    const float limitInterval = 1;
    const int limitCount = 20;

    public static WorldNumberTextEffect Spawn(double number, Color color, Vector3 position, float scale = 1f)
    {
        var effect = Effect.Spawn<WorldNumberTextEffect>("worldNumberTextEffect", position);

        // The effect is shifted 0.01 toward negative z from the requested position.
        effect.transform.position = position + new Vector3(0, 0, -0.01f);
        effect.duration = 1;
        effect.useUnscaledTime = true;
        effect.text.transform.localPosition = Vector3.zero;
        effect.text.transform.localEulerAngles = new Vector3(0, 1, 0);
        effect.text.transform.localScale = Util.modelScaleFor45DegreesCamera * scale;
        effect.SetNumber(number, color);
        // The drift offset falls between -1 and 1 on x and between -0.4 and 0.4 on y.
        effect.offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-0.4f, 0.4f));
        effect.Init();

        return effect;
    }
}
