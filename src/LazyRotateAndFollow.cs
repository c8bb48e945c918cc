/*
 * Each LateUpdate measures how fast the master moves, ramps m_lerpFactor toward 1 while it moves
 * and toward 0 while it is still, and blends between a yaw-offset rotation and the master's own
 * rotation. BlowOutAndDisable hides the light effect and runs a coroutine that lowers the candle
 * and deactivates this object. OnEnable restores the candle so the object can be used again.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Keeps this object at the master's position every frame and carries the candle, which can be
/// blown out and lowered out of view. It keeps its yaw until the master turns past
/// m_maxRotationDifference, and turns to the master's rotation while the master moves.
/// </summary>
public class LazyRotateAndFollow : MonoBehaviour
{
	public Transform m_masterObject;
	public float m_maxRotationDifference;

	[SerializeField]GameObject m_candleObject;
	[SerializeField]GameObject m_candleObjectLightEffect;
	private Vector3 m_initialCandleLocalPos;

	public OVRCameraRig m_OVRCameraRig;

	private Vector3 m_previousPosition;
	private float m_currentSpeed;
	private float m_lerpFactor;
	/// <summary>
	/// Cosine of the allowed yaw gap: 30 degrees gives about 0.866, and a larger dot product means
	/// a smaller gap.
	/// </summary>
	private float m_maxCosDiff;
	private Quaternion m_lastOkRotation;
	private bool m_isMoving = false;

	void CalcSpeed()
	{
		Vector3 dif = m_masterObject.position - m_previousPosition;
		// Speed in units per second from last frame's stored position; m_previousPosition starts
		// at the origin, so the first frame measures from there.
		m_currentSpeed = dif.magnitude / Time.deltaTime;
		m_previousPosition = m_masterObject.position;
	}

	void Awake()
	{
		m_initialCandleLocalPos = m_candleObject.transform.localPosition;
	}

	void Start()
	{
		m_maxCosDiff = Mathf.Cos(m_maxRotationDifference * Mathf.Deg2Rad);
		this.transform.position = m_masterObject.position;
		this.transform.rotation = m_masterObject.rotation;
	}

	void OnEnable()
	{
		m_candleObject.transform.localPosition = m_initialCandleLocalPos;
		m_candleObjectLightEffect.SetActive(true);
	}

	void LateUpdate()
	{
		CalcSpeed();
		if (m_currentSpeed > 0.01f)
		{
			// At 10 per second the factor goes from 0 to 1, or back again, in 0.1 s.
			m_lerpFactor = Mathf.Min(m_lerpFactor + Time.deltaTime * 10f, 1f);
		}
		else
		{
			m_lerpFactor = Mathf.Max(m_lerpFactor - Time.deltaTime * 10, 0f);
		}

		Vector3 dirVecSelf = new Vector3(this.transform.forward.x, 0f, this.transform.forward.z).normalized;
		Vector3 dirVecMaster = new Vector3(m_masterObject.forward.x, 0f, m_masterObject.forward.z).normalized;
		float cosDifference = Vector3.Dot(dirVecSelf, dirVecMaster);
		// This offset turns the master's heading onto this object's, so applied to the master's
		// rotation it keeps this object's heading; past the threshold the last offset is kept, and
		// this object turns with the master.
		Quaternion lerpRotation = Quaternion.FromToRotation(dirVecMaster, dirVecSelf);
		if (cosDifference >= m_maxCosDiff)
			m_lastOkRotation = lerpRotation;
		this.transform.rotation = Quaternion.Lerp(m_lastOkRotation * m_masterObject.rotation, m_masterObject.rotation, m_lerpFactor);

		this.transform.position = m_masterObject.position;
	}

	public void BlowOutAndDisable()
	{
		if (!m_isMoving)
		{
			m_candleObjectLightEffect.SetActive(false);
			StartCoroutine(MoveOutOfSightAndDisable());
		}
	}

	IEnumerator MoveOutOfSightAndDisable()
	{
		m_isMoving = true;
		yield return new WaitForSeconds(2f);
		float startTime = Time.time;
		float duration = 2f;
		while (startTime + duration > Time.time)
		{
			m_candleObject.transform.localPosition = Vector3.Lerp(m_initialCandleLocalPos, m_initialCandleLocalPos + new Vector3(0, -5f, 0f),
				(Time.time - startTime) / duration);
			yield return null;
		}
		m_candleObject.transform.localPosition = m_initialCandleLocalPos + new Vector3(0f, -5f, 0f);
		yield return null;
		m_isMoving = false;
		this.gameObject.SetActive(false);
	}

}
