using UnityEngine;

/// <summary>
/// The game's player controller: the SDK's OVRPlayerController with the footsteps source that
/// the cape glider stops on take-off.
/// </summary>
public class RedRidingHoodOVRPlayerController : OVRPlayerController
{
	[SerializeField]
	private AudioSource m_walkingRunningAudioSource;

	public AudioSource WalkingRunningAudioSource
	{
		get { return m_walkingRunningAudioSource; }
		set { m_walkingRunningAudioSource = value; }
	}
}
