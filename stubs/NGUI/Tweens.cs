// Stand-in for NGUI's tweens: UITweener plays from 0 to 1 over its duration while enabled, shaped by its curve,
// and TweenAlpha fades a widget, or else a SpriteRenderer, from one alpha to another.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    private float factor_;

    /// <summary>
    /// Goes back to the start and applies it.
    /// </summary>
    public void ResetToBeginning()
    {
        factor_ = 0f;
        Sample();
    }

    /// <summary>
    /// Plays on from where the tween is.
    /// </summary>
    public void PlayForward()
    {
        enabled = true;
    }

    private void Update()
    {
        factor_ = duration > 0f ? Mathf.Clamp01(factor_ + Time.deltaTime / duration) : 1f;
        Sample();
        if (factor_ >= 1f)
        {
            enabled = false;
        }
    }

    private void Sample()
    {
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor_) : factor_);
    }

    /// <summary>
    /// Applies the tween at this point of its curve (0 is the start, 1 the end).
    /// </summary>
    protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        float alpha = from + (to - from) * factor;
        var widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = alpha;
            return;
        }
        var sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            var color = sprite.color;
            color.a = alpha;
            sprite.color = color;
        }
    }
}
