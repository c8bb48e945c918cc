/*
 * Before its camera renders, draws a full-screen quad with m_mat into the camera's target texture.
 * Start sizes the pixel rect to that texture, so a target texture must be assigned or Start
 * throws.
 */
using UnityEngine;

public class BookMaskEffekt : MonoBehaviour
{
	public Material m_mat;
	Camera m_camera;

	void Start ()
	{
		m_camera = GetComponent<Camera>();
		m_camera.pixelRect = new Rect(0.0f, 0.0f, m_camera.targetTexture.width, m_camera.targetTexture.height);
	}
	
	void Update ()
	{
	
	}

	private void OnPreRender()
	{
		RenderTexture.active = m_camera.targetTexture;

		m_mat.SetPass(0);

		GL.PushMatrix();
		GL.LoadOrtho();  // this is the key

		GL.Begin(GL.QUADS);
		{
			GL.TexCoord(new Vector3(0.0f, 0.0f, 0.0f));
			GL.Vertex3(0, 0, -12);

			GL.TexCoord(new Vector3(0.0f, 1.0f, 0.0f));
			GL.Vertex3(0, 1, -12);

			GL.TexCoord(new Vector3(1.0f, 1.0f, 0.0f));
			GL.Vertex3(1, 1, -12);

			GL.TexCoord(new Vector3(1.0f, 0.0f, 0.0f));
			GL.Vertex3(1, 0, -12);
		}
		GL.End();
		GL.PopMatrix();
	}
}
