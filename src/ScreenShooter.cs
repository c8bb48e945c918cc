/*
 * Copies the camera's render texture into a new Texture2D and passes it to a callback; the caller
 * owns the texture and can release it with CleanupTexture.
 */
using System;
using UnityEngine;
using System.Collections;

public class ScreenShooter : MonoBehaviour
{	
	public Camera m_camera;
	public bool m_disableCameraAfterScreenShot;

	private void Start()
	{	
		if (null == m_camera)
		{
			m_camera = GetComponent<Camera>();
		}
	}

	public void CaptureScreenShot(Action<Texture2D> finishedCallback)
	{
		StartCoroutine(CaptureScreenShotAndExecuteCallback(finishedCallback));
	}

	public void CleanupTexture(Texture2D tex)
	{
		if (null != tex)
		{
			Destroy(tex);
		}
	}

	IEnumerator CaptureScreenShotAndExecuteCallback(Action<Texture2D> finishedCallback)
	{
		// With this flag set, the camera stays disabled between shots and is enabled only for a
		// single capture.
		if (m_disableCameraAfterScreenShot)
		{
			m_camera.enabled = true;
		}
		
		// Waiting for the end of the frame lets the camera render into its target first; the
		// camera must have a targetTexture.
		yield return new WaitForEndOfFrame();

		RenderTexture rt = m_camera.targetTexture;
		int width = rt.width;
		int height = rt.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, true);

		var prevRT = RenderTexture.active;
		RenderTexture.active = rt;
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		RenderTexture.active = prevRT;

		finishedCallback(tex);

		if (m_disableCameraAfterScreenShot)
		{
			m_camera.enabled = false;
		}
	}
}
