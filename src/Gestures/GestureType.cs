///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// Gesture types as bit flags, ordered so that None &lt; Uncertain &lt; every recognized type.
/// </summary>
[System.Flags]
public enum GestureType
{
	None = 0,
	Uncertain = 1,
	Press = 2,
	Tap = 4,
	Drag = 8,
	DragEnded = 16,
	Flick = 32
}

/// <summary>
/// The axis-aligned direction a gesture moved most along.
/// </summary>
public enum GestureMajorDirection
{
	None,
	Up,
	Down,
	Left,
	Right
}
}
