// User Story:
// Gestures include:
// 1. Press (stationary finger down)
// 2. Tap (quickly down and up)
// 3. Drag (maintained contact while changing finger position)
// 4. Flick (quick contact swipe)
// 5. Long press (press > 1 second)
//
// 1. Gestures must be recognized in immediate mode either through pulling values from a Singleton class instance, or via an event driven model
// 2. Multi-finger gestures such as pan (two finger movement), or pinch (two finger zoom in/out) can use the single finger gestures by allowing the caller to do bookkeeping on the gestures (e.g. two gestures of type drag means a two finger pan operation). 

using System.Collections.Generic;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// Recognizes the basic gestures each frame and forwards them to registered additional gesture interpreters.
/// </summary>
public class GestureManager : MonoBehaviour
{
	#region Structs, Enums and Constants
	/// <summary>
	/// An aggregate FingerData structure.
	/// </summary>
	[System.Serializable]
	public struct FingerData
	{
		// Internal State Data
		internal GestureType m_gestureType; // the last frame gesture this finger was part of
		internal float m_beginTimestamp; // timestamp of when this finger was placed down
		internal float m_currentTimestamp; // timestamp of this data
		internal float m_deltaTime; // time difference between last and this gesture
		internal Vector2 m_beginPos; // position where the finger initially was placed down
		internal Vector2 m_currentPos; // current position
		internal Vector2 m_deltaPos; // difference between last position
		// Distance and velocity properties
		internal float m_deltaDist; // difference between last magnitudes
		internal float m_totalDist; // magnitude from start to end

		/// <summary>
		/// pixels per second
		/// </summary>
		internal float m_velocity;
		// Convenis=enice for users
		internal float m_deltaDistX;
		internal float m_totalDistX;

		/// <summary>
		/// pixels per second in the x-direction
		/// </summary>
		internal float m_velocityX;
		internal float m_deltaDistY;
		internal float m_totalDistY;

		/// <summary>
		/// pixels per second in the y-direction
		/// </summary>
		internal float m_velocityY;

		/// <summary>
		/// Gets a value indicating whether this FingerData has a valid (ongoing) gesture.
		/// </summary>
		/// <value>
		/// <c>true</c> if has gesture; otherwise, <c>false</c>.
		/// </value>
		public bool HasGesture
		{
			// Counts any gesture type ordered after Uncertain, so None and Uncertain both read as
			// "no gesture". Reordering GestureType changes this.
			get{ return (GestureType.Uncertain < m_gestureType); }
		}

		/// <summary>
		/// Gets a value indicating whether this FingerData is a press ongoing gesture.
		/// </summary>
		/// <value>
		/// <c>true</c> if is press; otherwise, <c>false</c>.
		/// </value>
		public bool IsPress
		{ get{ return (GestureType.Press == m_gestureType); } }

		/// <summary>
		/// Gets a value indicating whether this FingerData is a tap ongoing gesture.
		/// </summary>
		/// <value>
		/// <c>true</c> if is tap; otherwise, <c>false</c>.
		/// </value>
		public bool IsTap
		{ get{ return (GestureType.Tap == m_gestureType); } }

		/// <summary>
		/// Gets a value indicating whether this FingerData is a drag ongoing gesture.
		/// </summary>
		/// <value>
		/// <c>true</c> if is drag; otherwise, <c>false</c>.
		/// </value>
		public bool IsDrag
		{ get{ return (GestureType.Drag == m_gestureType); } }

		/// <summary>
		/// Gets a value indicating whether this FingerData ended its drag gesture on this frame.
		/// </summary>
		/// <value>
		/// <c>true</c> if is drag ended; otherwise, <c>false</c>.
		/// </value>
		public bool IsDragEnded
		{ get{ return (GestureType.DragEnded == m_gestureType); } }

		/// <summary>
		/// Gets a value indicating whether this FingerData ended its flick gesture on this frame.
		/// </summary>
		/// <value>
		/// <c>true</c> if is flick; otherwise, <c>false</c>.
		/// </value>
		public bool IsFlick
		{ get{ return (GestureType.Flick == m_gestureType); } }

		/// <summary>
		/// Gets the time when this FingerData's current gesture began.
		/// </summary>
		/// <value>
		/// The start time.
		/// </value>
		public float StartTime
		{ get{ return m_beginTimestamp; } }

		/// <summary>
		/// Gets the time (current frame) of this FingerData.
		/// </summary>
		/// <value>
		/// The current time.
		/// </value>
		public float CurrentTime
		{ get{ return m_currentTimestamp; } }

		/// <summary>
		/// Gets the start position when this FingerData's current gesture began.
		/// </summary>
		/// <value>
		/// The start position.
		/// </value>
		public Vector2 StartPosition
		{ get{ return m_beginPos; } }

		/// <summary>
		/// Gets the position (current frame) of this FingerData.
		/// </summary>
		/// <value>
		/// The position.
		/// </value>
		public Vector2 Position
		{ get{ return m_currentPos; } }

		/// <summary>
		/// Gets the distance from this FingerData to its previous position (just 1 frame ago).
		/// </summary>
		/// <value>
		/// The distance to previous position.
		/// </value>
		public float DistanceToPreviousPosition
		{ get{ return m_deltaDist; } }
		/// <summary>
		/// Gets the distance of this FingerData from its starting position.
		/// </summary>
		/// <value>
		/// The distance.
		/// </value>
		public float Distance
		{ get{ return m_totalDist; } }

