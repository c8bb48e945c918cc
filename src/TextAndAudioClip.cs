/*
 * Serializable pair of an audio clip and a text texture.
 */
using UnityEngine;

[System.Serializable]
public class TextAndAudioClip
{
	public AudioClip m_audioClip;
	public Texture2D m_textTexture;
}
