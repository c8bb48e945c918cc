using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// Interprets two or more active gestures as a pinch: the spread of the touches around their
/// centre, compared with the spread when the pinch began.
/// </summary>
public class PinchGestureInterpreter : MonoBehaviour, IAdditionalGestureInterpreter {

	/// <summary>
	/// Began in the first frame with two or more touches, Changed while they stay down.
	/// </summary>
	public enum State { None, Began, Changed }

	private State m_state = State.None;
	private float m_startSpread;
	private float m_scale = 1.0f;
	private Vector2 m_origin;
	private Vector2 m_position;
	private int m_touchesCountAtStart;
	private int m_touchesCountNow;

	private void Awake() {
		GestureManager.Instance.RegisterAdditionalGestureInterpreter(this);
	}

	public void Interpret() {
		GestureManager gm = GestureManager.Instance;
		m_touchesCountNow = gm.GesturesCount;
		if(m_touchesCountNow < 2) {
			m_state = State.None;
			return;
		}

		Vector2 centre = Vector2.zero;
		for(int i = 0; i < m_touchesCountNow; ++i) {
			centre += gm.GetPosition(i);
		}
		centre /= m_touchesCountNow;
		float spread = 0.0f;
		for(int i = 0; i < m_touchesCountNow; ++i) {
			spread += (gm.GetPosition(i) - centre).magnitude;
		}
		spread /= m_touchesCountNow;

		if(State.None == m_state) {
			m_state = State.Began;
			m_origin = centre;
			m_startSpread = spread;
			m_touchesCountAtStart = m_touchesCountNow;
		} else {
			m_state = State.Changed;
		}
		m_position = centre;
		m_scale = m_startSpread > 0.0f ? spread / m_startSpread : 1.0f;
	}

	public bool HasGesture { get { return State.None != m_state; } }

	public State PinchState { get { return m_state; } }

	/// <summary>
	/// The spread now over the spread at the start of the pinch.
	/// </summary>
	public float PinchScale { get { return m_scale; } }

	/// <summary>
	/// The centre of the touches at the start of the pinch.
	/// </summary>
	public Vector2 PinchOrigin { get { return m_origin; } }

	/// <summary>
	/// The centre of the touches now.
	/// </summary>
	public Vector2 PinchPosition { get { return m_position; } }

	public int TouchesCountAtStart { get { return m_touchesCountAtStart; } }

	public int TouchesCountNow { get { return m_touchesCountNow; } }
}
}
