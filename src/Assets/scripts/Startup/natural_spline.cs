/*
 * Interpolates 3D positions, and a second 3D channel called rot, through timed knots using
 * piecewise cubic Hermite segments. set or set_not_calc copy the knot arrays, and calc then
 * derives a tangent at every knot by solving a spline system per coordinate. Open curves get
 * natural ends with zero second derivative, and closed curves get periodic conditions. Queries
 * binary-search the knot times for the segment containing a time and evaluate it with
 * hermite_curve_t. Knot times must ascend without repeats, and any query needs at least two knots.
 */
using UnityEngine;

public class hermite_curve_t
{

    /// <summary>
    /// Evaluates a t³ + b t² + v0 t + p0 on one segment of nonzero length t1, where a and b are
    /// chosen so the curve ends at p1 with slope v1 when t = t1. For example, p0 = 0, v0 = 0, p1 =
    /// 1, v1 = 0 and t1 = 1 give a = -2 and b = 3, and the value at t = 0.5 is 0.5.
    /// </summary>
    public static Vector3 get_pos(Vector3 p0, Vector3 v0, Vector3 p1, Vector3 v1, float t1, float t)
    {
        float t12 = t1*t1;
        float t13 = t1*t12;
        Vector3 a = 2/t13*p0 + 1/t12*v0 - 2/t13*p1 + 1/t12*v1;
        Vector3 b = -3/t12*p0 - 2/t1*v0 + 3/t12*p1 - 1/t1*v1;
        return t*t*t*a + t*t*b + t*v0 + p0;
    }

    /// <summary>
    /// Derivative of the same cubic with respect to t.
    /// </summary>
    public static Vector3 get_vel(Vector3 p0, Vector3 v0, Vector3 p1, Vector3 v1, float t1, float t)
    {
        float t12 = t1*t1;
        float t13 = t1*t12;
        Vector3 a = 2/t13*p0 + 1/t12*v0 - 2/t13*p1 + 1/t12*v1;
        Vector3 b = -3/t12*p0 - 2/t1*v0 + 3/t12*p1 - 1/t1*v1;
        return 3*t*t*a + 2*t*b + v0;
    }

};

public class natural_spline_t
{
    Vector3[] pos;
    Vector3[] rot;
    Vector3[] pos_tangent;
    Vector3[] rot_tangent;
    float[] t;
    bool closed;
    /// <summary>
    /// Number of knots; segments run from index 0 to node_num - 2.
    /// </summary>
    public int node_num;

    public natural_spline_t()
    {
        node_num = 0;
        pos = null;
        rot = null;
        pos_tangent = null;
        rot_tangent = null;
        t = null;
        closed = false;
    }

    natural_spline_t(natural_spline_t other)
    {
        node_num = 0;
        pos = null;
        rot = null;
        pos_tangent = null;
        rot_tangent = null;
        t = null;
        set(other.node_num, other.pos, other.rot, other.t, other.closed);
    }

    public Vector3 pos_at(int index)
    {
        return pos[index];
    }

    public float t_at(int index)
    {
        return t[index];
    }

    /// <summary>
    /// Time of the last knot; SplineMover uses it as the path length.
    /// </summary>
    public float max_time
    {
        get { return t[node_num - 1]; }
    }


    /// <summary>
    /// Thomas algorithm for n rows, with sub-diagonal a, diagonal b and super-diagonal c. Forward
    /// elimination overwrites c and d. Back substitution writes the solution shifted by one, into
    /// x[1]..x[n], which leaves x[0] and x[n+1] for the caller's boundary values; a[0] is never
    /// read.
    /// </summary>
    public void TridiagonalSolve(float[] a, float[] b, ref float[] c, ref float[] d, ref float[] x, int n)
    {
        c[0] /= b[0];
        d[0] /= b[0];

        for (int i = 1; i < n; i++)
        {
            float id = (b[i] - c[i - 1] * a[i]);
            c[i] /= id;
            d[i] = (d[i] - d[i - 1] * a[i]) / id;
        }

        if (n > 0)
        {
            x[n] = d[n - 1];
        }

        for (int i = n - 2; i >= 0; i--)
        {
            x[i + 1] = d[i] - c[i] * x[i + 2];
        }
    }

