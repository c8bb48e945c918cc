/*
 * Serializable group of look transforms, a spatial audio source and four clips.
 */
using UnityEngine;

[System.Serializable]
public class GameOverData
{
	public Transform m_playerLookDirectio;
	public Transform m_playerLookTarget;

	public AudioSource m_spatialAudioSource;
	public AudioClip m_audioClip01;
	public AudioClip m_audioClip02;
	public AudioClip m_audioClip03;
	public AudioClip m_audioClip04;
}
