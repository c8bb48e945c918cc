using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// An advanced drag gesture interpreter.
/// </summary>
public class AdvancedDragGestureInterpreter : MonoBehaviour {

	#region MonoBehaviour members

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
	
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
	
	}
	#endregion MonoBehaviour members
}
}