    // Converted to C#
    public bool solve_tridiagonal_system(int iSize,
    ref float[] afA,
    ref float[] afB,
    ref float[] afC,
    ref float[] afR,
    ref float[] afU 
    )
    {
        // Swartztauber method (1977)
        if (afB[0] == 0.0f)
        {
            // A zero pivot, first or later, makes this elimination impossible and is reported as
            // false.
            return false;
        }

        // Holds one multiplier per row after the first, so iSize can be at most 1025.
        float[] m = new float[1024];	// max knots = 1024.

        float b;
        float c;

        // set up vectors
        b = afB[0]; c = 1.0f / b; 
        afU[0] = afR[0] * c;
        int j = 0;
        int i = 1;
        for (; i < iSize; ++i)
        {
            // j always equals i - 1, so each row is eliminated using the row above it, and afU
            // receives the forward-substituted right-hand side.
            m[j] = afC[j] * c; b = afB[i] - afA[j] * m[j];
            if (b == 0.0f) return false; c = 1.0f / b; afU[i] = (afR[i] - afA[j] * afU[j]) * c;
            j++;
        }

        // backsolve
        j = iSize - 1;
        i = iSize - 2;
        for (; i >= 0; --i)
        {
            afU[i] -= m[i] * afU[j]; j--;
        }

        return true;
    }


    void clear()
    {
        if (node_num != 0)
        {
            pos = null;
            node_num = 0;
        }
    }

    ~ natural_spline_t()
    {
        clear();
    }

    /** Binary search algorith to look up routine */
    int get_index(float time)
    {   // binary search implementation
        // Searches segments 0 to node_num - 2 for one with t[i] <= time <= t[i+1]. A time outside
        // the knot range ends at the nearest end segment, whose cubic is then extrapolated. With
        // times 0, 5, 17, 30, time 10 returns 1, time 40 returns 2 and time -1 returns 0.
        int i_min = 0;
        int i_max = node_num - 2;
        int i_avg = 0;

        while (i_min <= i_max)
        {
            i_avg = (i_min + i_max) / 2;
            if (time < t[i_avg])
            {
                i_max = i_avg - 1;
            }
            else if (time > t[i_avg + 1])
            {
                i_min = i_avg + 1;
            }
            else
            {
                break;
            }
        }

        return i_avg;
    }

    /** Returns position vector at requested time */
    public Vector3 get_pos(float time)
    {
        int i_index = get_index(time);

        return hermite_curve_t.get_pos(pos[i_index], pos_tangent[i_index],
            pos[i_index + 1], pos_tangent[i_index + 1],
            t[i_index + 1] - t[i_index], time - t[i_index]);
    }

    // azt talaljuk meg vele, hogy offsettel mennyivel tobbetol lesz a kovetkezo pont
    public float get_translated_time(float time, float offset)
    {
        // Walks backwards from time in steps of 0.1, summing straight-line distances between
        // sampled points until the sum reaches offset, then interpolates inside the last step.
        // With steps of 0.1 distance and offset 0.25, the sums run 0.1, 0.2, 0.3. Time therefore
        // moves back 0.3 and then forward (0.3 - 0.25) / 0.1 × 0.1 = 0.05.
        int i_index = get_index(time);

        Vector3 v1 = hermite_curve_t.get_pos(pos[i_index], pos_tangent[i_index],
            pos[i_index + 1], pos_tangent[i_index + 1],
            t[i_index + 1] - t[i_index], time - t[i_index]);
        
        float len = 0;
        while (len <= offset)
        {
            time -= 0.1f;
            if (time < t[i_index])
            {
                // Dropping below the current segment's start moves one segment back. Before the
                // first segment, a closed curve wraps to the last segment and adds the total time,
                // while an open curve stays on segment 0 and extrapolates.
                if (i_index > 0) i_index--; else
                if (closed)
                {
                    i_index = node_num - 2;
                    time += t[node_num-1];
                }
            }
            Vector3 v2 = hermite_curve_t.get_pos(pos[i_index], pos_tangent[i_index],
                pos[i_index + 1], pos_tangent[i_index + 1],
                t[i_index + 1] - t[i_index], time - t[i_index]);
            float d = Vector3.Distance(v2, v1);
            // ha most a d eleg nagy lett, hogy az offsetnek megfeleljen, akkor interpolalunk
            if (len+d>= offset )
            {
                time += (len + d - offset) / d * 0.1f;
                return time;
            }
            len += d;
            v1 = v2;
        }

        // Reached only when offset is negative or NaN, since otherwise the loop returns once the
        // sum reaches offset. Debug.Break pauses the editor.
        Debug.Log("natural spline: mifasz van");
        Debug.Break();
        return 0;
    }

