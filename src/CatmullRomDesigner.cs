/*
 * Makes CurveDesigner preview a CatmullRomSpline built from its gathered control-point positions.
 */
using Utils.Math;
using UnityEngine;
using System.Collections;

public class CatmullRomDesigner : CurveDesigner
{

    protected override InterpCurve3D CreateInterpCurve(System.Collections.Generic.IList<Vector3> positions)
    {
        return new CatmullRomSpline(positions);
    }
}
