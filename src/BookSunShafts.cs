/*
 * Applies a sun-shaft post effect on each OVRPostRender custom post-render callback while the
 * component is enabled. Each callback blurs texMask radially around the sun's viewport position,
 * using ping-pong temporary textures. It then draws the result onto the camera's target texture
 * with a full-screen quad in pass 0. SetEffect chooses the effect camera's culling mask for the
 * mode. Particle mode skips the blur and composites the mask directly in white.
 */
using UnityEngine;

public class BookSunShafts : PostEffectsBaseCS
{
	public Camera m_effectCamera;
	private BookEffects m_effect;

	public LayerMask m_GodRayFXMask;
	public LayerMask m_ParticleFXMask;
	public LayerMask m_AllFXMask;
	public RenderTexture texMask;

	public BookEffects CurrentBookEffect
	{
		get { return m_effect; }
	}

    public SunShaftsResolution resolution = SunShaftsResolution.Normal;
    public int radialBlurIterations = 2;
    public Camera cam;
    public Color sunColor = Color.white;
    public float sunShaftBlurRadius = 2.5f;
    public float sunShaftIntensity = 1.15f;

    public ShaftsScreenBlendMode screenBlendMode;

    public Transform sunTransform;

    public bool useDepthTexture = false;
    public float useSkyBoxAlpha = 0.75f;

    public float maxRadius = 0.75f;

    public Shader sunShaftsShader = null;
    private Material sunShaftsMaterial = null;
    public Shader simpleClearShader = null;
    private Material simpleClearMaterial = null;

	private void Awake()
	{
	}

    /// <summary>
    /// Runs on every callback; materials are created on first use, and an unsupported setup reports
    /// and disables the effect.
    /// </summary>
    public override bool CheckResources()
    {
        CheckSupport(useDepthTexture);

        sunShaftsMaterial = CheckShaderAndCreateMaterial(sunShaftsShader, sunShaftsMaterial);
        simpleClearMaterial = CheckShaderAndCreateMaterial(simpleClearShader, simpleClearMaterial);

        if (!isSupported)
            ReportAutoDisable();
        return isSupported;
    }

    void OnEnable()
    {
		// Callbacks arrive only while enabled, so the other book components start and stop the
		// effect by toggling enabled.
		OVRPostRender.OnCustomPostRender += OnCustomPostRender;
    }

    void OnDisable()
    {
		OVRPostRender.OnCustomPostRender -= OnCustomPostRender;
    }

	private void OnDestroy()
	{
	}

	/// <summary>
	/// An enum value other than the three listed updates m_effect but leaves the culling mask as it
	/// was.
	/// </summary>
	public void SetEffect(BookEffects fx)
	{
		m_effect = fx;
		switch (m_effect)
		{
			case BookEffects.GodrayFX:
				m_effectCamera.cullingMask = m_GodRayFXMask;
				break;
			case BookEffects.ParticleFX:
				m_effectCamera.cullingMask = m_ParticleFXMask;
				break;
			case BookEffects.AllFX:
				m_effectCamera.cullingMask = m_AllFXMask;
				break;
		}
	}

