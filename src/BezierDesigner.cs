/*
 * Makes CurveDesigner build a BezierCurve from the control-point positions it gathers.
 */
using Utils.Math;
using UnityEngine;
using System.Collections;

public class BezierDesigner : CurveDesigner
{

    protected override InterpCurve3D CreateInterpCurve(System.Collections.Generic.IList<Vector3> positions)
    {
        return new BezierCurve(positions);
    }
}
