/*
 * Tests the curve designers and the three curve types of Utils.Math. Design adds marker children
 * and a designer to a hidden root, activates it, gathers the markers and steps one frame. It then
 * reads the private built curve by reflection, so the designer test checks the type and points of
 * the curve each designer produced. The remaining tests build curves directly and compare
 * positions, slopes, chord and arc lengths with hand-worked values. They also count the vertices
 * SetLineRendererVertices writes into a LineRenderer.
 */
using System;
using System.Reflection;
using UnityEngine;
using Utils.Math;
using Xunit;

public class CurveTests : GameTest
{
    /// <summary>
    /// An arch of three points rising to height 2 at x = 1.
    /// </summary>
    static readonly Vector3[] Arc = { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(2, 0, 0) };

    /// <summary>Builds the designer with its markers in the scene, gathers them as the editor does, runs a frame.</summary>
    static InterpCurve3D Design<T>(GameObject root, params Vector3[] points) where T : CurveDesigner
    {
        for (int i = 0; i < points.Length; i++)
            CoreScene.Child(root, "m" + i, points[i]).AddComponent<CurveDesignerControlPoint>();
        T designer = root.AddComponent<T>();
        root.SetActive(true);
        designer.GatherAllChildren();
        Engine.Step();
        // The built curve is private, so reflection reads m_interpCurve from the CurveDesigner
        // base.
        return (InterpCurve3D)typeof(CurveDesigner).GetField("m_interpCurve", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
    }

    [Fact]
    public void DesignersBuildTheirCurveFromTheMarkersInStart()
    {
        var root = new GameObject("Bezier");
        // Each root stays inactive until Design has added every marker and the designer.
        root.SetActive(false);
        root.transform.position = new Vector3(10, 0, 0);
        InterpCurve3D bezier = Design<BezierDesigner>(root, Arc);
        Assert.IsType<BezierCurve>(bezier);
        Near(new Vector3(10, 0, 0), bezier.GetValueAt(0));
        // The quadratic midpoint 0.25·P0 + 0.5·P1 + 0.25·P2 = (1, 1, 0), moved by the root's (10,
        // 0, 0), gives (11, 1, 0).
        Near(new Vector3(11, 1, 0), bezier.GetValueAt(0.5f));
        Near(new Vector3(12, 0, 0), bezier.GetValueAt(1));

        var cr = new GameObject("CR");
        cr.SetActive(false);
        InterpCurve3D catmull = Design<CatmullRomDesigner>(cr, Arc);
        Assert.IsType<CatmullRomSpline>(catmull);
        // With three points over two spans, the middle point is reached at t = 0.5.
        Near(Arc[1], catmull.GetValueAt(0.5f));

        var bs = new GameObject("BS");
        bs.SetActive(false);
        InterpCurve3D bspline = Design<CubicUniformBSplineDesigner>(bs, Arc);
        Assert.IsType<CubicUniformBSpline>(bspline);
        Near(Arc[2], bspline.GetValueAt(1));
        Assert.Empty(Errors);
    }

    [Fact]
    public void GatherAllChildrenTakesMarkersInHierarchyOrderAndNamesThem()
    {
        var root = new GameObject("Curve");
        var m0 = root.AddComponent<CurveDesignerControlPoint>();
        GameObject a = CoreScene.Child(root, "a", Vector3.zero);
        var m1 = CoreScene.Child(a, "a1", Vector3.zero).AddComponent<CurveDesignerControlPoint>();
        CoreScene.Child(root, "plain", Vector3.zero);
        var m2 = CoreScene.Child(root, "b", Vector3.zero).AddComponent<CurveDesignerControlPoint>();
        var designer = root.AddComponent<BezierDesigner>();

        // Markers are collected depth first: the root's own, then a1 under a, then b; the plain
        // child without one is skipped, and each is renamed CP_ with a two-digit index.
        designer.GatherAllChildren();

        Assert.Equal(new[] { m0, m1, m2 }, designer.m_controlPoints);
        Assert.Equal(new[] { "CP_00", "CP_01", "CP_02" }, Array.ConvertAll(designer.m_controlPoints, c => c.name));
    }

    [Fact]
    public void BezierFollowsTheBernsteinBasisAndFillsALineRenderer()
    {
        var curve = new BezierCurve(new[] { Vector3.zero, new Vector3(0, 3, 0), new Vector3(3, 3, 0), new Vector3(3, 0, 0) });
        // Cubic weights at t = 0.5 are 1/8, 3/8, 3/8, 1/8: x = (9 + 3)/8 = 1.5 and y = (9 + 9)/8 =
        // 2.25.
        Near(new Vector3(1.5f, 2.25f, 0), curve.GetValueAt(0.5f));
        // End slopes are 3(P1 − P0) = (0, 9) and 3(P3 − P2) = (0, −9); the middle one is 0.75(P1 −
        // P0) + 1.5(P2 − P1) + 0.75(P3 − P2) = (4.5, 0).
        Near(new Vector3(0, 9, 0), curve.GetSlopeAt(0));
        Near(new Vector3(4.5f, 0, 0), curve.GetSlopeAt(0.5f));
        Near(new Vector3(0, -9, 0), curve.GetSlopeAt(1));
        // B(1, 3, 0.5) = 3 · 0.5 · 0.25 = 0.375, and times 8 that is 3.
        Assert.Equal(3f, MathUtils.BernsteinPolynomial(1, 3, 0.5f) * 8f, 4);

        var lr = new GameObject("line").AddComponent<LineRenderer>();
        ILineRendererBuilder builder = curve;
        // 13 = 3 spans × 4 + 1 positions, so index 6 is the midpoint and index 12 the end; without
        // a count the renderer gets 31.
        builder.SetLineRendererVertices(lr, 4);
        Assert.Equal(13, lr.positionCount);
        Near(Vector3.zero, lr.GetPosition(0));
        Near(curve.GetValueAt(0.5f), lr.GetPosition(6));
        Near(new Vector3(3, 0, 0), lr.GetPosition(12));
        builder.SetLineRendererVertices(lr);
        Assert.Equal(31, lr.positionCount);
    }

    [Fact]
    public void CatmullRomPassesThroughEveryPointWithMirroredEnds()
    {
        var pts = new[] { Vector3.zero, new Vector3(1, 1, 0), new Vector3(2, 0, 0), new Vector3(4, 0, 0) };
        var curve = new CatmullRomSpline(pts);
        // Four points give three spans, so point i is reached at t = i/3.
        for (int i = 0; i < pts.Length; i++)
            Near(pts[i], curve.GetValueAt(i / 3f));
        // Mirrored phantom start (-1,-1): the start tangent runs along the first span.
        Near(new Vector3(1, 1, 0), curve.GetSlopeAt(0));
        // Slopes here are per span, (next − previous)/2: at the second point ((2, 0) − (0, 0))/2 =
        // (1, 0).
        Near(new Vector3(1, 0, 0), curve.GetSlopeAt(1 / 3f));
        // At the end the mirrored point (6, 0, 0) gives ((6, 0) − (2, 0))/2 = (2, 0).
        Near(new Vector3(2, 0, 0), curve.GetSlopeAt(1));
        // Expected to equal the chord sum √2 + √2 + 2.
        Assert.Equal(2f * Mathf.Sqrt(2) + 2f, curve.GetArcLength(), 4);

        var lr = new GameObject("line").AddComponent<LineRenderer>();
        curve.SetLineRendererVertices(lr, 2);
        Assert.Equal(7, lr.positionCount);
        Near(pts[0], lr.GetPosition(0));
        Near(pts[3], lr.GetPosition(lr.positionCount - 1));
    }

    [Fact]
    public void BSplineStartsInItsFirstPointAndEndsInItsLastOne()
    {
        var curve = new CubicUniformBSpline(new[] { Vector3.zero, new Vector3(6, 0, 0), new Vector3(6, 6, 0) });
        // Expected values: a quarter along, the curve is still at (1, 0, 0) moving at (3, 0, 0),
        // and it arrives at the last point with zero slope.
        Near(Vector3.zero, curve.GetValueAt(0));
        Near(new Vector3(6, 6, 0), curve.GetValueAt(1));
        Near(new Vector3(1, 0, 0), curve.GetValueAt(0.25f));
        Near(new Vector3(3, 0, 0), curve.GetSlopeAt(0.25f));
        Near(Vector3.zero, curve.GetSlopeAt(1));

        var lr = new GameObject("line").AddComponent<LineRenderer>();
        curve.SetLineRendererVertices(lr, 3);
        // Two spans × 3 + 1 = 7 positions, the last being the end point.
        Assert.Equal(7, lr.positionCount);
        Near(new Vector3(6, 6, 0), lr.GetPosition(6));
    }

    [Fact]
    public void ChordLengthsCoverTheSpansAndRejectBadIndices()
    {
        var curve = new BezierCurve(new[] { Vector3.zero, new Vector3(3, 4, 0), new Vector3(3, 4, 2) });
        // Chords: (0, 0, 0)→(3, 4, 0) is 5 and (3, 4, 0)→(3, 4, 2) is 2 (squared 4), so the total
        // is 7.
        Assert.Equal(5f, curve.GetDistanceToNextControlPoint(0));
        Assert.Equal(4f, curve.GetSquaredDistanceToNextControlPoint(1));
        Assert.Equal(2f, curve.GetArcLengthBetweenControlPoints(1, 2));
        Assert.Equal(7f, curve.GetArcLength());
        // Index 2 has no next point and −1 none at all; a range needs its end after its start and
        // within the points; a single point has no span, so its arc length throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => curve.GetDistanceToNextControlPoint(2));
        Assert.Throws<ArgumentOutOfRangeException>(() => curve.GetSquaredDistanceToNextControlPoint(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => curve.GetArcLengthBetweenControlPoints(1, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => curve.GetArcLengthBetweenControlPoints(0, 3));
        Assert.Throws<ArgumentOutOfRangeException>(() => new BezierCurve(new[] { Vector3.zero }).GetArcLength());
    }
}
