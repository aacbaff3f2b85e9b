// Stands in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale). While
// enabled, a tween waits `delay`, then moves its value from `from` to `to` over `duration` in Update
// (real time unless ignoreTimeScale is off), then disables itself and runs onFinished, as in NGUI.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [SerializeField] protected float mFactor = 0f;
    [SerializeField] protected float mDirection = 1f;   // +1 forward, -1 reverse
    [NonSerialized] protected bool mStarted = false;
    [NonSerialized] protected float mDelayLeft = 0f;

    protected virtual void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted) { mStarted = true; mDelayLeft = delay; }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= dt;
            if (mDelayLeft > 0f) return;
            dt = -mDelayLeft;   // the part of this frame left after the delay
            mDelayLeft = 0f;
        }
        Advance(dt);
    }

    void Advance(float dt)
    {
        mFactor += duration > 0f ? dt * mDirection / duration : mDirection;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= (float)Math.Floor(mFactor);
            else if (mFactor < 0f) mFactor += 1f + (float)Math.Floor(-mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - 1f); mDirection = -mDirection; }
            else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
            mFactor = Math.Clamp(mFactor, 0f, 1f);
        }

        if (style == Style.Once && (mFactor >= 1f || mFactor <= 0f))
        {
            mFactor = Math.Clamp(mFactor, 0f, 1f);
            Sample(mFactor, true);
            enabled = false;
            mStarted = false;
            EventDelegate.Execute(onFinished);
        }
        else Sample(mFactor, false);
    }

    /// <summary>Applies the value at the given factor.</summary>
    public void Sample(float factor, bool isFinished) { OnUpdate(Math.Clamp(factor, 0f, 1f), isFinished); }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    /// <summary>Plays from where it is in the given direction (enables the component).</summary>
    public void Play(bool forward = true)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    /// <summary>Back to the start of the current direction (from, or to when reversed), delay included.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    protected static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    [NonSerialized] UIRect mRect;
    UIRect rect { get { if (mRect == null) mRect = GetComponent<UIRect>(); return mRect; } }

    /// <summary>Alpha of the widget or panel on this object.</summary>
    public float value
    {
        get { return rect != null ? rect.alpha : 1f; }
        set { if (rect != null) rect.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace = false;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}
