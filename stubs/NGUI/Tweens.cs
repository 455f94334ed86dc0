// Stand-in for NGUI 3's tweens (UITweener, TweenScale, TweenPosition, TweenAlpha), written from the
// game's calls. Each frame an enabled tween moves its factor by the frame's time over its duration
// (after its delay), applies the eased value, and at the end of a Once tween disables itself and
// runs its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

    public enum Style { Once, Loop, PingPong }

    float m_factor;
    bool m_forward = true;
    bool m_delayStarted;
    float m_delayLeft;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    public float tweenFactor
    {
        get { return m_factor; }
        set { m_factor = Mathf.Clamp01(value); }
    }

    void Update()
    {
        float delta = ignoreTimeScale ? Engine.FrameTime : Time.deltaTime;
        if (!m_delayStarted)
        {
            m_delayStarted = true;
            m_delayLeft = delay;
        }
        if (m_delayLeft > 0f)
        {
            m_delayLeft -= delta;
            return;
        }
        float step = duration > 0f ? delta / duration : 1f;
        m_factor += m_forward ? step : -step;
        bool finished = false;
        if (style == Style.Loop)
        {
            if (m_factor > 1f || m_factor < 0f)
                m_factor -= Mathf.Floor(m_factor);
        }
        else if (style == Style.PingPong)
        {
            if (m_factor > 1f)
            {
                m_factor = 2f - m_factor;
                m_forward = false;
            }
            else if (m_factor < 0f)
            {
                m_factor = -m_factor;
                m_forward = true;
            }
        }
        else if (m_factor >= 1f || m_factor <= 0f)
        {
            m_factor = Mathf.Clamp01(m_factor);
            finished = true;
        }
        Sample(m_factor);
        if (!finished)
            return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    public void Sample(float factor)
    {
        float t = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
            t = t * t;
        else if (method == Method.EaseOut)
            t = 1f - (1f - t) * (1f - t);
        else if (method == Method.EaseInOut)
            t = t * t * (3f - 2f * t);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(t) : t);
    }

    /// <summary>Applies the value at the eased factor t.</summary>
    protected abstract void OnUpdate(float t);

    public abstract void SetStartToCurrentValue();

    public void Play(bool forward)
    {
        m_forward = forward;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Plays back toward the start when it is on its way to, or at, the end; else forward.</summary>
    public void Toggle()
    {
        Play(!(m_factor > 0f && m_forward));
    }

    /// <summary>Back to the start of the current direction, the delay waited again.</summary>
    public void ResetToBeginning()
    {
        m_delayStarted = false;
        m_factor = m_forward ? 0f : 1f;
        Sample(m_factor);
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Set(onFinished, new EventDelegate(del));
    }

    public void SetOnFinished(EventDelegate del)
    {
        EventDelegate.Set(onFinished, del);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float t)
    {
        value = from * (1f - t) + to * t;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    protected override void OnUpdate(float t)
    {
        value = from * (1f - t) + to * t;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }
}

/// <summary>Fades the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
    float m_alpha = 1f;

    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            return rect != null ? rect.alpha : m_alpha;
        }
        set
        {
            m_alpha = value;
            UIRect rect = GetComponent<UIRect>();
            if (rect != null)
                rect.alpha = value;
        }
    }

    protected override void OnUpdate(float t)
    {
        value = from * (1f - t) + to * t;
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }
}
