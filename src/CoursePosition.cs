/*
 * Tracks where a run is along the course: overall progress, the current path and section, where
 * that section began, the player plane's position and angle, and a grid offset. Section progress
 * is derived from overall progress rather than stored.
 */
using UnityEngine;

public class CoursePosition 
{
    
    private float           m_totalProgress;
    private int             m_currentPathID;
    private int             m_currentSectionID;
    private float           m_currentSectionStart;
    
    // current position of player plane
    private Vector3         m_planePosition;
    
    private float           m_planeAngle;

    private Vector3         m_gridOffset;
    
    public CoursePosition() 
    {
        reset();
    }
    
    /// <summary>
    /// Copies only total progress and grid offset. Path ID, section ID and section start stay 0,
    /// and the plane position and angle keep their defaults, so section progress starts equal to
    /// the copied total.
    /// </summary>
    public CoursePosition(CoursePosition startPoint)
    {
        m_totalProgress = startPoint.TotalProgress;
        m_gridOffset = startPoint.GridOffset;
    }

    // gets the current position of plane
    public Vector3 PlanePosition
    {
        get { return m_planePosition; }
        set { m_planePosition = value; }
    }

    public float PlaneAngle
    {
        get { return m_planeAngle; }
        set { m_planeAngle = value; }
    }
    
    public float TotalProgress
    {
        get { return m_totalProgress; }
        set { m_totalProgress = value; }
    }

    public int CurrentPathID
    {
        get { return m_currentPathID; }
        set { m_currentPathID = value; }
    }

    public int CurrentSectionID
    {
        get { return m_currentSectionID; }
        set { m_currentSectionID = value; }
    }

    public float CurrentSectionStart
    {
        get { return m_currentSectionStart; }
        set { m_currentSectionStart = value; }
    }

    public float CurrentSectionProgress
    {
        // For example, a total of 120 with the section starting at 100 gives 20. The result goes
        // negative if the start is set beyond the total.
        get { return m_totalProgress - m_currentSectionStart; }
    }
    
    public Vector3 GridOffset
    {
        get { return m_gridOffset; }
        set { m_gridOffset = value; }
    }

    /// <summary>
    /// Leaves plane position and angle untouched; only progress, the IDs, section start and grid
    /// offset are zeroed.
    /// </summary>
    internal void reset()
    {
        this.m_totalProgress = 0f;
        this.m_currentPathID = 0;
        this.m_currentSectionID = 0;
        this.m_currentSectionStart = 0f;
        m_gridOffset = new Vector3(0,0,0);
    }
}
