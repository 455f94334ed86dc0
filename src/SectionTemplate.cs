/*
 * Describes one kind of track piece read from JSON and gives the curve along which slices and the
 * character are placed. A straight piece runs along local z; a bend is an arc of length m_length
 * that turns m_angleOffset degrees around a circle whose centre sits on the local x axis, so each
 * piece starts at the origin.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class SectionTemplate
{
    public enum SectionType
    {
        Straight,
        BendLeft,
        BendRight,
        StartGame,
        EndGame
    }
    public int m_id;
    public string m_label;

    public string m_iconFilename;
    internal string m_meshFilename;
    internal int m_length;
    public int m_angleOffset;
    public int m_numSlices;
    private GameObject m_gameObjectMaster;
    private float m_segmentLength;
    private SectionType m_section_Type;
    public SectionType Section_Type
    {
        get { return m_section_Type; }
        set { m_section_Type = value; }
    }
    internal float m_circleCircumference;
    internal float m_circleRadius;
    internal Vector3 m_circleCentre;

    public SectionTemplate(JSONObject definition)
    {
        // The metadata.
        m_id = (int)definition.GetNumber("section_id");
        m_label = definition.GetString("editor_label");
        m_iconFilename = definition.GetString("icon_filename");
        m_meshFilename = definition.GetString("mesh_filename");
        m_length = (int)definition.GetNumber("length");
        m_angleOffset = (int)definition.GetNumber("angle_offset");
        m_numSlices = (int)definition.GetNumber("num_slices");

        // The key contains a space, and its number maps onto SectionType by declaration order.
        m_section_Type = (SectionType)(int)definition.GetNumber("section type");

        if (m_angleOffset == 0)
        {
            m_segmentLength = m_length;
        }
        else
        {
            // Full-circle size from the arc length and the turned fraction: length 90 with a 90°
            // offset gives circumference 360, radius about 57.3 and, from the law of cosines, a
            // chord of about 81.
            m_circleCircumference = (360f * m_length) / Mathf.Abs(m_angleOffset);
            m_circleRadius = m_circleCircumference / (2 * Mathf.PI);
            // The centre lies on +x for a positive offset and on -x for a negative one, which puts
            // getPos(0) at the origin.
            m_circleCentre = Mathf.Sign(m_angleOffset) * m_circleRadius * new Vector3(1, 0, 0);


            // Traditional Pythagourous
            // could really just be 2sqrt(rr(1-cos x)
            m_segmentLength = Mathf.Sqrt(2 * m_circleRadius * m_circleRadius - 2 * m_circleRadius * m_circleRadius * Mathf.Cos(Mathf.Abs(m_angleOffset) * Mathf.PI / 180));
        }

    }

    public float SegmentLength
    {
        get { return m_segmentLength; }
    }

    public GameObject GameObjectMaster
    {
        get
        {

            // Loaded from Resources on first use and cached; if no prefab of that name exists it
            // stays null and the next call tries again.
            if (m_gameObjectMaster == null)
            {
                // As Resource
                m_gameObjectMaster = Resources.Load<GameObject>("Models/Track Pieces/Prefabs/" + m_meshFilename);

            }
            return m_gameObjectMaster;
        }
        set { m_gameObjectMaster = value; }
    }

    public Vector3 getPos(float percentage)
    {
        if (m_angleOffset == 0) return new Vector3(0, 0, m_length) * percentage;

        float angle = percentage * m_angleOffset;
        // At percentage 0 the direction is sign·(-1,0,0), cancelling m_circleCentre; at 1 with a
        // 90° offset the point is (r, 0, r).
        Vector3 direction = Mathf.Sign(m_angleOffset) * new Vector3(-Mathf.Cos(angle * Mathf.PI / 180), 0, Mathf.Sin(angle * Mathf.PI / 180));

        return m_circleCentre + direction * m_circleRadius;
    }
    public float getYAngle(float percentage)
    {
        return m_angleOffset * percentage;
    }

}
