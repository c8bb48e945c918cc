using System;
using UnityEngine;
using Gestures.Utils.Collections;

///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// Interpret double-tap gestures.
/// </summary>
public class DoubleTapGestureInterpreter : MonoBehaviour, IAdditionalGestureInterpreter {

	#region Fields
	/// <summary>
	/// Two taps are paired only when their timestamps differ by strictly less than this, in
	/// seconds.
	/// </summary>
	public float m_doubleTapTimeout = 0.4f;
	public float m_maxTapsOffsetInches = 0.2f;
	/// <summary>
	/// Also returned from GetPosition for an invalid index, so callers can compare against it.
	/// </summary>
	private Vector2 m_invalidPos;
	private float m_maxTapsOffsetPx;
	/// <summary>
	/// The squared value lets the pairing test skip a square root.
	/// </summary>
	private float m_maxTapsOffsetPxSqr;
	/// <summary>
	/// Sized to twice m_maxTouches in Awake, which holds this frame's taps plus the previous ones.
	/// </summary>
	private int m_ringBufferCapacity; // how many times can hands get on the screen?
	private int m_nextRbIdx;
	private RingBuffer<float> m_tapTimestamps;
	private RingBuffer<Vector2> m_tapPositions;
	private int m_tapsAddedThisFrame;
	private int m_numDoubleTaps;
	private int[] m_doubleTapsDataIndices;
	#endregion Fields

	#region Methods
	/// <summary>
	/// Initialize the ring buffer.
	/// </summary>
	private void InitializeFingerTouchTimes() {
		for(int idx = 0; idx < m_ringBufferCapacity; ++idx) {
			// Any real tap time of 0 or more differs from this by at least the timeout, so these
			// slots never pair.
			m_tapTimestamps[m_nextRbIdx] = -m_doubleTapTimeout; // mark this as "outdated" so it cannot be a double tap
			m_tapPositions[m_nextRbIdx] = m_invalidPos; // mark this as "outdated" so it cannot be a double tap
			m_nextRbIdx++;
		}
	}

	/// <summary>
	/// Saves a tap at the current finger position in the ring buffer.
	/// </summary>
	/// <param name="time">The timestamp</param>
	/// <param name="position">The current position</param>
	private void SaveTap(float time, Vector2 position) {
		m_tapTimestamps[m_nextRbIdx] = time;
		m_tapPositions[m_nextRbIdx] = position;
		m_nextRbIdx++;
	}

	/// <summary>
	/// Recognizes double tap gestures.
	/// A double tap is the sucession of two taps done within a certain time period.
	/// </summary>
	private void RecognizeDoubleTouches () {
		int minIndex = m_tapTimestamps.MinIndex;
		int maxIndex = m_tapTimestamps.MaxIndex;
		// New taps occupy the last m_tapsAddedThisFrame indices, and only older taps are compared
		// against them.
		int nonNewIndicesCutoff = maxIndex - m_tapsAddedThisFrame;
		int newIndicesBegin = nonNewIndicesCutoff + 1;
		for(int newIdx = newIndicesBegin; newIdx <= maxIndex; ++newIdx) {
			for(int nonNewIdx = minIndex; nonNewIdx <= nonNewIndicesCutoff; ++nonNewIdx) {
				// quick invalidation test for outdated timestamps
				float deltaTimestamp = m_tapTimestamps[newIdx] - m_tapTimestamps[nonNewIdx];
				// Negative differences also pass this test, so the position check alone decides
				// whether that pair counts.
				if(deltaTimestamp < m_doubleTapTimeout) { // check only taps proximal in time
					float sqrDeltaTapPositions = (m_tapPositions[newIdx] - m_tapPositions[nonNewIdx]).sqrMagnitude;
					if(sqrDeltaTapPositions < m_maxTapsOffsetPxSqr) {
						m_doubleTapsDataIndices[m_numDoubleTaps] = newIdx;
						++m_numDoubleTaps;
						// Each new tap is recorded at most once, which keeps m_numDoubleTaps
						// within the array of m_maxTouches slots.
						break; // break, we found something new
					}
					Debug.Log(String.Format("Not a double tap due to positional delta: {0:0.000} - {1:0.000} = {2:0.000}", m_tapPositions[newIdx], m_tapPositions[nonNewIdx], (m_tapPositions[newIdx] - m_tapPositions[nonNewIdx]).magnitude));
				}
			}
		}
	}
	#endregion Methods

