// Stand-in for NGUI 3's rectangles and widgets (UIRect, UIWidget, UILabel, UISprite, UIAtlas,
// UIPanel, UIRoot, UIProgressBar), written from the game's calls. Widgets keep their values and
// anchors place a rectangle against its targets' sides; nothing is drawn. Widgets are centred on
// their transform; a panel without a clip region covers the screen, in pixels around its UIRoot.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
    public abstract Vector3[] worldCorners { get; }

    /// <summary>Moves and sizes the rectangle to these sides, given in its parent's space.</summary>
    protected abstract void SetRect(float left, float bottom, float right, float top);

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    /// <summary>The camera of the first active UICamera, else the main camera.</summary>
    public Camera anchorCamera
    {
        get { return UICamera.FindCamera(); }
    }

    /// <summary>Middles of the left, top, right and bottom sides, in relativeTo's space.</summary>
    public Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] c = worldCorners;
        Vector3[] sides = { (c[0] + c[1]) * 0.5f, (c[1] + c[2]) * 0.5f, (c[2] + c[3]) * 0.5f, (c[3] + c[0]) * 0.5f };
        if (relativeTo != null)
            for (int i = 0; i < 4; i++)
                sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        return sides;
    }

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
        leftAnchor.Set(0f, 0f);
        rightAnchor.Set(1f, 0f);
        bottomAnchor.Set(0f, 0f);
        topAnchor.Set(1f, 0f);
        UpdateAnchors();
    }

    /// <summary>Anchors are measured afresh on every update, so there is nothing kept to reset.</summary>
    public void ResetAnchors()
    {
    }

    public void UpdateAnchors()
    {
        if (!isAnchored)
            return;
        Transform parent = transform.parent;
        Vector3[] own = GetSides(parent);
        float left = own[0].x, top = own[1].y, right = own[2].x, bottom = own[3].y;
        float width = right - left, height = top - bottom;
        float l = Side(leftAnchor, parent, true, left);
        float r = Side(rightAnchor, parent, true, right);
        float b = Side(bottomAnchor, parent, false, bottom);
        float t = Side(topAnchor, parent, false, top);
        if (leftAnchor.target == null && rightAnchor.target != null)
            l = r - width;
        else if (rightAnchor.target == null && leftAnchor.target != null)
            r = l + width;
        if (bottomAnchor.target == null && topAnchor.target != null)
            b = t - height;
        else if (topAnchor.target == null && bottomAnchor.target != null)
            t = b + height;
        SetRect(l, b, r, t);
    }

    static float Side(AnchorPoint anchor, Transform parent, bool horizontal, float current)
    {
        if (anchor.target == null)
            return current;
        UIRect rect = anchor.target.GetComponent<UIRect>();
        Vector3[] sides;
        if (rect != null)
            sides = rect.GetSides(parent);
        else
        {
            Vector3 p = parent == null ? anchor.target.position : parent.InverseTransformPoint(anchor.target.position);
            sides = new Vector3[] { p, p, p, p };
        }
        float from = horizontal ? sides[0].x : sides[3].y;
        float to = horizontal ? sides[2].x : sides[1].y;
        return from + (to - from) * anchor.relative + anchor.absolute;
    }

    void Update()
    {
        UpdateAnchors();
    }
}

public class UIWidget : UIRect
{
    Color m_color = Color.white;
    int m_width = 100;
    int m_height = 100;

    public Color color
    {
        get { return m_color; }
        set { m_color = value; }
    }

    public override float alpha
    {
        get { return m_color.a; }
        set { m_color.a = value; }
    }

    public int width
    {
        get { return m_width; }
        set { m_width = Mathf.Max(value, 2); }
    }

