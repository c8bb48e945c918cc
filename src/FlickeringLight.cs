/*
 * Makes a Light flicker by adding two sine waves of randomized speeds to the intensity it had at
 * Start, scaled by m_amplitude.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]

public class FlickeringLight : MonoBehaviour
{

    public float m_amplitude = 1;

    private float m_randSpeed1 = 1;
    private float m_randSpeed2 = 1;
	private float m_initialIntensity;

    void Start()
    {
        // Reseeding with a fixed value gives the same two speeds on every run and in every
        // instance.
        Random.seed = 19303920;

        m_randSpeed1 = (Random.value + 0.5f) * 3;
        m_randSpeed2 = (Random.value + 0.5f) * 18;
		m_initialIntensity = GetComponent<Light>().intensity;
    }

    void Update()
    {
       	// Before scaling, the offset ranges from 0.062 to 0.278, that is 0.17 ± 0.06 × 1.8.
       	float intensity = 0.17f + 0.06f * (Mathf.Sin(Time.time * m_randSpeed1) + 0.8f * Mathf.Sin(Time.time * m_randSpeed2));
		GetComponent<Light>().intensity = m_initialIntensity + intensity * m_amplitude;
    }

}