	#region IAdditionalGestureInterpreter members
	// Constructor-like method
	private void Awake() {
		// register with the gesture manager for callbacks of this interface
		m_invalidPos = new Vector2(-m_maxTapsOffsetInches, -m_maxTapsOffsetInches);
		// GestureManager.Instance finds the manager even if its Awake has not run yet, so
		// registration does not depend on Awake order.
		GestureManager.Instance.RegisterAdditionalGestureInterpreter(this);

		m_maxTapsOffsetPx = GestureManager.InchesToPixels(m_maxTapsOffsetInches);
		m_maxTapsOffsetPxSqr = m_maxTapsOffsetPx * m_maxTapsOffsetPx;

		// Uses m_maxTouches as read in this Awake, so the manager must not change it later.
		m_doubleTapsDataIndices = new int[GestureManager.Instance.m_maxTouches];
		
		// the MAX number of new or non-new indices that we can have
		m_ringBufferCapacity = GestureManager.Instance.m_maxTouches * 2;

		// The main sources of data these indices:
		m_tapTimestamps = new RingBuffer<float>(m_ringBufferCapacity);
		m_tapPositions = new RingBuffer<Vector2>(m_ringBufferCapacity);

		// Init the ring buffer
		InitializeFingerTouchTimes();
	}

	/// <summary>
	/// Interprets the taps of the current frame as double taps.
	/// </summary>
	/// <see cref="IAdditionalGestureInterpreter.Interpret"/>
	public void Interpret() {
		// the previous frame's counts always get reset.
		m_tapsAddedThisFrame = 0;
		// The counts are reset on every call, so a double tap is reported only during the frame of
		// the second tap.
		m_numDoubleTaps = 0;
		GestureManager gm = GestureManager.Instance;

		// iterate over the data, perform double tap algorithm
		if(0 < gm.TapCount) {
			for(int gestureIndex = 0; gestureIndex < gm.GesturesCount; ++gestureIndex) {
				// only compute for taps, done only for those to optimize
				if(GestureType.Tap == gm.GetGestureType(gestureIndex)) {
					SaveTap(gm.GetCurrentTimestamp(gestureIndex), gm.GetPosition(gestureIndex));
					++m_tapsAddedThisFrame;
				}
			}
			// The number of saved taps should match the manager's per-frame tap count; a mismatch
			// is only logged.
			if(gm.TapCount != m_tapsAddedThisFrame) {
				Debug.LogError("Something went terribly wrong");
			}
			RecognizeDoubleTouches();
		}
	}
	#endregion IAdditionalGestureInterpreter members

	#region Properties
	/// <summary>
	/// Gets a value indicating whether this instance has gesture.
	/// </summary>
	/// <value><c>true</c> if this instance has gesture; otherwise, <c>false</c>.</value>
	public bool HasGesture { get { return (0 < m_numDoubleTaps); } }

	/// <summary>
	/// Gets the count of double taps (0 means none).
	/// Do not call this method before calling <see cref="IAdditionalGestureInterpreter.Interpret"/>!
	/// </summary>
	/// <value>The number of double taps.</value>
	public int DoubleTapCount { get{ return m_numDoubleTaps; } }

	/// <summary>
	/// Gets the timestamp of the occurence of the double tap.
	/// </summary>
	/// <returns>The timestamp.</returns>
	/// <param name="doubleTapIndex">Double tap index.</param>
	public float GetTimestamp(int doubleTapIndex) {
		if(doubleTapIndex >= m_numDoubleTaps) {
			Debug.LogError("Invalid doubleTapIndex in DoubleTapGestureInterpretet::GetTimestamp");
			return 0.0f;
		}
		// The stored index refers to the ring buffer, so it is valid only until later taps
		// overwrite that slot.
		return m_tapTimestamps[m_doubleTapsDataIndices[doubleTapIndex]];
	}

	/// <summary>
	/// Gets the position of the occurence of the double tap.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="doubleTapIndex">Double tap index.</param>
	public Vector2 GetPosition(int doubleTapIndex) {
		if(doubleTapIndex >= m_numDoubleTaps) {
			Debug.LogError("Invalid doubleTapIndex in DoubleTapGestureInterpretet::GetPosition");
			return m_invalidPos;
		}
		return m_tapPositions[m_doubleTapsDataIndices[doubleTapIndex]];
	}
	#endregion Properties
}
}
