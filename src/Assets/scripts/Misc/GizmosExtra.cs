/*
 * Draws wireframe rectangles and circles with Gizmos.DrawLine, so it only shows inside Gizmos
 * drawing callbacks such as OnDrawGizmos. Each rectangle is centred on its point and lies flat in
 * a plane, either the transform's own plane or the world XZ plane.
 */
using UnityEngine;

public class GizmosExtra
{

    /// <summary>
    /// The rectangle follows the transform's right and forward axes, so it rotates with the object;
    /// width runs along right and height along forward.
    /// </summary>
    public static void drawRect(Transform t, float width, float height)
    {
        Vector3 right = width * t.right;
        Vector3 forward = height * t.forward;
        Vector3 bottomLeft = t.position - 0.5f * (right + forward);
        Gizmos.DrawLine(bottomLeft, bottomLeft + right);
        Gizmos.DrawLine(bottomLeft, bottomLeft + forward);
        Gizmos.DrawLine(bottomLeft + forward, bottomLeft + right + forward);
        Gizmos.DrawLine(bottomLeft + right, bottomLeft + right + forward);
    }

    /// <summary>
    /// The rectangle is aligned to the world axes: width along X and height along Z.
    /// </summary>
    public static void drawRect(Vector3 center, float width, float height)
    {
        var right = new Vector3(width, 0, 0);
        var forward = new Vector3(0, 0, height);
        Vector3 bottomLeft = center - 0.5f * (right + forward);
        Gizmos.DrawLine(bottomLeft, bottomLeft + right);
        Gizmos.DrawLine(bottomLeft, bottomLeft + forward);
        Gizmos.DrawLine(bottomLeft + forward, bottomLeft + right + forward);
        Gizmos.DrawLine(bottomLeft + right, bottomLeft + right + forward);
    }

    /// <summary>
    /// Draws a polygon around position in the plane perpendicular to up; e.g. 4 divisions give 90°
    /// steps and a square, and more divisions give a smoother circle.
    /// </summary>
    public static void drawCircle(Vector3 position, Vector3 up, float size, int divisions)
    {
        Vector3 p = Quaternion.Euler(90, 0, 0) * (up * size); // get the right angle to "up"
        for (int i = 0; i < divisions; i++) // how many divisions should this be drawn with. Higher = smoother, lower = less code
        {
            // Each step rotates the previous point by 360/divisions degrees about up and draws the
            // chord between the two points.
            Vector3 nextpos = Quaternion.AngleAxis(360f / divisions, up) * p;
            Gizmos.DrawLine(position + p, position + nextpos);
            p = nextpos;
        }
    }
}
