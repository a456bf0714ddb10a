/*
 * Shows a miss sprite that drifts upward and to a random side while fading in and out over one
 * unscaled second. Spawn takes the prefab from the asset manager and ensures this component is on
 * it. It resets the position, rotation and child offset, picks the sideways direction, and then
 * calls Init. Update eases the child toward (xDir, 2, 0) and sets its alpha from alphaCurve.
 */
using UnityEngine;

namespace GameCore;

public class MissTextEffect : Effect
{
    /// <summary>
    /// Alpha rises from 0 to 1 over the first tenth, holds until halfway, then falls to 0 at the
    /// end.
    /// </summary>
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

    private SpriteRenderer _textSr;

    public SpriteRenderer textSr => this.FindChild(ref _textSr);

    private float xDir;

    protected override void Update()
    {
        base.Update();

        var n = normalizedTime;

        textSr.transform.localPosition =
            Vector3.Lerp(Vector3.zero, new Vector3(xDir, 2, 0), Easings.CubicEaseOut(n));

        textSr.color = textSr.color.SetA(alphaCurve.Evaluate(n));
    }

    public static MissTextEffect Spawn(Vector3 position)
    {
        var effect = Util.assetManager.Misc.Get<GameObject>("missText").GetOrAddComponent<MissTextEffect>().Spawn();

        effect.transform.position = position;

        effect.duration = 1;
        effect.useUnscaledTime = true;
        effect.transform.eulerAngles = Vector3.zero;
        effect.textSr.transform.localPosition = Vector3.zero;
        // The sideways drift target lies somewhere in the range -1 to 1 on x.
        effect.xDir = Random.Range(-1f, 1f);
        effect.Init();

        return effect;
    }
}
