/*
 * Draws a warning line between two tracked points, with a fill that grows along it as the effect
 * plays. Spawn stores the two point providers along with the duration, colour and width. Each
 * LateUpdate then re-reads both points and stretches the background sprite to their distance. It
 * aims the transform from start to end, sets the fill to the same fraction of the length as
 * normalizedTime, and fades the background in with that time. The effect recycles itself as soon
 * as either provider yields null.
 */
using System;
using UnityEngine;

namespace GameCore;

public class LineAttackWarningEffect : Effect
{
    private SpriteRenderer _fillSr;

    /// <summary>
    /// The spawn colour is kept unchanged so the background alpha can be recomputed from it each
    /// frame, rather than from the already faded current alpha.
    /// </summary>
    private Color color;

    public SpriteRenderer fillSr => this.FindChild(ref _fillSr);

    public float fillNormalizedPos
    {
        // This is the fill as a fraction of length; for example, with length 10, setting 0.3 gives
        // fillPos 3.
        get => fillPos / length;
        set => fillPos = value * length;
    }

    public float fillPos
    {
        get => fillSr?.size.x ?? 0;
        set
        {
            if (fillSr)
            {
                // The fill is clamped between 1 and the current length, so it can never overrun
                // the background.
                fillSr.size = fillSr.size.SetX(Mathf.Clamp(value, 1, length));
            }
        }
    }

    public float width
    {
        get => sr?.size.y ?? 0;
        set
        {
            // The width is floored at 1 and written to both sprites so the fill and the background
            // stay equally thick.
            value = Mathf.Max(value, 1);

            if (sr)
            {
                sr.size = sr.size.SetY(value);
            }

            if (fillSr)
            {
                fillSr.size = fillSr.size.SetY(value);
            }
        }
    }

    public float length
    {
        get => sr?.size.x ?? 0;
        set
        {
            if (sr)
            {
                // Only the background changes size here; the fill's x size is left as it was until
                // fillPos is set again.
                sr.size = sr.size.SetX(value);
            }
        }
    }

    public Color fillColor
    {
        get => fillSr?.color ?? Color.white;
        set
        {
            if (fillSr)
            {
                fillSr.color = value;
            }
        }
    }

    public Color bgColor
    {
        get => sr?.color ?? Color.white;
        set
        {
            if (sr)
            {
                sr.color = value;
            }
        }
    }

    public Func<Vector3?> getStartPoint { get; set; }
    public Func<Vector3?> getEndPoint { get; set; }

    private void LateUpdate()
    {
        var startPoint = getStartPoint?.Invoke();
        var endPoint = getEndPoint?.Invoke();

        // A null from either provider ends the effect, and this also covers a provider that was
        // never assigned.
        if (startPoint == null || endPoint == null)
        {
            Recycle();
            return;
        }

        // Length must be updated before fillNormalizedPos below, because that setter multiplies by
        // the new length.
        length = Vector3.Distance(endPoint.Value, startPoint.Value);

        // LookRotation points forward from start to end, and the fixed Euler offset reorients the
        // sprite relative to that direction.
        transform.SetPositionAndRotation(startPoint.Value, Quaternion.LookRotation(endPoint.Value - startPoint.Value) * Quaternion.Euler(91, 0, 90));

        fillNormalizedPos = normalizedTime;

        // For example, a spawn alpha of 0.8 at normalizedTime 0.5 gives a background alpha of 0.4.
        bgColor = bgColor.SetA(color.a * normalizedTime);
    }

    public static LineAttackWarningEffect Spawn(Func<Vector3?> getStartPoint, Func<Vector3?> getEndPoint, float duration, Color color, float width)
    {
        // The initial position is the start point at spawn time, or the origin if no start
        // provider is given.
        var effect = Effect.Spawn<LineAttackWarningEffect>("lineAttackWarningEffect", getStartPoint?.Invoke() ?? Vector3.zero);

        effect.getStartPoint = getStartPoint;
        effect.getEndPoint = getEndPoint;
        effect.duration = duration;
        effect.fillColor = color;
        effect.bgColor = color;
        effect.color = color;
        effect.width = width;

        return effect;
    }
}