		/// <summary>
		/// Gets the current velocity of this FingerData.
		/// </summary>
		/// <value>
		/// The velocity.
		/// </value>
		public float Velocity
		{ get{ return m_velocity; } }

		/// <summary>
		/// Gets the distance from this FingerData's previous position just 1 frame ago in the x direction (horizontal).
		/// </summary>
		/// <value>
		/// The distance to previous position in the x direction (horizontal).
		/// </value>
		public float DistanceToPreviousPositionX
		{ get{ return m_deltaDistX; } }

		/// <summary>
		/// Gets the distance of this FingerData from its starting position in the x direction (horizontal).
		/// </summary>
		/// <value>
		/// The distance in the x direction (horizontal).
		/// </value>
		public float DistanceX
		{ get{ return m_totalDistX; } }

		/// <summary>
		/// Gets the current velocity in the x direction (horizontal).
		/// </summary>
		/// <value>
		/// The velocity in the x direction (horizontal).
		/// </value>
		public float VelocityX
		{ get{ return m_velocityX; } }

		/// <summary>
		/// Gets the distance from this FingerData's previous position just 1 frame ago in the y direction (vertical).
		/// </summary>
		/// <value>
		/// The distance to previous position in the y direction (vertical).
		/// </value>
		public float DistanceToPreviousPositionY
		{ get{ return m_deltaDistY; } }

		/// <summary>
		/// Gets the distance of this FingerData from its starting position in the y direction (vertical).
		/// </summary>
		/// <value>
		/// The distance in the y direction (vertical).
		/// </value>
		public float DistanceY
		{ get{ return m_totalDistY; } }

		/// <summary>
		/// Gets the current velocity in the y direction (vertical).
		/// </summary>
		/// <value>
		/// The velocity in the y direction (vertical).
		/// </value>
		public float VelocityY
		{ get{ return m_velocityY; } }
	}

	/// <summary>
	/// Constants related to gestures
	/// </summary>
	private const int GESTURE_CHK_COUNT = 5; // number of supported gesture types, in-chain with gestureType
	/// <summary>
	/// These indices select slots in m_gestureCheckList and must stay below GESTURE_CHK_COUNT.
	/// </summary>
	private const int GESTURE_CHK_IDX_PRESS = 0; // IDX is INDEX for clarity in an array
	private const int GESTURE_CHK_IDX_TAP = 1;
	private const int GESTURE_CHK_IDX_DRAG = 2;
	private const int GESTURE_CHK_IDX_DRAGENDED = 3;
	private const int GESTURE_CHK_IDX_FLICK = 4;

	/// <summary>
	/// Constant representing an invalid indices as out what would normally be returned.
	/// </summary>
	public const int NPOS = -1;
	#endregion Structs, Enums and Constants

	#region Fields
	// public fields appearing in the inspector, these are used to initialize attributes
	public int m_maxTouches = 4; // maximum number of fingers supported simultaneously; this is also useful for limiting memory size
	/// <summary>
	/// Converted to pixels once in Awake; changing this at run time has no effect until the next
	/// Awake.
	/// </summary>
	public float m_tapDistInches = 0.19f; // distance in inches that dictates whether a finger exhibits a tap or drag gesture
	/// <summary>
	/// Compared against the velocity of the last frame only, not an average over the whole contact.
	/// </summary>
	public float m_flickVelocityInchesPerSec = 2.0f; // velocity in inches per second that dictates whether a stationary finger up is a drag-ending or flick gesture
	/// <summary>
	/// Long press and long tap need the elapsed time to be strictly greater than this.
	/// </summary>
	public float m_longPressThreshold = 0.8f; // long-press threshold in seconds
									// The singleton instance construct
	private static GestureManager m_instance;
	private float m_tapDistPx;
	private float m_flickVelocityPxPerSec;
	// fields to maintain the state of the simultaneous gestures detected in each frame
	private FingerData[] m_fingerData; // index by fingerId.
	/// <summary>
	/// Marks which finger ids were seen this frame; unmarked ones are set to None at the end of
	/// Update.
	/// </summary>
	private bool[] m_fingerCheckList;
	/// <summary>
	/// Per-frame counters, one per GESTURE_CHK_IDX_* slot, cleared at the start of every Update.
	/// </summary>
	private int[] m_gestureCheckList;
	// active pool of simultaneous finger data of interest. Act as read-only after Update()
	private int m_numActiveIndices; // number of fingers of interest; valid numbers are 0~m_maxTouches
	/// <summary>
	/// Only the first m_numActiveIndices entries are meaningful; the rest hold NPOS after each
	/// reset.
	/// </summary>
	private int[] m_activeDataIndices; // an array of (valid) indices (or fingerIds) of interest
	private readonly List<IAdditionalGestureInterpreter> m_additionalInterpreters = new List<IAdditionalGestureInterpreter>();
	#endregion Fields

