/*
 * Picks random spawn points from a Polygon's vertices and registers itself with PickupIconManager
 * in Start. Vertices are read as x/z coordinates, without this transform's offset, and y comes
 * from this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupIconArea : MonoBehaviour {

    private Polygon polygon;

    void Start () {
        polygon = GetComponent<Polygon>();
        PickupIconManager.instance.AreaList.Add(this);
    }

    //simple radnoms
    public Vector3 getRandomPosition()
    {
        int i = Random.Range(0, polygon.m_Points.Count);
        // The offset is drawn from 0 to n−2, so j may equal i, which gives the vertex itself. For
        // example, with n = 4, i = 3 and offset 2, j = 1.
        int j = (i + Random.Range(0, polygon.m_Points.Count-1)) % polygon.m_Points.Count;

        Vector2 from2 = polygon.m_Points[i];
        Vector2 to2 = polygon.m_Points[j];

        Vector2 pos = Vector2.Lerp(from2, to2, Random.value);

        return new Vector3(pos.x, transform.position.y, pos.y);
    }

    public Vector3 getRandomPosition3()
    {
        int i1 = Random.Range(0, polygon.m_Points.Count);
        int i2 = (i1 + Random.Range(0, polygon.m_Points.Count - 1)) % polygon.m_Points.Count;
        int i3 = i2;
        // Redraws until the third vertex differs from the second, then blends a point on segment
        // i1–i2 toward i3.
        while (i3 == i2)
            i3 = (i1 + Random.Range(0, polygon.m_Points.Count - 1)) % polygon.m_Points.Count;

        Vector2 from2 = polygon.m_Points[i1];
        Vector2 to2 = polygon.m_Points[i2];
        Vector2 to3 = polygon.m_Points[i3];

        Vector2 pos = Vector2.Lerp(from2, to2, Random.value);

        pos = Vector2.Lerp(pos, to3, Random.value);

        return new Vector3(pos.x, transform.position.y, pos.y);
    }
    public Vector3 getRandomPosition2()
    {
        List<float> scales = new List<float>();
        float totalScale = 0f;
        for( int i=0; i< polygon.m_Points.Count;  i++)
        {
            float v = Random.Range(0f, 1f);
            totalScale += v;
            scales.Add(v);
        }
        Vector2 pos = Vector2.zero;
        for (int i = 0; i < polygon.m_Points.Count; i++)
        {
            // Normalised random weights give a weighted average of the vertices, which lies inside
            // their convex hull.
            pos += (scales[i] / totalScale)*polygon.m_Points[i];
        }

        return new Vector3(pos.x, transform.position.y, pos.y);
    }
}