    /// <summary>
    /// Evaluates segment i without searching; time is still absolute, not local to the segment.
    /// </summary>
    public Vector3 get_pos(int i, float time)
    {
        return hermite_curve_t.get_pos(pos[i], pos_tangent[i],
            pos[i + 1], pos_tangent[i + 1],
            t[i + 1] - t[i], time - t[i]);
    }

    public Vector3 get_vel(float time)
    {
        int i_index = get_index(time);

        return hermite_curve_t.get_vel(pos[i_index], pos_tangent[i_index],
            pos[i_index + 1], pos_tangent[i_index + 1],
            t[i_index + 1] - t[i_index], time - t[i_index]);
    }

    public Vector3 get_rot(float time)
    {
        int i_index = get_index(time);

        return hermite_curve_t.get_pos(rot[i_index], rot_tangent[i_index],
            rot[i_index + 1], rot_tangent[i_index + 1],
            t[i_index + 1] - t[i_index], time - t[i_index]);
    }

    public Vector3 get_rotvel(float time)
    {
        int i_index = get_index(time);

        return hermite_curve_t.get_vel(rot[i_index], rot_tangent[i_index],
            rot[i_index + 1], rot_tangent[i_index + 1],
            t[i_index + 1] - t[i_index], time - t[i_index]);
    }

    // Converted to C#
    public void set(int i_num, Vector3[] i_pos, Vector3[] i_rot, float[] i_t, bool i_closed)
    {
        // Zero knots leaves the existing curve unchanged.
        if (i_num == 0) return;

        clear();

        node_num = i_num;
        pos = new Vector3[node_num];
        rot = new Vector3[node_num];
        pos_tangent = new Vector3[node_num];
        rot_tangent = new Vector3[node_num];
        t = new float[node_num];

        // Cloning keeps later changes to the caller's arrays out of the curve. node_num comes from
        // i_num, so it must match the array lengths, and the tangent arrays start zeroed until
        // calc fills them.
        pos = (Vector3[])i_pos.Clone();
        rot = (Vector3[])i_rot.Clone();
        t = (float[])i_t.Clone();

        closed = i_closed;

        calc();
    }

    // Converted to C#
    public void set_not_calc(int i_num, Vector3[] i_pos, Vector3[] i_rot, float[] i_t, bool i_closed)
    {
        if (i_num == 0) return;

        clear();

        node_num = i_num;
        pos = new Vector3[node_num];
        rot = new Vector3[node_num];
        pos_tangent = new Vector3[node_num];
        rot_tangent = new Vector3[node_num];
        t = new float[node_num];

        pos = (Vector3[])i_pos.Clone();
        rot = (Vector3[])i_rot.Clone();
        t = (float[])i_t.Clone();

        // Tangents stay zero until set_pos, set_rot or set_time rebuilds them, and set_pos and
        // set_rot refresh only their own channel.
        closed = i_closed;
    }

    // Converted to C#
    public void set_pos(int index, Vector3 i_pos)
    {
        pos[index] = i_pos;

        if (!closed)
            create_free_spline(pos, pos_tangent);
        else
            create_closed_spline(pos, pos_tangent);
    }

    // Converted to C#
    public void set_rot(int index, Vector3 i_rot)
    {
        rot[index] = i_rot;

        if (!closed)
            create_free_spline(rot, rot_tangent);
        else
        {
            // A closed rot channel is rebuilt here as a clamped spline whose start and end slopes
            // both equal the mean of the last and first segments' chord slopes. calc uses the
            // periodic solver for rot instead.
            Vector3 derivative = 0.5f * (rot[node_num - 1] - rot[node_num - 2]) / (t[node_num - 1] - t[node_num - 2]) +
                                    0.5f * (rot[1] - rot[0]) / (t[1] - t[0]);

            create_clamped_spline(rot, rot_tangent, derivative, derivative);
        }
    }

    // Converted to C#
    public void set_time(int index, float time)
    {
        // A new time changes segment lengths in both channels, so both are recomputed.
        t[index] = time;
        calc();
    }


    // Converted to C#
    void calc()
    {
        if (!closed)
        {
            create_free_spline(pos, pos_tangent);
            create_free_spline(rot, rot_tangent);
        }
        else
        {
            create_closed_spline(pos, pos_tangent);
            create_closed_spline(rot, rot_tangent);
        }
    }


