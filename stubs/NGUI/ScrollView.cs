// Stand-in for NGUI 3's UIScrollView and UICenterOnChild, written from the game's calls. The
// content is the widgets under the scroll view; the view is the clip region of its UIPanel. Moving
// shifts the content and the clip offset the other way, so the view stays put on screen. Restoring
// and centring move at once (no spring).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    bool m_pressed;
    bool m_dragged;

    internal UIPanel panel
    {
        get
        {
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p : gameObject.AddComponent<UIPanel>();
        }
    }

    public bool isDragging
    {
        get { return m_pressed && m_dragged; }
    }

    /// <summary>The view's left, top, right and bottom in this object's space.</summary>
    internal Vector3[] ViewSides()
    {
        return panel.GetSides(transform);
    }

    /// <summary>Whether there is content, and its extent in this object's space.</summary>
    bool ContentBounds(out Vector2 min, out Vector2 max)
    {
        min = new Vector2(float.MaxValue, float.MaxValue);
        max = new Vector2(float.MinValue, float.MinValue);
        bool any = false;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
        {
            if (w.gameObject == gameObject)
                continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = transform.InverseTransformPoint(corner);
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                any = true;
            }
        }
        return any;
    }

    /// <summary>Content larger than the view must cover it; smaller content must stay inside it.</summary>
    static float Fit(float min, float max, float viewMin, float viewMax)
    {
        bool larger = max - min > viewMax - viewMin;
        if (larger ? min > viewMin : min < viewMin)
            return viewMin - min;
        if (larger ? max < viewMax : max > viewMax)
            return viewMax - max;
        return 0f;
    }

    /// <summary>There are no scroll bars, and bounds are measured afresh each time.</summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
    }

    public bool RestrictWithinBounds(bool instant)
    {
        return RestrictWithinBounds(instant, true, true);
    }

    /// <summary>Pulls the content back inside the view; true when it had to move.</summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        Vector2 min, max;
        if (!ContentBounds(out min, out max))
            return false;
        Vector3[] view = ViewSides();
        Vector3 offset = new Vector3(horizontal ? Fit(min.x, max.x, view[0].x, view[2].x) : 0f, vertical ? Fit(min.y, max.y, view[3].y, view[1].y) : 0f, 0f);
        if (offset.sqrMagnitude < 0.01f)
            return false;
        MoveRelative(offset);
        return true;
    }

    /// <summary>Puts the content's top-left corner at the view's top-left corner.</summary>
    public void ResetPosition()
    {
        Vector2 min, max;
        if (!ContentBounds(out min, out max))
            return;
        Vector3[] view = ViewSides();
        MoveRelative(new Vector3(view[0].x - min.x, view[1].y - max.y, 0f));
    }

    public void MoveRelative(Vector3 relative)
    {
        UIPanel p = panel;
        transform.localPosition += relative;
        p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    void OnPress(bool pressed)
    {
        m_pressed = pressed;
        if (pressed)
            m_dragged = false;
        else if (m_dragged)
        {
            m_dragged = false;
            RestrictWithinBounds(false);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (!m_pressed)
            return;
        m_dragged = true;
        MoveRelative(delta);
    }
}

public class UICenterOnChild : MonoBehaviour
{
    GameObject m_centered;

    public GameObject centeredObject
    {
        get { return m_centered; }
    }

    void Start()
    {
        Recenter();
    }

    /// <summary>Centres on the child nearest the middle of the view.</summary>
    void Recenter()
    {
        UIScrollView view = GetComponentInParent<UIScrollView>();
        if (view == null)
            return;
        Vector3 middle = Middle(view);
        Transform nearest = null;
        float best = float.MaxValue;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeInHierarchy)
                continue;
            float d = (view.transform.InverseTransformPoint(child.position) - middle).sqrMagnitude;
            if (d < best)
            {
                best = d;
                nearest = child;
            }
        }
        if (nearest != null)
            CenterOn(nearest);
    }

    public void CenterOn(Transform target)
    {
        UIScrollView view = GetComponentInParent<UIScrollView>();
        if (view == null || target == null)
            return;
        Vector3 offset = Middle(view) - view.transform.InverseTransformPoint(target.position);
        offset.z = 0f;
        view.MoveRelative(offset);
        m_centered = target.gameObject;
    }

    static Vector3 Middle(UIScrollView view)
    {
        Vector3[] sides = view.ViewSides();
        return new Vector3((sides[0].x + sides[2].x) * 0.5f, (sides[1].y + sides[3].y) * 0.5f, 0f);
    }
}