    public int height
    {
        get { return m_height; }
        set { m_height = Mathf.Max(value, 2); }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            float x = m_width * 0.5f, y = m_height * 0.5f;
            return new Vector3[]
            {
                transform.TransformPoint(new Vector3(-x, -y, 0f)),
                transform.TransformPoint(new Vector3(-x, y, 0f)),
                transform.TransformPoint(new Vector3(x, y, 0f)),
                transform.TransformPoint(new Vector3(x, -y, 0f)),
            };
        }
    }

    protected override void SetRect(float left, float bottom, float right, float top)
    {
        Vector3 scale = transform.localScale;
        transform.localPosition = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, transform.localPosition.z);
        width = Mathf.RoundToInt((right - left) / (scale.x == 0f ? 1f : scale.x));
        height = Mathf.RoundToInt((top - bottom) / (scale.y == 0f ? 1f : scale.y));
    }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }

    static readonly Regex s_markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|-|/?[bius]|/?sub|/?sup)\]");

    string m_text = "";

    public int fontSize = 16;
    public Effect effectStyle;

    public string text
    {
        get { return m_text; }
        set { m_text = value ?? ""; }
    }

    /// <summary>Breaks the text into lines at spaces so each fits the width, taking a character
    /// as half the font size wide (colour and style tags take no room). Returns whether the lines
    /// fit the height; final holds every line.</summary>
    public bool Wrap(string text, out string final)
    {
        float charWidth = Mathf.Max(fontSize, 1) * 0.5f;
        int perLine = Mathf.Max(1, (int)(width / charWidth));
        List<string> lines = new List<string>();
        foreach (string paragraph in (text ?? "").Replace("\r", "").Split('\n'))
        {
            string line = "";
            foreach (string word in paragraph.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && s_markup.Replace(longer, "").Length > perLine)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                    line = longer;
            }
            lines.Add(line);
        }
        final = string.Join("\n", lines);
        return lines.Count * Mathf.Max(fontSize, 1) <= height;
    }
}

public class UISpriteData
{
    public string name;
    public int width;
    public int height;
}

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        return spriteList.FirstOrDefault(s => s.name == name);
    }
}

public class UISprite : UIWidget
{
    float m_fillAmount = 1f;

    public string spriteName;
    public UIAtlas atlas;

    public float fillAmount
    {
        get { return m_fillAmount; }
        set { m_fillAmount = Mathf.Clamp01(value); }
    }

    /// <summary>The sprite's entry in its atlas. Atlases are not shipped: without one, or without
    /// the entry, the sprite's own size stands in.</summary>
    public UISpriteData GetAtlasSprite()
    {
        UISpriteData data = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (data == null)
            data = new UISpriteData { name = spriteName, width = width, height = height };
        return data;
    }
}

public class UIPanel : UIRect
{
    float m_alpha = 1f;

    /// <summary>Centre x, y and size z, w of the clipped area; a zero size means no clipping.</summary>
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;

    public override float alpha
    {
        get { return m_alpha; }
        set { m_alpha = Mathf.Clamp01(value); }
    }

    bool clips
    {
        get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Transform space = transform;
            float cx = 0f, cy = 0f, x = Screen.width * 0.5f, y = Screen.height * 0.5f;
            if (clips)
            {
                cx = baseClipRegion.x + clipOffset.x;
                cy = baseClipRegion.y + clipOffset.y;
                x = baseClipRegion.z * 0.5f;
                y = baseClipRegion.w * 0.5f;
            }
            else
            {
                UIRoot root = GetComponentInParent<UIRoot>();
                if (root != null)
                    space = root.transform;
            }
            return new Vector3[]
            {
                space.TransformPoint(new Vector3(cx - x, cy - y, 0f)),
                space.TransformPoint(new Vector3(cx - x, cy + y, 0f)),
                space.TransformPoint(new Vector3(cx + x, cy + y, 0f)),
                space.TransformPoint(new Vector3(cx + x, cy - y, 0f)),
            };
        }
    }

    /// <summary>An unclipped panel covers the screen whatever its anchors say.</summary>
    protected override void SetRect(float left, float bottom, float right, float top)
    {
        if (!clips)
            return;
        Vector3 pos = transform.localPosition;
        baseClipRegion = new Vector4((left + right) * 0.5f - pos.x - clipOffset.x, (bottom + top) * 0.5f - pos.y - clipOffset.y, right - left, top - bottom);
    }
}

public class UIRoot : MonoBehaviour
{
}

public class UIProgressBar : MonoBehaviour
{
    float m_value = 1f;
    float m_alpha = 1f;

    public float value
    {
        get { return m_value; }
        set { m_value = Mathf.Clamp01(value); }
    }

    public float alpha
    {
        get { return m_alpha; }
        set { m_alpha = Mathf.Clamp01(value); }
    }
}