    void set_closed(bool i_closed)
    {
        closed = i_closed; 
        calc();
    }


    // Converted to C#

    void create_free_spline(Vector3[] pos, Vector3[] pos_tangent)
    {
        // These fixed buffers limit the curve to 1024 knots.
        float[] A = new float[1024];
        float[] B = new float[1024];
        float[] C = new float[1024];
        float[] D = new float[1024]; //max knots = 1024
        float[] M = new float[1024];
        Vector3 tangent_l;
        tangent_l = new Vector3();
        Vector3 tangent_r;
        tangent_r = new Vector3();

        // Each coordinate k is solved separately. Row i covers interior knot i+1: h_i c_i + 2(h_i
        // + h_i+1) c_i+1 + h_i+1 c_i+2 = 3 × (difference of adjacent chord slopes), where c is
        // half the second derivative.
        for (int k = 0; k < 3; k++)
        {
            //X.Y.Z: k
            for (int i = 0; i < node_num - 2; i++)
            {
                float h_i = t[i + 1] - t[i];
                float h_i1 = t[i + 2] - t[i + 1];
                float temp1 = (pos[i + 1][k] - pos[i][k]) / (h_i);
                float temp2 = (pos[i + 2][k] - pos[i + 1][k]) / (h_i1);
                B[i] = 2 * (h_i + h_i1);
                A[i] = h_i;
                C[i] = h_i1;
                D[i] = 3 * (temp2 - temp1);
            }

            TridiagonalSolve(A, B, ref C, ref D, ref M, node_num - 2);

            // The solver fills M[1]..M[node_num-2], and the natural ends set both end values to
            // zero. With two knots there are no rows, M stays zero and both tangents equal the
            // chord slope.
            M[0] = 0.0f; M[node_num - 1] = 0.0f;
            for (int i = 0; i < node_num - 1; i++)
            {
                float h_i = t[i + 1] - t[i];
                float temp1 = (pos[i + 1][k] - pos[i][k]) / h_i;
                pos_tangent[i][k] = temp1 - h_i * (M[i + 1] + 2 * M[i]) / 3.0f;
            }

            // tangent_l gets the last segment's cubic coefficient and tangent_r its quadratic one,
            // so the end tangent below is that segment's derivative at its far end: 3 d h² + 2 c h
            // + start slope.
            tangent_l[k] = (M[node_num - 1] - M[node_num - 2]) / (3 * (t[node_num - 1] - t[node_num - 2]));
            tangent_r[k] = M[node_num - 2];
        }

        float t1 = t[node_num - 1] - t[node_num - 2];
        float t2 = t1 * t1;
        pos_tangent[node_num - 1] = 3 * t2 * tangent_l + 2 * t1 * tangent_r + pos_tangent[node_num - 2];
    }

