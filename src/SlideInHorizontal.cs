/*
 * Slides the object horizontally between its current position and a point RelativeCentreX of the
 * way across the UI root panel, using a TweenPosition. The tween is built lazily on the first
 * SlideIn, SlideOut or Toggle, and the start position is captured at that moment.
 */
using UnityEngine;

public class SlideInHorizontal : MonoBehaviour
{
    public float RelativeCentreX = 0.1f;
    public float Duration = 1.0f;
    public float Delay = 0f;
    public UITweener.Method Method = UITweener.Method.EaseIn;
    
    private TweenPosition posTween;
    private bool initialised = false;
    
    public void SlideIn()
    {
        // The first call fixes the start position, so moving the object afterwards does not update
        // the tween.
        EnsureTween();
        posTween.enabled = true;
        posTween.PlayForward();
    }
    
    public void SlideOut()
    {
        EnsureTween();
        posTween.enabled = true;
        posTween.PlayReverse();
    }
    
    public void Toggle()
    {
        EnsureTween();
        posTween.enabled = true;
        posTween.Toggle();
    }
    
    void EnsureTween()
    {
        if (initialised) 
        {
            return;
        }
        
        float x = 0f;
        UIRoot root = FindUIRoot();
        UIPanel panel = root.gameObject.GetComponent("UIPanel") as UIPanel;
        
        // Sides are taken in the parent's space so the target x matches the object's local
        // position; index 0 is the left side and index 2 the right.
        Vector3[] corners = panel.GetSides(transform.parent);
        Vector3 low = corners[0];
        Vector3 hi = corners[2];
        
        // For example, sides at -500 and 500 with RelativeCentreX 0.1 give x = -400.
        x = Mathf.Lerp(low.x, hi.x, RelativeCentreX);
        posTween = this.gameObject.GetComponent<TweenPosition>();
        
        if (posTween == null)
        {
            posTween = this.gameObject.AddComponent<TweenPosition>();
        }

        posTween.SetStartToCurrentValue();
        // Only x changes; y and z stay at their starting values.
        posTween.to = new Vector3(x, posTween.from.y, posTween.from.z);

        posTween.style = UITweener.Style.Once;
        // Left disabled so nothing moves until one of the slide methods enables and plays it.
        posTween.enabled = false;
        posTween.delay = Delay;
        posTween.duration = Duration;
        posTween.method = Method;
        
        initialised = true;
    }
    
    UIRoot FindUIRoot()
    {
        Transform t = transform;
        UIRoot r = null;
        // Climbs at most 10 levels; if no UIRoot is found within them, null is returned.
        int failsafe = 0;
        while (t != null && failsafe < 10)
        {
            r = t.GetComponent<UIRoot>();
            if (r != null) break;
            t = t.parent;
            failsafe++;
        }
        return r;
    }
}