	void OnCustomPostRender()
	{
		// Without a render target there is nothing to composite into.
		if(cam.targetTexture == null)
		{
			return;
		}

		RenderTexture source = cam.targetTexture;

		if (!CheckResources())
		{
			return;
		}

		int rtW = texMask.width;
		int rtH = texMask.height;
		// Taken in every mode and released at the end, even in particle mode, where it stays
		// unused.
		RenderTexture lrColorB = RenderTexture.GetTemporary(rtW, rtH, 0);

		if (m_effect != BookEffects.ParticleFX)
		{
			if (useDepthTexture)
				cam.depthTextureMode |= DepthTextureMode.Depth;

			Vector3 v = Vector3.one * 0.5f;
			// Without a sun transform the center of the view is used, with z = 0, which counts as
			// in front of the camera.
			if (sunTransform)
				v = cam.WorldToViewportPoint(sunTransform.position);
			else
				v = new Vector3(0.5f, 0.5f, 0.0f);

			Graphics.Blit(texMask, lrColorB);

			// The clamped value is written back to the field.
			radialBlurIterations = Mathf.Clamp(radialBlurIterations, 1, 4);

			// Radius is scaled against 768; the default 2.5 gives 2.5 / 768 ≈ 0.0033.
			float ofs = sunShaftBlurRadius * (1.0f / 768.0f);

			sunShaftsMaterial.SetVector("_BlurRadius4", new Vector4(ofs, ofs, 0.0f, 0.0f));
			sunShaftsMaterial.SetVector("_SunPosition", new Vector4(v.x, v.y, v.z, maxRadius));

			// Each iteration runs two blits and widens the radius between them. With r = 2.5 and 2
			// iterations, the four blits use ≈ 0.0033, 0.0195 (6r/768), 0.0391 (12r/768) and
			// 0.0586 (18r/768).
			for (int it2 = 0; it2 < radialBlurIterations; it2++)
			{
				// each iteration takes 2 * 6 samples
				// we update _BlurRadius each time to cheaply add more iterations

				RenderTexture ppcTexB = RenderTexture.GetTemporary(rtW, rtH, 0);

				Graphics.Blit(lrColorB, ppcTexB, sunShaftsMaterial, 1 /* BlurSecondPassRadialShaftsBased */);

				// The previous texture is released before it is replaced, so after the loop
				// lrColorB holds the final blur and no temporaries remain.
				RenderTexture.ReleaseTemporary(lrColorB);
				ofs = sunShaftBlurRadius * (((it2 * 2.0f + 1.0f) * 6.0f)) / 768.0f;
				sunShaftsMaterial.SetVector("_BlurRadius4",
											new Vector4(ofs, ofs, 0.0f, 0.0f));
				lrColorB = RenderTexture.GetTemporary(rtW, rtH, 0);

				Graphics.Blit(ppcTexB, lrColorB, sunShaftsMaterial, 1 /* BlurSecondPassRadialShaftsBased */);

				RenderTexture.ReleaseTemporary(ppcTexB);
				ofs = sunShaftBlurRadius * (((it2 * 2.0f + 2.0f) * 6.0f)) / 768.0f;
				sunShaftsMaterial.SetVector("_BlurRadius4",
											new Vector4(ofs, ofs, 0.0f, 0.0f));
			}

			// A negative z means the sun is behind the camera, so the shaft color is zeroed.
			if (v.z >= 0.0)
			{
				// Color scaled by intensity: white at 1.15 gives (1.15, 1.15, 1.15, 1.15).
				sunShaftsMaterial.SetVector("_SunColor", new Vector4(sunColor.r, sunColor.g, sunColor.b, sunColor.a) * sunShaftIntensity);
			}
			else
			{
				sunShaftsMaterial.SetVector("_SunColor", Vector4.zero); // no backprojection for now
			}
		}


		// put together

		switch (m_effect)
		{
			case BookEffects.GodrayFX:
				sunShaftsMaterial.SetTexture("_MainTex", lrColorB);
				break;
			case BookEffects.ParticleFX:
				// Particle mode shows the unblurred mask at full white.
				sunShaftsMaterial.SetVector("_SunColor", Vector4.one);
				sunShaftsMaterial.SetTexture("_MainTex", texMask);
				break;
			case BookEffects.AllFX:
				sunShaftsMaterial.SetTexture("_MainTex", lrColorB);
				break;
		}

		// Pass 0 draws into the camera's own texture, which must be active before the quad.
		RenderTexture.active = source;
		sunShaftsMaterial.SetPass(0);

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

		// Releases the last temporary; every path past CheckResources reaches this line.
		RenderTexture.ReleaseTemporary(lrColorB);
	}
}
