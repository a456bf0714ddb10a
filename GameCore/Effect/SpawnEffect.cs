/*
 * A spinning, fading marker shown for three seconds at a spawn position. Awake sets the default
 * layer and a half-transparent red emission on the Model component. Update spins the marker about
 * its local z axis and sets the sprite alpha from alphaCurve.
 */
using UnityEngine;

namespace GameCore;

public class SpawnEffect : Effect
{
    private Model _model;

    private Model model => this.GetOrAddComponent(ref _model);


    public AnimationCurve alphaCurve { get; set; } = new AnimationCurve
    {
        keys = new Keyframe[]
        {
            new Keyframe(0, 0, 0, 0),
            new Keyframe(0.2f, 1, 0, 0),
            new Keyframe(0.8f, 1, 0, 0),
            new Keyframe(1, 0, 0, 0),
        }
    };

    private void Awake()
    {
        gameObject.layer = GameLayer.Default.index;
        model.emissionColor = new Color(1, 0, 0, 0.5f);
    }

    protected override void Update()
    {
        base.Update();
        // The marker spins at 300 degrees per second of scaled time.
        transform.localEulerAngles += new Vector3(0, 0, Time.deltaTime * 300);
        sr.color = sr.color.SetA(alphaCurve.Evaluate(localTime));
    }

    public static SpawnEffect Spawn(Vector3 pos)
    {
        // The marker is placed 0.01 below the requested position.
        var effect = Effect.Spawn<SpawnEffect>("spawnEffect", pos.AddY(-0.01f));

        effect.duration = 3;
        effect.transform.localEulerAngles = new Vector3(90, 0, 0);
        // Update runs once straight away so the rotation and alpha are applied before the first
        // rendered frame.
        effect.Update();

        return effect;
    }
}
