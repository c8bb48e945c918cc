/*
 * Merges the meshes of this object and its children into one mesh per shared material, so each
 * material draws once. The first pass groups each enabled renderer's mesh, with its transform,
 * under every material it uses, then disables that renderer. The second pass builds one mesh per
 * group. A single group goes onto this object's own MeshFilter and MeshRenderer, and several
 * groups each get a new child object.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
///   This seriously improves performance if you have lots of small meshes with the same material
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
    public bool generateTriangleStrips = true;

    void Start()
    {
        // Unity includes this object's own MeshFilter here, along with those on active children.
        Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Hashtable materialToMesh = new Hashtable();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = (MeshFilter)filters[i];
            Renderer curRenderer = filters[i].GetComponent<MeshRenderer>();
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = filter.sharedMesh;
            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                // Maps the child's local space into this object's local space. The combined mesh's
                // vertices are then relative to this object and line up with where the originals
                // were drawn.
                instance.transform = myTransform * filter.transform.localToWorldMatrix;

                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // A renderer with more materials than submeshes sends the extra materials to
                    // its last submesh. For example, with 3 materials and 2 submeshes, m = 2 is
                    // clamped to index 1.
                    instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);

                    // The Hashtable returns null for a material not seen yet, and that case starts
                    // a new list.
                    ArrayList objects = (ArrayList)materialToMesh[materials[m]];
                    if (objects != null)
                    {
                        objects.Add(instance);
                    }
                    else
                    {
                        objects = new ArrayList();
                        objects.Add(instance);
                        materialToMesh.Add(materials[m], objects);
                    }
                }

                // Only renderers whose meshes were gathered are hidden, so the originals aren't
                // drawn on top of the combined result. Disabled renderers and filters without a
                // mesh are left as they were.
                curRenderer.enabled = false;
            }
        }

        foreach (DictionaryEntry de in materialToMesh)
        {
            ArrayList elements = (ArrayList)de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));
            if (materialToMesh.Count == 1)
            {
                if (GetComponent(typeof(MeshFilter)) == null)
                {
                    gameObject.AddComponent(typeof(MeshFilter));
                }
                MeshRenderer curMeshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (curMeshRenderer == null)
                {
                    curMeshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
                MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
                curMeshRenderer.material = (Material)de.Key;
                // If this object's own renderer contributed a mesh, it was disabled in the first
                // loop and must be turned back on here.
                curMeshRenderer.enabled = true;
            }
            else
            {
                GameObject go = new GameObject("Combined mesh");
                go.transform.parent = transform;
                // An identity local transform is required because the vertices are already
                // expressed in this object's local space.
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent<MeshRenderer>();
                go.GetComponent<Renderer>().material = (Material)de.Key;
                MeshFilter filter = (MeshFilter)go.GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
        }
    }
}
