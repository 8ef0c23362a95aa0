/*
 * Turns the component's list of local-space points into a natural_spline_t whose time parameter is
 * the cumulative straight-line distance between consecutive points. It then answers world-space
 * position and velocity queries at a given parameter. calcSpline must run again after m_Points or
 * m_Closed change; OnEnable runs it automatically.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spline: MonoBehaviour
{
    [HideInInspector]
    public bool m_Closed;

    /// <summary>
    /// Points of the spline.
    /// </summary>
    public List<Vector3> m_Points		= new List<Vector3>();

    /// <summary>
    /// Spline class that usable for path generation.
    /// </summary>
    public natural_spline_t m_Spline	= new natural_spline_t();

    public void OnEnable()
    {
        calcSpline();
    }

    public void calcSpline()
    {
        Spline path = this;
        Vector3[] pos;
        // For a closed path an extra slot repeats the first point, so the last segment returns to
        // the start. Points (0,0,0), (3,4,0), (3,4,12) give times 0, 5, 17, and closing adds 13
        // for a final time of 30.
        float[] m_t		= new float[path.m_Closed ? path.m_Points.Count + 1 : path.m_Points.Count];
        m_t[0]			= 0.0f;

        pos				= new Vector3[path.m_Closed ? path.m_Points.Count + 1 : path.m_Points.Count];

        for (int i = 0; i < path.m_Points.Count; ++i)
        {
            pos[i]		= path.m_Points[i];
            if (i > 0)
            {
                m_t[i]	= m_t[i - 1] + (pos[i] - pos[i - 1]).magnitude;
            }
        }

        if (path.m_Closed)
        {
            int end		= pos.Length - 1;
            pos[end]	= path.m_Points[0];
            m_t[end]	= m_t[end - 1] + (pos[end] - pos[end - 1]).magnitude;
        }

        // The same positions feed both the position and rotation channels.
        m_Spline.set(pos.Length, pos, pos, m_t, path.m_Closed);
    }

    public Vector3 get_pos( float t )
    {
        return transform.TransformPoint(m_Spline.get_pos(t));
    }

    public Vector3 get_vel( float t )
    {
        return transform.TransformDirection(m_Spline.get_vel(t));
    }
}
