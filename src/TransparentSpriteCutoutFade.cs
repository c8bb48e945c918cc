/*
 * Shows or hides a progress icon and, for a given t, blends the material's _Cutoff and _TintColor
 * between start and end values.
 */
using UnityEngine;

[System.Serializable]
public class TransparentSpriteCutoutFade {
    public Material m_material;

    public float m_startValue;
    public float m_endValue;

    public Color m_startColor;
    public Color m_endColor;

    [SerializeField]
    private GameObject m_progressIcon;

    public void SetActive(bool b) {
        m_progressIcon.SetActive(b);
    }

    public void UpdateShader(float t) {
        // Mathf.Lerp clamps t to [0, 1]; t = 0.5 gives the midpoint of the cutoff and tint.
        m_material.SetFloat("_Cutoff", Mathf.Lerp(m_startValue, m_endValue, t));
        m_material.SetColor("_TintColor", Color.Lerp(m_startColor, m_endColor, t));
    }
}
