/*
 * Piecewise-linear path through a fixed list of 2D control points, sampled by a fractional index.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmoothPath
{
    private Vector2[] controlPoints;
    
    public SmoothPath(List<Vector2> points)
    {
        // Points are copied into an array, so later changes to the list do not alter the path.
        controlPoints = new Vector2[points.Count];
        
        int i = 0;
        foreach (Vector2 p in points)
        {
            controlPoints[i++] = p;
        }
    }
    
    // Interpolate between the two closest control point on the path.
    // The distance along the path is given as an integer (i.e. distance
    // above the first control point), plus a fraction of the following control point.
    public Vector2 Interpolate(float distance)
    {
        int maxIndex = controlPoints.Length - 1;
        // With 4 points and distance 1.25: index1 = 1, index2 = 2, between = 0.25, giving 75% of
        // point 1 plus 25% of point 2. Distances below 0 or above 3 clamp to the first or last
        // point, where both indices coincide.
        int index1 = (int)Mathf.Clamp(distance, 0, maxIndex);
        int index2 = (int)Mathf.Clamp(distance + 1, 0, maxIndex);
        
        Vector2 point1 = controlPoints[index1];
        Vector2 point2 = controlPoints[index2];
        float between = Mathf.Clamp(distance, 0, maxIndex) - index1;
        float inverse = 1f - between;

        return point1 * inverse + point2 * between;
    }
}
