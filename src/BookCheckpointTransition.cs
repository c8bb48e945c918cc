/*
 * Plays a short sun-shaft transition and then moves play to a book page's checkpoint.
 * LoadCheckpoint starts the CheckpointTransition coroutine, which ramps m_factor from 0 to 1 over
 * one second. While m_showGodrays is set, Update feeds m_factor through the two curves into every
 * shaft. After the ramp the coroutine swaps the character controllers, places the active one at
 * the page's checkpoint and restarts the white screen fades. Because m_showGodrays stays true
 * until the move is finished, a second LoadCheckpoint call during a transition is ignored.
 */
using UnityEngine;
using System.Collections;

public class BookCheckpointTransition : MonoBehaviour
{
	public GameObject m_mainMenuCharacterController;
	public GameObject m_redRidingHoodCharacterController;
	public BookSunShafts[] m_sunShafts;
	public float m_factor;
	public OVRScreenFade[] m_screenFader;
	public AnimationCurve m_sunShaftBlurRadiusCurve;
	public AnimationCurve m_sunSahftIntensityCurve;
	bool m_showGodrays;
	public OVRPlayerController m_playerController;
	private bool m_CanInteract;

	public Transform m_checkpoint;

	void Start()
	{
		SetActiveEffect(false);
		m_factor = 0;
	}

	/// <summary>
	/// Enables or disables every shaft and resets its blur radius and intensity to the curves'
	/// values at 0, so each ramp starts from the same look.
	/// </summary>
	private void SetActiveEffect(bool b)
	{
		foreach(BookSunShafts ss in m_sunShafts)
		{
			ss.enabled = b;
			ss.sunShaftBlurRadius = m_sunShaftBlurRadiusCurve.Evaluate(0.0f);
			ss.sunShaftIntensity = m_sunSahftIntensityCurve.Evaluate(0.0f);
		}
	}

	void Update()
	{
		if (m_showGodrays)
		{
			foreach(BookSunShafts ss in m_sunShafts)
			{
				ss.sunShaftBlurRadius = m_sunShaftBlurRadiusCurve.Evaluate(m_factor);
				ss.sunShaftIntensity = m_sunSahftIntensityCurve.Evaluate(m_factor);
			}
		}
	}

	IEnumerator CheckpointTransition(int bookPage)
	{
		m_showGodrays = true;
		foreach(BookSunShafts ss in m_sunShafts)
		{
			Debug.LogError("SET TO ALL FX");
			ss.SetEffect(BookEffects.AllFX);
		}

		// Movement is halted for the whole transition and released only at the end of the
		// coroutine.
		m_playerController.SetHaltUpdateMovement(true);

		SetActiveEffect(true);
		m_factor = 0.0f;
		float startTime = Time.time;
		const float duration = 1.0f;
		// Time-based ramp: 0.5 s after start, m_factor = Lerp(0, 1, 0.5) = 0.5; at 1.0 s the loop
		// exits.
		while (startTime + duration > Time.time)
		{
			m_factor = Mathf.Lerp(0.0f, 1.0f, (Time.time-startTime)/duration);
			yield return null;
		}

		// The last frame inside the loop usually ends just below 1, so the full value is set
		// explicitly before the 0.2 s hold.
		m_factor = 1.0f;
		yield return new WaitForSeconds(0.2f);
		SetActiveEffect(false);
		m_factor = 0.0f;

		m_mainMenuCharacterController.SetActive(false);
		m_redRidingHoodCharacterController.SetActive(true);
		// bookPage indexes CheckpointManager's checkpoint array directly, so an out-of-range page
		// throws here, after the effects are already turned off.
		m_redRidingHoodCharacterController.transform.position = CheckpointManager.Instance.m_checkpoints[bookPage].transform.position;
		m_redRidingHoodCharacterController.transform.rotation = CheckpointManager.Instance.m_checkpoints[bookPage].transform.rotation;

		foreach(OVRScreenFade fader in m_screenFader)
		{
			fader.fadeColor = Color.white;
			fader.gameObject.SetActive(false); // Set it false and true to make the fade effect work...damend
			fader.gameObject.SetActive(true);
		}

		// Clearing the flag only after the move lets LoadCheckpoint accept the next request.
		m_showGodrays = false;
		m_playerController.SetHaltUpdateMovement(false);
		yield return null;
	}

	public void LoadCheckpoint(int bookPage)
	{
		if (!m_showGodrays)
		{
			StartCoroutine(CheckpointTransition(bookPage));
		}
	}
}
