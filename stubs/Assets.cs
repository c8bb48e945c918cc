// Stand-in for the imported asset scripts: the image-effect base class with its enums, the mesh
// combiner and the 3D maths helper, with the members the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

public enum SunShaftsResolution { Low = 0, Normal = 1, High = 2 }
public enum ShaftsScreenBlendMode { Screen = 0, Add = 1 }

/// <summary>Base of the image effects: checks support and makes materials for shaders.</summary>
public class PostEffectsBaseCS : MonoBehaviour
{
    protected bool isSupported = true;

    public virtual bool CheckResources() { return isSupported; }

    protected bool CheckSupport(bool needDepth) { isSupported = true; return isSupported; }

    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (s == null) { Debug.Log("Missing shader in " + ToString()); enabled = false; return null; }
        if (m2Create != null && m2Create.shader == s) return m2Create;
        return new Material(s);
    }

    protected void ReportAutoDisable()
    {
        Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        enabled = false;
    }
}

/// <summary>Merges meshes under their matrices into one mesh.</summary>
public class MeshCombineUtility
{
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    /// <summary>Triangle lists only: generateStrips is not used.</summary>
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        foreach (MeshInstance c in combines)
        {
            if (c.mesh == null) continue;
            int offset = vertices.Count;
            foreach (Vector3 v in c.mesh.vertices) vertices.Add(c.transform.MultiplyPoint3x4(v));
            foreach (int t in c.mesh.GetTriangles(c.subMeshIndex)) triangles.Add(t + offset);
        }
        var mesh = new Mesh { name = "Combined Mesh" };
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }
}

public static class Math3D
{
    /// <summary>Distance of point from the plane; positive on the side the normal points to.</summary>
    public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        return Vector3.Dot(planeNormal, point - planePoint);
    }
}