	#region Properties
	/// <summary>
	/// Gets the singleton instance of the GestureManager
	/// </summary>
	/// <value>
	/// The instance.
	/// </value>
	public static GestureManager Instance { get {
			// Lazily found on first use so callers may run before this component's Awake; Awake
			// assigns it too.
			if(null == m_instance) {
				// private static beauty so we don't have the constraint that the object must be a child of another.
				// Note this will traverse the ENTIRE scene hierarchy so multiple calls to this method may be slow.
				m_instance = FindObjectOfType<GestureManager>();

				// m_instance may not always be found, so we log an error here as it is possible
				// that the GestureManager is being used without a valid instance
				if (null == m_instance)
				{
					Debug.LogError("GestureManager instance is null. Make sure to attach a GestureManager script to an active GameObject.");
				}
			}
			// Can still be null here, so callers must tolerate a null instance.
			return m_instance;
		} }

	/// <summary>
	/// Registers an interface to interpret additional gestures beyond the basic list provided.
	/// </summary>
	/// <param name="interpreter">The interface to register.</param>
	public void RegisterAdditionalGestureInterpreter(IAdditionalGestureInterpreter interpreter)
	{
		// Duplicates are not filtered, so registering twice makes Interpret run twice per frame.
		m_additionalInterpreters.Add(interpreter);
	}

	/// <summary>
	/// Removes the additional gesture interpreter.
	/// </summary>
	/// <param name="interpreter">The interface to remove.</param>
	public void RemoveAdditionalGestureInterpreter(IAdditionalGestureInterpreter interpreter)
	{
		// Interpreters run inside a foreach over this list, so removing from within Interpret
		// would break that iteration.
		m_additionalInterpreters.Remove(interpreter);
	}

	/// <summary>
	/// Gets the count of gestures of interest.
	/// </summary>
	/// <value>
	/// The gestures count.
	/// </value>
	public int GesturesCount { get{ return m_numActiveIndices; } }

	/// <summary>
	/// Gets a value indicating whether this instance has gestures.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance has gestures; otherwise, <c>false</c>.
	/// </value>
	public bool HasGestures { get{ return (0 < GesturesCount); } }

	/// <summary>
	/// Determines whether the activeDataIndex is valid.
	/// </summary>
	/// <returns><c>true</c> if the specified activeDataIndex is valid; otherwise, <c>false</c>.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	/// <see name="GesturesCount"/>
	/// <see name="GetPosition(int)"/>
	/// <see name="GetStartPosition(int)"/>
	/// <see name="GetGestureType(int)"/>
	/// <see name="IsOfGestureType(int,GestureType)"/>
	/// <see name="GetDeltaDistance(int)"/>
	/// <see name="GetTotalDistance(int)"/>
	/// <see name="GetDeltaDistanceX(int)"/>
	/// <see name="GetTotalDistanceX(int)"/>
	/// <see name="GetDeltaDistanceY(int)"/>
	/// <see name="GetTotalDistanceY(int)"/>
	/// <see name="GetVelocity(int)"/>
	/// <see name="GetVelocityX(int)"/>
	/// <see name="GetVelocityY(int)"/>
	/// <see name="GetDirection(int)"/>
	/// <see name="GetTotalMajorDirection(int)"/>
	/// <see name="GetDeltaMajorDirection(int)"/>
	/// <see name="IsLongPress(int)"/>
	/// <see name="IsLongTap(int)"/>
	/// <see name="GetFingerId(int)"/>
	/// <see name="GetDeltaPosition(int)"/>
	/// <see name="GetDeltaTime(int)"/>
	/// <see name="GetCurrentTimestamp(int)"/>
	/// <see name="ResetGestureData(int)"/>
	public bool IsValidActiveDataIndex(int activeDataIndex) {
		// Indices are positions in the active list, not finger ids; GetFingerId maps one to the
		// other.
		return (0 <= activeDataIndex && activeDataIndex < m_numActiveIndices);
	}

