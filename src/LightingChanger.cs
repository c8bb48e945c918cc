/*
 * Crossfades scene lighting from its current state to configured targets when the player enters
 * the trigger or ManuallyTriggerCrossfadeLighting is called. CrossfadeLighting copies the current
 * ambient, fog, light and camera values into the hidden From fields and switches the skybox to the
 * crossfading material. Each frame it then interpolates every setting by the elapsed fraction of
 * m_crossfadeDuration. It ends by applying the targets exactly and deactivating the object, and
 * OnEnable clears the started flag so a re-enabled changer can run again.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AmbientConfig
{
	/// <summary>
	/// From values are hidden because GatherCurrentSettings overwrites them from the live scene
	/// when a crossfade starts; only the To values come from the inspector.
	/// </summary>
	[HideInInspector]
	public Color m_colorFrom;
	public Color m_colorTo;
	[HideInInspector]
	public float m_intensityFrom;
	public float m_intensityTo;
}

[System.Serializable]
public class FogConfig
{
	[HideInInspector]
	public Color m_colorFrom;
	public Color m_colorTo;
	[HideInInspector]
	public float m_fogStartFrom;
	public float m_fogStartTo;
	[HideInInspector]
	public float m_fogEndFrom;
	public float m_fogEndTo;
}

[System.Serializable]
public class LightingConfig
{
	public Light m_light;
	[HideInInspector]
	public Color m_colorFrom;
	public Color m_colorTo;
	[HideInInspector]
	public float m_intensityFrom;
	public float m_intensityTo;
}

[System.Serializable]
public class CameraConfig
{
	public Camera m_camera;
	[HideInInspector]
	public float m_farPlaneFrom;
	public float m_farPlaneTo;
}

public class LightingChanger : MonoBehaviour
{
	public Material m_crossfadingSkyboxMat;
	public AmbientConfig m_ambientConfig;
	public FogConfig m_fogConfig;
	public LightingConfig[] m_lightConfigs;
	public CameraConfig[] m_cameraConfigs;
	public float m_crossfadeDuration;
		
	private bool m_hasStartedTransition;

	void InterpolateStart()
	{
		// Resets the blend to 0 before the material becomes the skybox, so a value left from an
		// earlier crossfade does not show.
		m_crossfadingSkyboxMat.SetFloat("_Blend", 0f);
		RenderSettings.skybox = m_crossfadingSkyboxMat;
	}

	void InterpolateFinalize(float t)
	{
		t = Mathf.Clamp01(t);
		Interpolate(t);
	}

	void GatherCurrentSettings()
	{
		m_ambientConfig.m_colorFrom = RenderSettings.ambientSkyColor;
		m_ambientConfig.m_intensityFrom = RenderSettings.ambientIntensity;
		m_fogConfig.m_colorFrom = RenderSettings.fogColor;
		m_fogConfig.m_fogStartFrom = RenderSettings.fogStartDistance;
		m_fogConfig.m_fogEndFrom = RenderSettings.fogEndDistance;

		foreach (LightingConfig config in m_lightConfigs)
		{
			config.m_colorFrom = config.m_light.color;
			config.m_intensityFrom = config.m_light.intensity;
		}

		foreach (CameraConfig config in m_cameraConfigs)
		{
			config.m_farPlaneFrom = config.m_camera.farClipPlane;
		}
	}

	void Interpolate(float t)
	{	
		// Crossfade SkyboxTexture, 
		m_crossfadingSkyboxMat.SetFloat("_Blend", t);

		// Interpolate Ambient Config,
		RenderSettings.ambientSkyColor = Color.Lerp(m_ambientConfig.m_colorFrom, m_ambientConfig.m_colorTo, t);
		RenderSettings.ambientIntensity = Mathf.Lerp(m_ambientConfig.m_intensityFrom, m_ambientConfig.m_intensityTo, t);

		// Interpolate Fog Config,
		RenderSettings.fogColor = Color.Lerp(m_fogConfig.m_colorFrom, m_fogConfig.m_colorTo, t);
		RenderSettings.fogStartDistance = Mathf.Lerp(m_fogConfig.m_fogStartFrom, m_fogConfig.m_fogStartTo, t);
		RenderSettings.fogEndDistance = Mathf.Lerp(m_fogConfig.m_fogEndFrom, m_fogConfig.m_fogEndTo, t);

		// Interpolate all Lights settings,
		foreach (LightingConfig config in m_lightConfigs)
		{
			config.m_light.color = Color.Lerp(config.m_colorFrom, config.m_colorTo, t);
			config.m_light.intensity = Mathf.Lerp(config.m_intensityFrom, config.m_intensityTo, t);
		}	
	
		// Interpolate all Cameras (far clip) settings,
		foreach (CameraConfig config in m_cameraConfigs)
		{
			config.m_camera.farClipPlane = Mathf.Lerp(config.m_farPlaneFrom, config.m_farPlaneTo, t);
		}
	}

	IEnumerator CrossfadeLighting()
	{
		// The copy must come before any Interpolate call, because Interpolate overwrites the same
		// settings.
		GatherCurrentSettings();

		float start = Time.time;
		float end = start + m_crossfadeDuration;
	
		InterpolateStart();

		while (Time.time < end)
		{
			// For example, with a 4 s duration and 1 s elapsed, t is 0.25; inside the loop t stays
			// below 1.
			float t = (Time.time - start) / m_crossfadeDuration;
			Interpolate(t);
			yield return null;
		}

		// Applies the targets exactly, since the last frame's t was below 1; with a zero duration
		// the loop is skipped and only this step runs.
		InterpolateFinalize(1f);

		this.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		m_hasStartedTransition = false;
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			ManuallyTriggerCrossfadeLighting();
		}
	}
		
	public void ManuallyTriggerCrossfadeLighting()
	{
		if (!m_hasStartedTransition)
		{
			StartCoroutine(CrossfadeLighting());
			m_hasStartedTransition = true;
		}
	}

}
