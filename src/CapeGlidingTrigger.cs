using UnityEngine;

public class CapeGlidingTrigger : MonoBehaviour
{
	[SerializeField]
	CapeGlidingControl m_capeGlidingControl;

	public AudioSource m_audioSource;

	/// <summary>
	/// Only the player sets it off. Entering without the cape only plays a sound; with it, the
	/// control is enabled before gliding starts so its Update and FixedUpdate run.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if (other.tag != "Player")
			return;
        Debug.Log("CAPE GLIDING START"); 

		if (!GaymeVariables.HasCape)
		{
			m_audioSource.Play();
		}
		else
		{
			m_capeGlidingControl.enabled = true;
			m_capeGlidingControl.EnableCapeGliding();
		}
	}
}
