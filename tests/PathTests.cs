// J35: splines, the spline mover, the rotator, and the path finder with its rectangle colliders and heap.
public class PathTests : World
{
    /// <summary>
    /// The object stays inactive while the Spline is added and filled, so Unity holds back its
    /// Awake and OnEnable until the points and the closed flag are in place.
    /// </summary>
    static Spline MakeSpline(bool closed, params Vector3[] points)
    {
        var go = new GameObject("spline");
        go.SetActive(false);
        var s = go.AddComponent<Spline>();
        s.m_Points = new List<Vector3>(points);
        s.m_Closed = closed;
        go.SetActive(true);
        return s;
    }

    [Fact]
    public void OpenSplinePassesThroughItsPoints()
    {
        // The first leg is 10 long, and the assertions expect parameter 10 to land on the second
        // point and max_time on the last, with the curve passing through all three.
        var s = MakeSpline(false, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10));
        Assert.True(Vector3.Distance(Vector3.zero, s.get_pos(0)) < 1e-3f);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 0), s.get_pos(10)) < 1e-3f);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 10), s.get_pos(s.m_Spline.max_time)) < 1e-3f);
    }

    [Fact]
    public void ClosedSplineReturnsToItsStartSmoothly()
    {
        // A square of four 10-unit legs. Closed, max_time brings the curve back to the start,
        // parameter 20 lands on the third point, and the velocities at both ends must agree within
        // 0.01, so the seam has no kink.
        var s = MakeSpline(true, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10));
        float end = s.m_Spline.max_time;
        Assert.True(Vector3.Distance(Vector3.zero, s.get_pos(end)) < 1e-3f);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 10), s.get_pos(20)) < 1e-3f);
        Assert.True(Vector3.Distance(s.get_vel(0), s.get_vel(end)) < 1e-2f);
    }

    [Fact]
    public void TridiagonalSystemIsSolved()
    {
        // a is the sub-diagonal, b the diagonal and c the super-diagonal. With u = 1,2,3 the rows
        // give 2·1+1·2 = 4, 1·1+3·2+1·3 = 10 and 2·2+4·3 = 16, the right-hand sides in r.
        float[] a = { 1, 2 }, b = { 2, 3, 4 }, c = { 1, 1 }, r = { 4, 10, 16 }, u = new float[3];
        Assert.True(new natural_spline_t().solve_tridiagonal_system(3, ref a, ref b, ref c, ref r, ref u));
        Assert.Equal(new[] { 1f, 2f, 3f }, u.Select(x => (float)Math.Round(x, 4)));
    }

    // The tutorial hand with no path to show lets the frame end.
    [Fact]
    public void TutorialHandWithNoPathLetsTheFrameEnd()
    {
        var go = new GameObject("tutorial");
        go.SetActive(false);
        global::Make.Set(go.AddComponent<TutorialAnimator>(), "m_Paths", new Spline[0]);
        // Activation and half a second of frames run on a worker task. Wait returns false if they
        // are not done within 10 seconds, so an endless loop fails the test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => { go.SetActive(true); Engine.Run(0.5f); }).Wait(10000));
    }

    static RectCollider Wall(float x, float z, float w, float h)
    {
        var go = new GameObject("wall");
        go.transform.position = new Vector3(x, 0, z);
        // The wall stays inactive while its type and size are set, as in MakeSpline.
        go.SetActive(false);
        var rc = go.AddComponent<RectCollider>();
        rc.colliderType = RectCollider.ColliderType.Excluder;
        rc.width = w;
        rc.height = h;
        go.SetActive(true);
        return rc;
    }

    [Fact]
    public void PathGoesAroundAWallAndNoneLeadsIntoAClosedRing()
    {
        Wall(0, 0, 2, 2);
        var pf = new Pathfinder();
        // The graph is generated after the wall exists, and again below once the walls are
        // replaced.
        pf.generate_graph();
        var path = pf.find_path(new Vector3(-5, 0, 0), new Vector3(5, 0, 0));
        Assert.NotNull(path);
        Assert.Equal(new Vector3(-5, 0, 0), path[0]);
        Assert.Equal(new Vector3(5, 0, 0), path[path.Count - 1]);
        float t;
        // No leg between consecutive path points may cross an Excluder, so the path has to bend
        // round the 2 by 2 wall at the origin.
        for (int i = 1; i < path.Count; i++)
            Assert.Null(RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, path[i - 1], path[i], out t));

        Engine.Reset(0);
        // Four walls, 10 wide at z ±4.5 and 8 deep at x ±4.5, close a ring round the origin, while
        // the start at x = -8 lies outside it.
        Wall(0, 4.5f, 10, 1); Wall(0, -4.5f, 10, 1); Wall(-4.5f, 0, 1, 8); Wall(4.5f, 0, 1, 8);
        pf.generate_graph();
        Assert.Null(pf.find_path(new Vector3(-8, 0, 0), Vector3.zero));
    }

    [Fact]
    public void HeapGivesItsSmallestFirst()
    {
        var heap = new Heap<int>();
        // The numbers go in out of order, and repeated DelMin must give them back ascending.
        foreach (var n in new[] { 5, 1, 9, 3, 7, 2 }) heap.Add(n);
        var order = new List<int>();
        while (heap.Count > 0) order.Add(heap.DelMin());
        Assert.Equal(new[] { 1, 2, 3, 5, 7, 9 }, order);
    }
}
