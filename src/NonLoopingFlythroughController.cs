using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Carries its child camera mount (cameraMountStart) once along a curve over SecondsForFullPath
/// seconds, facing the look-at point, and then stops. The curve starts where the controller
/// stands and is shaped by the other children of its parent (BezierStart), in order.
/// </summary>
public class NonLoopingFlythroughController : MonoBehaviour
{
    public float SecondsForFullPath = 4.0f;

    private Transform m_mount;
    private Vector3 m_lookAt;
    private float m_time;
    private bool m_playing;
    private bool m_paused;

    public bool Playing
    {
        get { return m_playing; }
    }

    public bool Paused
    {
        get { return m_paused; }
        set { m_paused = value; }
    }

    void Awake()
    {
        m_mount = transform.Find("cameraMountStart");
    }

    public void setLookAt(Vector3 lookAt)
    {
        m_lookAt = lookAt;
        place();
    }

    public void resetPos()
    {
        m_playing = false;
        m_paused = false;
        m_time = 0.0f;
        place();
    }

    public void restart()
    {
        m_playing = true;
        m_paused = false;
        m_time = 0.0f;
        place();
    }

    void Update()
    {
        if (!m_playing || m_paused)
        {
            return;
        }
        m_time += Time.deltaTime;
        if (m_time >= SecondsForFullPath)
        {
            m_time = SecondsForFullPath;
            m_playing = false;
        }
        place();
    }

    private void place()
    {
        List<Vector3> points = new List<Vector3>();
        points.Add(transform.position);
        if (transform.parent != null)
        {
            foreach (Transform point in transform.parent)
            {
                if (point != transform)
                {
                    points.Add(point.position);
                }
            }
        }
        // De Casteljau: repeated linear steps between neighbouring control points.
        float t = SecondsForFullPath > 0.0f ? m_time / SecondsForFullPath : 1.0f;
        for (int n = points.Count - 1; n > 0; n--)
        {
            for (int i = 0; i < n; i++)
            {
                points[i] = Vector3.Lerp(points[i], points[i + 1], t);
            }
        }
        m_mount.position = points[0];
        m_mount.LookAt(m_lookAt);
    }
}