    // Converted to C#
    void create_clamped_spline(Vector3[] pos, Vector3[] pos_tangent, Vector3 derivative0, Vector3 derivative1)
    {
        // Fewer than three knots leave the tangents unchanged.
        if (node_num <= 2) return;

        float[] h = new float[node_num];
        float[] r = new float[node_num];

        int N = node_num - 1;

        for (int i = 0; i < N; i++)
        {
            h[i] = t[i + 1] - t[i];
        }

        for (int i = 1; i < N; i++)
        {
            r[i] = t[i + 1] - t[i - 1];
        }

        // Right-hand side for c at knots 0..N. The end rows come from derivative0 and derivative1,
        // and the interior rows put the slope differences over the common denominator h[i-1] h[i],
        // using r[i] = h[i-1] + h[i].
        Vector3[] rhs = new Vector3[N + 1];

        float hi = 1.0f / h[0];
        rhs[0] = 3 * (hi * (pos[1] - pos[0]) - derivative0);

        hi = 1.0f / h[N - 1];
        rhs[N] = 3 * (derivative1 - hi * (pos[N] - pos[N - 1]));

        for (int i = 1; i < N; i++)
        {
            Vector3 A = 3 * (h[i - 1] * pos[i + 1] - r[i] * pos[i] + h[i] * pos[i - 1]);
            float oneoverh2 = 1.0f / (h[i - 1] * h[i]);
            rhs[i] = oneoverh2 * A;
        }

        float[] diagonal = new float[N + 1];
        float[] superdiagonal = new float[N];
        Vector3[] newvar = new Vector3[N + 1];

        // Forward elimination divides each row by its pivot. The first row's super-diagonal is
        // h[0] / (2 h[0]) = 0.5.
        diagonal[0] = 2 * h[0]; superdiagonal[0] = 0.5f; hi = 1.0f / diagonal[0]; newvar[0] = hi * rhs[0];

        // Decomposition and forward substitution.
        for (int i = 1; i < N; i++)
        {
            diagonal[i] = 2 * r[i] - h[i - 1] * superdiagonal[i - 1];
            hi = 1 / diagonal[i];
            superdiagonal[i] = hi * h[i];
            newvar[i] = hi * (rhs[i] - h[i - 1] * newvar[i - 1]);
        }

        diagonal[N] = h[N - 1] * (2 - superdiagonal[N - 1]);
        hi = 1 / diagonal[N];
        newvar[N] = hi * (rhs[N] - h[N - 1] * newvar[N - 1]);

        Vector3[] pos_tangentnew = new Vector3[N + 1];

        float c = 1.0f / 3.0f;
        pos_tangentnew[N] = newvar[N];
        // Back substitution yields c per knot, and each start tangent is built as in the free
        // spline; the last tangent is the requested end slope.
        for (int i = N - 1; i >= 0; --i)
        {
            pos_tangentnew[i] = newvar[i] - superdiagonal[i] * pos_tangentnew[i + 1];
            hi = 1.0f / h[i];
            pos_tangent[i] = hi * (pos[i + 1] - pos[i]) - c * h[i] * (pos_tangentnew[i + 1] + 2 * pos_tangentnew[i]);
        }

        pos_tangent[N] = derivative1;
    }

    // Converted to C#
    void create_closed_spline(Vector3[] pos, Vector3[] pos_tangent)
    {
        /// http://math.oregonstate.edu/math_endept/examples/spline3.html

        int N = node_num - 1;
        float[] deltaS = new float[N];
        for (int i = 0; i < N; i++)
        {
            deltaS[i] = t[i + 1] - t[i];
        }
        // An (N+1)-square system for c: row 0 forces c_0 = c_N, and row N links knots N-1, 0 and 1
        // across the wrap. This relies on pos[N] equalling pos[0], which Spline supplies.
        Matrix M = new Matrix(N + 1, N + 1);
        M[0, 0] = 1.0f; M[0, N] = -1.0f;
        for (int i = 1; i <= N - 1; i++)
        {
            M[i, i - 1] = deltaS[i - 1];
            M[i, i] = 2 * (deltaS[i - 1] + deltaS[i]);
            M[i, i + 1] = deltaS[i];
        }
        M[N, N - 1] = deltaS[N - 1]; M[N, 0] = 2 * (deltaS[N - 1] + deltaS[0]); M[N, 1] = deltaS[0];
        Vector3[] B = new Vector3[N + 1];
        B[0] = Vector3.zero;
        for (int i = 1; i <= N - 1; i++)
        {
            float hi1 = 1.0f / (deltaS[i]);
            float hi = 1.0f / deltaS[i - 1];
            B[i] = 3 * (hi1 * (pos[i + 1] - pos[i]) - hi * (pos[i] - pos[i - 1]));
        }

        {
            float hi1 = 1.0f / (deltaS[0]);
            float hi = 1.0f / deltaS[N - 1];
            B[N] = 3 * (hi1 * (pos[1] - pos[0]) - hi * (pos[0] - pos[N - 1]));
        }

        // Each coordinate column of B is multiplied by the inverse and overwritten with the
        // resulting c values.
        Matrix MInv = M.Inverse();

        float[] b = new float[N + 1];
        float[] D = new float[N + 1];
        for (int j = 0; j < 3; j++)
        {
            for (int i = 0; i <= N; i++)
            {
                b[i] = B[i][j];
            }
            D = MInv.Transform(b);
            for (int i = 0; i <= N; i++)
            {
                B[i][j] = D[i];
            }
        }

        float c = 1.0f / 3.0f;
        for (int i = 0; i < N; i++)
        {
            float hi1 = 1.0f / deltaS[i];
            pos_tangent[i] = hi1 * (pos[i + 1] - pos[i]) - c * (B[i + 1] + 2 * B[i]) * deltaS[i];
        }

        // The end knot coincides with the start, so it reuses the start tangent and the curve
        // joins smoothly at the wrap.
        pos_tangent[N] = pos_tangent[0];
    }
};
