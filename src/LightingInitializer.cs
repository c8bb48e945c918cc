/*
 * At Start, fills both texture slots of the crossfading skybox material with the initial texture.
 */
using UnityEngine;

public class LightingInitializer : MonoBehaviour
{
	public Texture m_initialSkyboxTex;
	public Material m_crossfadingSkyboxMat;

	private void Start()
	{
		m_crossfadingSkyboxMat.SetTexture("_Tex", m_initialSkyboxTex);
		m_crossfadingSkyboxMat.SetTexture("_Tex2", m_initialSkyboxTex);
	}
}