	/// <summary>
	/// Gets the gesture type of the gesture data.
	/// </summary>
	/// <returns>The gesture type.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public GestureType GetGestureType(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetGestureType");
			return GestureType.None;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_gestureType;
	}

	/// <summary>
	/// Determines whether the gesture data is of the specified gesture type.
	/// </summary>
	/// <returns><c>true</c> if the active data index is of gesture type; otherwise, <c>false</c>.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	/// <param name="type">The gesture type to check against.</param>
	public bool IsOfGestureType(int activeDataIndex, GestureType type) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::IsOfGestureType");
			return false;
		}
		// The test is a bitwise AND, so type may combine several flags and any overlap returns
		// true.
		return (GestureType.None != (m_fingerData[m_activeDataIndices[activeDataIndex]].m_gestureType & type));
	}

	/// <summary>
	/// Gets the count of press gestures.
	/// </summary>
	/// <value>
	/// The number of press gestures.
	/// </value>
	public int PressCount { get { return m_gestureCheckList[GESTURE_CHK_IDX_PRESS]; } }

	/// <summary>
	/// Gets the count of tap gestures.
	/// </summary>
	/// <value>
	/// The number of tap gestures.
	/// </value>
	public int TapCount { get { return m_gestureCheckList[GESTURE_CHK_IDX_TAP]; } }

	/// <summary>
	/// Gets the count of drag gestures.
	/// </summary>
	/// <value>
	/// The number of drag gestures.
	/// </value>
	public int DragCount { get { return m_gestureCheckList[GESTURE_CHK_IDX_DRAG]; } }

	/// <summary>
	/// Gets the count of drag-ended gestures.
	/// </summary>
	/// <value>
	/// The number of drag-ended gestures.
	/// </value>
	public int DragEndedCount { get { return m_gestureCheckList[GESTURE_CHK_IDX_DRAGENDED]; } }

	/// <summary>
	/// Gets the count of flick gestures.
	/// </summary>
	/// <value>
	/// The number of flick gestures.
	/// </value>
	public int FlickCount { get { return m_gestureCheckList[GESTURE_CHK_IDX_FLICK]; } }

	/// <summary>
	/// Get the count of gestures of the specified types.
	/// </summary>
	/// <returns>The count of gestures of the specified type.</returns>
	/// <param name="type">The gesture type.</param>
	public int GetGestureCountByTypes(GestureType type) {
		int counter = 0;
		for(int idx = 0; idx < m_numActiveIndices; ++idx) {
			// A bitwise match: passing combined flags counts every gesture that has any of them.
			if(GestureType.None != (type & m_fingerData[m_activeDataIndices[idx]].m_gestureType)) {
				++counter;
			}
		}
		return counter;
	}

	/// <summary>
	/// Gets the first gesture active data index of the specified types
	/// </summary>
	/// <returns>The index for first gesture of types.</returns>
	/// <param name="type">The gesture type.</param>
	public int GetIndexForFirstGestureOfTypes(GestureType type) {
		for(int idx = 0; idx < m_numActiveIndices; ++idx) {
			if(GestureType.None != (type & m_fingerData[m_activeDataIndices[idx]].m_gestureType)) {
				return idx;
			}
		}
		// NPOS (-1) is returned when nothing matches; pass it to the getters and they log an
		// error.
		return NPOS;
	}

	/// <summary>
	/// Gets the touch position associated with the active data index.
	/// This is the position associated with an ongoing gesture for this data.
	/// There is only 1 position associated with each frame of each finger down.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	/// <see name="GetStartPosition(int)"/>
	public Vector2 GetPosition(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetPosition");
			return Vector2.zero;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_currentPos;
	}

	/// <summary>
	/// Gets the starting touch position associated with the active data index.
	/// This is the position of where the finger was first initially placed down on an ongoing gesture for this data.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	/// <see cref="GetPosition(int)"/>
	public Vector2 GetStartPosition(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetStartPosition");
			return Vector2.zero;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_beginPos;
	}

	/// <summary>
	/// Gets the delta distance associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and previous frames.
	/// </summary>
	/// <returns>The delta distance.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetDeltaDistance(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaDistance");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaDist;
	}

	/// <summary>
	/// Gets the total distance associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and start frames.
	/// </summary>
	/// <returns>The total distance.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetTotalDistance(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetTotalDistance");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDist;
	}

	/// <summary>
	/// Gets the delta distance in x-direction (horizontal) associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and previous frames.
	/// </summary>
	/// <returns>The delta distance in x-direction (horizontal).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetDeltaDistanceX(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaDistanceX");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaDistX;
	}

	/// <summary>
	/// Gets the total distance in x-direction (horizontal) associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and start frames.
	/// </summary>
	/// <returns>The total distance in x-direction (horizontal).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetTotalDistanceX(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetTotalDistanceX");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistX;
	}

	/// <summary>
	/// Gets the delta distance in y-direction (vertical) associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and previous frames.
	/// </summary>
	/// <returns>The delta distance in y-direction (vertical).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetDeltaDistanceY(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaDistanceY");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaDistY;
	}

	/// <summary>
	/// Gets the total distance in y-direction (vertical) associated with the active data index.
	/// This is a quantity associated with an ongoing gesture for this data.
	/// This is the difference in distance between the positions of the current and start frames.
	/// </summary>
	/// <returns>The total distance in y-direction (vertical).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetTotalDistanceY(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetTotalDistanceY");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistY;
	}

	/// <summary>
	/// Gets the velocity associated with the active data index.
	/// </summary>
	/// <returns>The velocity.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetVelocity(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetVelocity");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_velocity;
	}

	/// <summary>
	/// Gets the x-direction (horizontal) velocity associated with the active data index.
	/// </summary>
	/// <returns>The velocity in x-direction (horizontal).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetVelocityX(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetVelocityX");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_velocityX;
	}

	/// <summary>
	/// Gets the y-direction (vertical) velocity associated with the active data index.
	/// </summary>
	/// <returns>The velocity in y-direction (vertical).</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetVelocityY(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetVelocityY");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_velocityY;
	}

	/// <summary>
	/// Get the full direction associated with the active data index. This is similar to position.
	/// </summary>
	/// <returns>The direction associated with the active data index.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public Vector2 GetDirection(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDirection");
			return Vector2.zero;
		}
		// This is the offset from the start position, not a normalised direction; its length
		// equals the total distance.
		float x = m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistX;
		float y = m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistY;
		return (new Vector2(x, y));
	}

	/// <summary>
	/// Gets the total major direction associated with the active data index.
	/// </summary>
	/// <returns>The total major direction.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public GestureMajorDirection GetTotalMajorDirection(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetTotalMajorDirection");
			return GestureMajorDirection.None;
		}
		float x = m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistX;
		float y = m_fingerData[m_activeDataIndices[activeDataIndex]].m_totalDistY;
		// Ties go to the horizontal axis, and a zero offset falls through to Left. For example,
		// (3, 3) gives Right and (0, 0) gives Left.
		if (0 < y) { // above or above-left
			if (0 < x) { // above-right
				if (y > x) { // up
					return GestureMajorDirection.Up;
				} else { // right
					return GestureMajorDirection.Right;
				}
			} else { // above-left
				if(y > -x) { // up
					return GestureMajorDirection.Up;
				} else { // left
					return GestureMajorDirection.Left;
				}
			}
		} else { // below or below-left
			if (0 < x) { // below-right
				if (-y > x) { // down
					return GestureMajorDirection.Down;
				} else { // right
					return GestureMajorDirection.Right;
				}
			} else { // below-left
				if (-y > -x) { // down
					return GestureMajorDirection.Down;
				} else { // left
					return GestureMajorDirection.Left;
				}
			}
		}
	}

	/// <summary>
	/// Gets the delta major direction associated with the active data index.
	/// </summary>
	/// <returns>The delta major direction.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public GestureMajorDirection GetDeltaMajorDirection(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaMajorDirection");
			return GestureMajorDirection.None;
		}
		float x = m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaDistX;
		float y = m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaDistY;
		// Same classification as the total direction but on the last frame's delta; when the
		// finger is still this reports Left.
		if (0 < y) { // above or above-left
			if (0 < x) { // above-right
				if (y > x) { // up
					return GestureMajorDirection.Up;
				} else { // right
					return GestureMajorDirection.Right;
				}
			} else { // above-left
				if(y > -x) { // up
					return GestureMajorDirection.Up;
				} else { // left
					return GestureMajorDirection.Left;
				}
			}
		} else { // below or below-left
			if (0 < x) { // below-right
				if (-y > x) { // down
					return GestureMajorDirection.Down;
				} else { // right
					return GestureMajorDirection.Right;
				}
			} else { // below-left
				if (-y > -x) { // down
					return GestureMajorDirection.Down;
				} else { // left
					return GestureMajorDirection.Left;
				}
			}
		}
	}

	/// <summary>
	/// Gets the fingerId for the gesture data.
	/// </summary>
	/// <returns>The finger id.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public int GetFingerId(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetFingerId");
			return GestureManager.NPOS;
		}
		// The stored value is the finger id, because m_activeDataIndices holds finger ids.
		return m_activeDataIndices[activeDataIndex];
	}

	/// <summary>
	/// <c>true</c> if this gesture data is a long press; otherwise, <c>false</c>.
	/// </summary>
	/// <param name="activeDataIndex">An active data index.</param>
	public bool IsLongPress(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::IsLongPress");
			return false;
		}
		// by definition, a long press is an extended duration press w/o dragging
		return (GestureType.Press == m_fingerData[m_activeDataIndices[activeDataIndex]].m_gestureType)
			&& IsLongPressOrTap(activeDataIndex);
	}

	/// <summary>
	/// <c>true</c> if this gesture data is a long tap; otherwise, <c>false</c>.
	/// </summary>
	/// <param name="activeDataIndex">An active data index.</param>
	public bool IsLongTap(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::IsLongTap");
			return false;
		}
		// by definition, a long tap is an extended duration tap
		return (GestureType.Tap == m_fingerData[m_activeDataIndices[activeDataIndex]].m_gestureType) && IsLongPressOrTap(activeDataIndex);
	}

	/// <summary>
	/// <c>true</c> if this gesture data is a long press or tap; otherwise, <c>false</c>.
	/// </summary>
	/// <param name="activeDataIndex">An active data index.</param>
	private bool IsLongPressOrTap(int activeDataIndex) {
		// For example, with the 0.8 s threshold, held from 1.0 s to 1.8 s is not long, but held to
		// 1.81 s is.
		return (m_fingerData[m_activeDataIndices[activeDataIndex]].m_currentTimestamp - m_fingerData[m_activeDataIndices[activeDataIndex]].m_beginTimestamp > m_longPressThreshold);
	}

	/// <summary>
	/// Gets the delta position for gesture data.
	/// This is the difference between the position of the current and previous frames.
	/// This method is useful for generating deltas that an interested MonoBehaviour can use.
	/// </summary>
	/// <returns>The delta position.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public Vector2 GetDeltaPosition(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaPosition");
			return Vector2.zero;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaPos;
	}

	/// <summary>
	/// Gets the delta time for this gesture data.
	/// This is the difference in time between the previous and this frame.
	/// This is useful to be aligned with the deltas or reset methods.
	/// </summary>
	/// <returns>The delta time.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetDeltaTime(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetDeltaTime");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_deltaTime;
	}

	/// <summary>
	/// Gets the current timestamp associated with gesture data.
	/// </summary>
	/// <returns>The current timestamp.</returns>
	/// <param name="activeDataIndex">An active data index.</param>
	public float GetCurrentTimestamp(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::GetCurrentTimestamp");
			return 0.0f;
		}
		return m_fingerData[m_activeDataIndices[activeDataIndex]].m_currentTimestamp;
	}
	#endregion Properties

	#region Methods
	/// <summary>
	/// Resets the gesture data at activeDataIndex. This is useful when an event handler chain
	/// includes more execution paths than there are fingers sensed which can occur in a
	/// MonoBehaviour's Update method where the method can be called multiple times in one frame.
	/// This method can be called (starting from the 2nd iteration in a frame) to reinitialize
	/// data so that Update can be called for different logic branches with the same gesture data
	/// but with a new different timestamp for the differences. This is a hack.
	/// </summary>
	/// <param name="activeDataIndex">An active data index.</param>
	public void ResetGestureData(int activeDataIndex) {
		if(!IsValidActiveDataIndex(activeDataIndex)) {
			Debug.LogError("Invalid activeDataIndex in GestureManager::ResetGestureData");
			return;
		}

		// first, start from where we left off
		int fingerId = GetFingerId(activeDataIndex);
		Vector2 curPos = GetPosition(activeDataIndex);
		// The old delta time is reused, so velocity stays on the scale of the last frame.
		float deltaTime = GetDeltaTime(activeDataIndex);
		// Re-beginning with a non-zero deltaPos keeps the last delta, which SetCurrentFrameData
		// uses for distances and velocity.
		Vector2 deltaPos = GetDeltaPosition(activeDataIndex);

		// next, end the gesture at the current time
		SetEndedFrameData(fingerId, Time.time, deltaTime, curPos, deltaPos);
		// finally, set up the gesture again, starting at the same time
									// as that ended gesture
		SetBeginFrameData(fingerId, Time.time, deltaTime, curPos, deltaPos);
	}

	/// <summary>
	/// A static utils methrod to convert an inches measure to pixels.
	/// If the DPI is 0, then it returns inches * 72.
	/// </summary>
	/// <returns>The inches as pixels.</returns>
	/// <param name="inches">The measure in inches to be converted.</param>
	public static float InchesToPixels(float inches) {
		// A DPI of 0 means the platform could not report it, so 72 is used. For example, 0.19 in
		// is 13.68 px at that fallback and about 61.9 px at 326 DPI.
		if(0.0f == Screen.dpi) {
			return inches * 72.0f;
		} else {
			return inches * Screen.dpi;
		}
	}

	/// <summary>
	/// A static utils methrod to convert a pixels measure to inches.
	/// If the DPI is 0, then it returns pixels / 72.
	/// </summary>
	/// <returns>The pixels as inches.</returns>
	/// <param name="pixels">The measure in pixels to be converted.</param>
	public static float PixelsToInches(float pixels) {
		// This is the inverse of InchesToPixels, with the same 72 DPI fallback when the DPI is
		// unknown.
		if(0.0f == Screen.dpi) {
			return pixels / 72.0f;
		} else {
			return pixels / Screen.dpi;
		}
	}

	/// <summary>
	/// Reset finger checklist and active indices for a new frame.
	/// </summary>
	private void ResetFingerChecklistAndActiveIndices() {
		// Relies on both arrays having length m_maxTouches from Awake.
		for(int idx = 0; idx < m_maxTouches; ++idx) {
			m_fingerCheckList[idx] = false;
			m_activeDataIndices[idx] = GestureManager.NPOS;
		}
		m_numActiveIndices = 0;
	}

	/// <summary>
	/// Resets the gesture checklist for a new frame.
	/// </summary>
	private void ResetGestureChecklist() {
		// Clears the counters so the *Count properties reflect only the current frame.
		for(int idx = 0; idx < GESTURE_CHK_COUNT; ++idx) {
			m_gestureCheckList[idx] = 0;
		}
	}

	/// <summary>
	/// Sets the begin frame data.
	/// </summary>
	/// <param name="fingerId">A finger id.</param>
	/// <param name="time">The timestamp.</param>
	/// <param name="deltaTime">The elapsed time since the last touch of the finger.</param>
	/// <param name="pos">The position where the finger was placed down.</param>
	/// <param name="deltaPos">delta position</param>
	private void SetBeginFrameData(int fingerId, float time, float deltaTime, Vector2 pos, Vector2 deltaPos) {
		// safety check
		if (fingerId >= m_maxTouches) {
			return;
		}

		// perform the necessary augmentations
		m_fingerData[fingerId].m_beginTimestamp = time;
		// The start position may later be moved by SetCurrentFrameData when the finger first
		// exceeds the tap distance.
		m_fingerData[fingerId].m_beginPos = pos;

		// Uncertain tells SetCurrentFrameData that no drag has begun yet, and tells
		// SetEndedFrameData that the finger has not been updated since it went down.
		m_fingerData[fingerId].m_gestureType = GestureType.Uncertain; // all gestures begin as uncertain

		// these are required in case SetCurrentFrameData will not set them
		m_fingerData[fingerId].m_currentPos = pos;
		m_fingerData[fingerId].m_currentTimestamp = time;

		// update the current frame, which sets the current Begin* values
		SetCurrentFrameData(fingerId, time, deltaTime, pos, deltaPos);
	}

	/// <summary>
	/// Sets the end frame data.
	/// </summary>
	/// <param name="fingerId">A finger id.</param>
	/// <param name="time">The timestamp.</param>
	/// <param name="deltaTime">The elapsed time since the last touch of the finger.</param>
	/// <param name="pos">The position where the finger was placed up.</param>
	/// <param name="deltaPos">delta position</param>
	private void SetEndedFrameData(int fingerId, float time, float deltaTime, Vector2 pos, Vector2 deltaPos) {
		// safety check
		if (fingerId >= m_maxTouches) {
			return;
		}

		// if the finger never even moved a drag gesture, then set its end position as it only set press
		if (GestureType.Uncertain == m_fingerData[fingerId].m_gestureType) {
			// The finger is still Uncertain only if it went down and up without an update in
			// between, so the distances are computed here before classifying.
			SetCurrentFrameData(fingerId, time, deltaTime, pos, deltaPos);
		}

		// perform the necessary augmentations
		if (m_fingerData[fingerId].m_totalDist < m_tapDistPx) {
			// A release within the tap distance is always a Tap, however long it was held;
			// IsLongTap separates out the long ones.
			m_fingerData[fingerId].m_gestureType = GestureType.Tap;
			++m_gestureCheckList[GESTURE_CHK_IDX_TAP];
		} else {
			// The flick test uses the velocity of the final frame, so a fast drag that stops
			// before release ends as DragEnded.
			if (m_fingerData[fingerId].m_velocity >= m_flickVelocityPxPerSec) {
				m_fingerData[fingerId].m_gestureType = GestureType.Flick;
				++m_gestureCheckList[GESTURE_CHK_IDX_FLICK];
			} else { // this is a drag ended, not a drag or flick per se
				m_fingerData[fingerId].m_gestureType = GestureType.DragEnded;
				++m_gestureCheckList[GESTURE_CHK_IDX_DRAGENDED];
			}
		}
	}

	/// <summary>
	/// Sets the current frame data.
	/// </summary>
	/// <param name="fingerId">A finger id.</param>
	/// <param name="time">The timestamp.</param>
	/// <param name="deltaTime">The elapsed time since the last touch of the finger.</param>
	/// <param name="pos">The last known position for the finger.</param>
	/// <param name="deltaPos">delta position</param>
	private void SetCurrentFrameData(int fingerId, float time, float deltaTime, Vector2 pos, Vector2 deltaPos) {
		// safety check
		if (fingerId >= m_maxTouches) {
			return;
		}

		// perform the necessary augmentations
		m_fingerData[fingerId].m_currentTimestamp = time;
		m_fingerData[fingerId].m_deltaTime = deltaTime;
		m_fingerData[fingerId].m_currentPos = pos;
		m_fingerData[fingerId].m_deltaPos = deltaPos;

		// compute deltas and velocities that depend on frame calculated fields
		Vector2 deltaPositions = m_fingerData[fingerId].m_deltaPos;
		m_fingerData[fingerId].m_deltaDistX = deltaPositions.x;
		m_fingerData[fingerId].m_deltaDistY = deltaPositions.y;
		m_fingerData[fingerId].m_deltaDist = deltaPositions.magnitude;
		// Measured from the begin position, which is stable until the first time the drag
		// threshold is crossed.
		Vector2 totalPositions = m_fingerData[fingerId].m_currentPos - m_fingerData[fingerId].m_beginPos;
		m_fingerData[fingerId].m_totalDistX = totalPositions.x;
		m_fingerData[fingerId].m_totalDistY = totalPositions.y;
		m_fingerData[fingerId].m_totalDist = totalPositions.magnitude;
		float deltaFingerDownTime = m_fingerData[fingerId].m_deltaTime;
		// Pixels per second over the last frame only. For example, a 10 px move in a frame of
		// 0.016 s gives 625 px/s.
		m_fingerData[fingerId].m_velocity = m_fingerData[fingerId].m_deltaDist / deltaFingerDownTime;
		m_fingerData[fingerId].m_velocityX = m_fingerData[fingerId].m_deltaDistX / deltaFingerDownTime;
		m_fingerData[fingerId].m_velocityY = m_fingerData[fingerId].m_deltaDistY / deltaFingerDownTime;

		// set the gesture type and index
		if (m_fingerData[fingerId].m_totalDist > m_tapDistPx) {
			// This runs once, on the first frame past the tap distance. It moves the start back so
			// the drag begins at the previous frame's position rather than at the press point.
			if(m_fingerData[fingerId].m_gestureType <= GestureType.Press) {
				// fix the beginning positions as this qualifies as a gesture that the user sees as a drag (e.g. a soft swipe)
				m_fingerData[fingerId].m_beginPos = m_fingerData[fingerId].m_currentPos - m_fingerData[fingerId].m_deltaPos;
				// After that move, the total equals the last frame's delta. For example, a start
				// at (0,0), then (5,0), then (20,0) gives a new start of (5,0) and a total of 15.
				m_fingerData[fingerId].m_totalDistX = m_fingerData[fingerId].m_deltaDistX;
				m_fingerData[fingerId].m_totalDistY = m_fingerData[fingerId].m_deltaDistY;
				m_fingerData[fingerId].m_totalDist = m_fingerData[fingerId].m_deltaDist;
			}
			// Once a drag, the finger stays Drag each frame even if it returns within the tap
			// distance, because the test uses distance only.
			m_fingerData[fingerId].m_gestureType = GestureType.Drag;
			++m_gestureCheckList[GESTURE_CHK_IDX_DRAG];
		} else {
			// A stationary or barely moving finger is Press each frame until it either drags or is
			// released.
			m_fingerData[fingerId].m_gestureType = GestureType.Press;
			++m_gestureCheckList[GESTURE_CHK_IDX_PRESS];
		}
	}

	/// <summary>
	/// Sets the gesture data's gesture type.
	/// </summary>
	/// <param name="fingerId">A finger id.</param>
	/// <param name="gestureType">Gesture type.</param>
	private void SetGestureType(int fingerId, GestureType gestureType) {
		// There is no bounds check; callers pass ids below m_maxTouches.
		m_fingerData[fingerId].m_gestureType = gestureType;
	}

	/// <summary>
	/// Update all additional gesture interpreters that are registered.
	/// </summary>
	private void UpdateAllAdditionalGestureInterpreters() {
		foreach(IAdditionalGestureInterpreter interpreter in m_additionalInterpreters) {
			// Runs after classification, so interpreters see this frame's gestures and counts.
			interpreter.Interpret();
		}
	}
	#endregion Methods

	#region MonoBehaviour members
	/// <summary>
	/// MonoBehaviour.Awake method: Performs a one-time allocation of space used for computations.
	/// </summary>
	private void Awake () {
		// the singleton instance construct
		if(null == m_instance) {
			// The first Awake wins; later instances only log and keep running their own state.
			m_instance = this;
		} else {
			if(this != m_instance) {
				Debug.LogError("There are multiple GestureManager scripts in the scene. Please make sure that there is only one.");
			}
		}

		// update unchangeable walkthrough fields
		m_tapDistPx = GestureManager.InchesToPixels(m_tapDistInches);
		m_flickVelocityPxPerSec = GestureManager.InchesToPixels(m_flickVelocityInchesPerSec);

		// Every per-finger array shares m_maxTouches as its length, which the reset loop and the
		// id checks assume.
		m_fingerData = new FingerData[m_maxTouches]; // allocate anew, fingerData
		m_fingerCheckList = new bool[m_maxTouches]; // allocate anew, internal data
		m_gestureCheckList = new int[GESTURE_CHK_COUNT]; // allocate anew, internal data
		m_activeDataIndices = new int[m_maxTouches]; // allocate anew, active data
		m_numActiveIndices = 0;

		// initialize some default values for necessary fields
		for(int idx = 0; idx < m_maxTouches; ++idx) { // set no gesture for everything
			// Starting as None keeps unused finger slots out of HasGesture and the type queries.
			m_fingerData[idx].m_gestureType = GestureType.None;
		}
	}

	/// <summary>
	/// MonoBehaviour.Update method: Implements all the gesture recognition logic.
	/// </summary>
	private void Update () {
		// Reset for the next frame the the eligible fingers and gestures
		ResetFingerChecklistAndActiveIndices();
		// Both resets must come before input handling, or counts and active indices would carry
		// over from the previous frame.
		ResetGestureChecklist();

		#region Unity messages and opportunistic gestures on Touch API
		// In Unity Editor the mouse is 0 = left button, 1 = middle button and 2 = right button. 
		if(Input.GetMouseButtonDown(0)) {
			// The mouse is mapped to finger id 0 and adds exactly one active entry.
			m_fingerCheckList[0] = true;
			// The index is appended before the Set* calls, because GetPosition(0) only accepts
			// active indices below m_numActiveIndices.
			m_activeDataIndices[m_numActiveIndices++] = 0;
			SetBeginFrameData(0, Time.time, Time.deltaTime, Input.mousePosition, Vector2.zero);
		} else if(Input.GetMouseButtonUp(0)) {
			m_fingerCheckList[0] = true;
			m_activeDataIndices[m_numActiveIndices++] = 0;
			// The delta is taken against the previous stored position, which still holds last
			// frame's value before SetEndedFrameData writes the new one.
			SetEndedFrameData(0, Time.time, Time.deltaTime, Input.mousePosition, (Vector2)Input.mousePosition - GetPosition(0));
		} else if(Input.GetMouseButton(0)) {
			m_fingerCheckList[0] = true;
			m_activeDataIndices[m_numActiveIndices++] = 0;
			SetCurrentFrameData(0, Time.time, Time.deltaTime, Input.mousePosition, (Vector2)Input.mousePosition - GetPosition(0));
		} else {
			// With no button activity, finger 0 drops to None even though the loop below would do
			// the same.
			SetGestureType(0, GestureType.None);
		}
		#endregion Unity messages and opportunistic gestures on Touch API

		// For each finger data not visible, "stop". There are no gestures "in progress".
		// Check in the current or last frames existence of a finger down position.
		for(int fingerId = 0; fingerId < m_fingerCheckList.Length; ++fingerId) {
			// Any finger not marked this frame is forced to None, so Tap, Flick and DragEnded last
			// exactly one frame.
			if(!m_fingerCheckList[fingerId]) {
				// this finger is not in an interesting phase; anything else is judged as neutral in this case... to "end" it.
				SetGestureType(fingerId, GestureType.None);
			}
		}

		// update all additional gesture interpreters
		UpdateAllAdditionalGestureInterpreters();
	}
	#endregion MonoBehaviour members
}
}
