// Stand-in for NGUI 3's event side (EventDelegate, UIButtonColor, UIButton, UIToggle, UIInput,
// UICamera), written from the game's calls. The host plays UICamera's part by sending the "OnClick"
// message to the clicked object; buttons and toggles answer it and run their EventDelegate lists.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback m_callback;
    readonly MonoBehaviour m_target;
    readonly string m_methodName;

    public EventDelegate(Callback call)
    {
        m_callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        m_target = target;
        m_methodName = methodName;
    }

    /// <summary>Calls the method; false when its owner is gone.</summary>
    public bool Execute()
    {
        if (m_callback != null)
        {
            Object owner = m_callback.Target as Object;
            if (!ReferenceEquals(owner, null) && owner == null)
                return false;
            m_callback();
            return true;
        }
        if (m_target == null || string.IsNullOrEmpty(m_methodName))
            return false;
        Engine.Call(m_target, m_methodName);
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate del in list.ToArray())
            if (del != null)
                del.Execute();
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        EventDelegate del = new EventDelegate(callback);
        Add(list, del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate del)
    {
        if (list != null && del != null && !list.Contains(del))
            list.Add(del);
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        Add(list, del);
    }

    public override bool Equals(object obj)
    {
        EventDelegate other = obj as EventDelegate;
        if (other == null)
            return false;
        if (m_callback != null || other.m_callback != null)
            return Equals(m_callback, other.m_callback);
        return ReferenceEquals(m_target, other.m_target) && m_methodName == other.m_methodName;
    }

    public override int GetHashCode()
    {
        return m_callback != null ? m_callback.GetHashCode() : (m_methodName ?? "").GetHashCode();
    }
}

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    State m_state;

    /// <summary>The object whose look follows the state; this object when not set.</summary>
    public GameObject tweenTarget;

    public State state
    {
        get { return m_state; }
        set { SetState(value, false); }
    }

    public virtual void SetState(State state, bool instant)
    {
        m_state = state;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    string m_normalSprite;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    UISprite sprite
    {
        get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>(); }
    }

    /// <summary>The sprite shown in the normal state: the sprite's own until set.</summary>
    public string normalSprite
    {
        get
        {
            if (m_normalSprite == null && sprite != null)
                m_normalSprite = sprite.spriteName;
            return m_normalSprite;
        }
        set { m_normalSprite = value; }
    }

    /// <summary>Clicks reach the button while it is enabled and its collider, if any, is too.</summary>
    public bool isEnabled
    {
        get { return enabled && gameObject.GetComponents<Collider>().All(c => c.enabled); }
        set
        {
            enabled = value;
            foreach (Collider c in gameObject.GetComponents<Collider>())
                c.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    public override void SetState(State state, bool instant)
    {
        string normal = normalSprite;
        base.SetState(state, instant);
        string name = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : normal;
        if (string.IsNullOrEmpty(name))
            name = normal;
        if (!string.IsNullOrEmpty(name) && sprite != null)
            sprite.spriteName = name;
    }

    void OnClick()
    {
        if (current != null || !isEnabled)
            return;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    bool m_value;
    bool m_initialised;

    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Before Start the value is startsActive; after it, a change runs onChange.</summary>
    public bool value
    {
        get { return m_initialised ? m_value : startsActive; }
        set
        {
            if (!m_initialised)
                startsActive = value;
            else if (m_value != value)
                Set(value);
        }
    }

    void Start()
    {
        m_initialised = true;
        Set(startsActive);
    }

    void Set(bool state)
    {
        m_value = state;
        UIToggle before = current;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = before;
        }
    }

    void OnClick()
    {
        if (enabled)
            value = !value;
    }
}

public class UIInput : MonoBehaviour
{
    public enum OnReturnKey { Default, Submit, NewLine }

    public static UIInput current;

    string m_value = "";

    public UILabel label;
    public OnReturnKey onReturnKey;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public bool isSelected;

    /// <summary>The typed text; the host types by setting it.</summary>
    public string value
    {
        get { return m_value; }
        set
        {
            m_value = value ?? "";
            UpdateLabel();
        }
    }

    public void UpdateLabel()
    {
        if (label != null)
            label.text = m_value;
    }

    public void Submit()
    {
        current = this;
        try
        {
            EventDelegate.Execute(onSubmit);
        }
        finally
        {
            current = null;
        }
    }

    void Update()
    {
        if (isSelected && onReturnKey != OnReturnKey.NewLine && Input.GetKeyDown("return"))
            Submit();
    }
}

public class UICamera : MonoBehaviour
{
    /// <summary>Gets the events that hit no widget; the host sends them there.</summary>
    public static GameObject fallThrough;

    internal static Camera FindCamera()
    {
        UICamera ui = Engine.s_behaviours.OfType<UICamera>().FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy);
        Camera cam = ui != null ? ui.gameObject.GetComponent<Camera>() : null;
        return cam != null ? cam : Camera.main;
    }
}
