/*
 * Each frame, checks whether the subject lies inside this object's unit box, which the transform
 * places, rotates and scales. If it does, it blends the fog color, the directional light intensity
 * and the skybox material color by how far the subject is along the box's local X axis. Outside
 * the box nothing is written, so the last blended values stay.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaveColorTrigger : MonoBehaviour {
    public Color m_skyboxColorFrom;
    public Color m_skyboxColorTo;

    public float m_lightIntensityFrom;
    public float m_lightIntensityTo;

    public Color m_colorFrom;
    public Color m_colorTo;

    public Color m_FogColorFrom;
    public Color m_FogColorTo;

    public Material m_skyboxMaterial;

    public Light m_mainDirLight;

    public Transform m_subject;

    //  for gizmo display
    public Mesh m_gizmoBoundsMesh;

    public bool m_hideGizmos;

    /// <summary>
    /// Local coordinates map the box to -0.5..0.5 on each axis, with exclusive bounds. interpX
    /// shifts X to 0..1, so a local x of 0.2 gives 0.7.
    /// </summary>
    private bool IsPointWithinTransform(Transform t, Vector3 point, out float interpX) {
        Vector3 v = t.InverseTransformPoint(point);
        interpX = Mathf.Clamp01(v.x + 0.5f);
        return v.x < 0.5f &&
               v.x > -0.5f &&
               v.y < 0.5f &&
               v.y > -0.5f &&
               v.z < 0.5f &&
               v.z > -0.5f;
    }

    private void Update() {
        float interpVal;
        if (IsPointWithinTransform(this.transform, m_subject.position, out interpVal)) {
            RenderSettings.fogColor = Color.Lerp(m_FogColorFrom, m_FogColorTo, interpVal);
            m_mainDirLight.intensity = Mathf.Lerp(m_lightIntensityFrom, m_lightIntensityTo, interpVal);
            m_skyboxMaterial.color = Color.Lerp(m_skyboxColorFrom, m_skyboxColorTo, interpVal);
        }
    }

    private void OnDrawGizmos() {
        if (!m_hideGizmos) {
            Gizmos.color = Color.gray;
            Gizmos.DrawWireMesh(m_gizmoBoundsMesh, transform.position, transform.rotation, transform.localScale);
        }
    }
}
