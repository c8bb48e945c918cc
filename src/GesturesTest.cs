/*
 * Each frame polls the GestureManager singleton and two gesture interpreters assigned in the
 * Inspector. For the manager it builds a description of every active gesture, prefixing "Long "
 * for long presses and taps; it logs each double tap with timestamp and position, and the full
 * pinch state when a pinch is present.
 */
using System.Text;

using UnityEngine;

public class GesturesTest : MonoBehaviour
{
	
	#region Public data
	
	public Gestures.DoubleTapGestureInterpreter m_dtgi;

	public Gestures.PinchGestureInterpreter m_pgi;
	
	#endregion
	#region MonoBehaviour implementation
	
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		var gman = Gestures.GestureManager.Instance;
		if (gman.HasGestures)
		{
			StringBuilder sb = new StringBuilder("Has the following gestures: \n");
			for (int i = 0; i < gman.GesturesCount; ++i)
			{
				sb.Append("   o) ");
				// Gestures are addressed by index 0 to GesturesCount - 1, and both checks take
				// that index.
				if (gman.IsLongPress(i) || gman.IsLongTap(i))
				{
					sb.Append("Long ");
				}
				sb.Append(gman.GetGestureType(i));
			}
			
			if (gman.PressCount < gman.GesturesCount) { }
		}
		
		if (m_dtgi.HasGesture)
		{
			StringBuilder sb = new StringBuilder("Has double tap! \n");
			for (int i = 0; i < m_dtgi.DoubleTapCount; ++i)
			{
				// One line per double tap, e.g. entry 0 with timestamp 1.5 appears as #0:
				// timestamp[1.500].
				sb.AppendFormat("    #{0}: timestamp[{1:0.000}], position[{2:0.000}]", i, m_dtgi.GetTimestamp(i), m_dtgi.GetPosition(i));
			}
			Debug.Log(sb.ToString());
		}
		
		if(m_pgi.HasGesture)
		{
			Debug.Log(
				string.Format(
					"Has a pinch! " + "\n" + "state[{0}], scale[{1:0.00}], origin[{2:0.00}], pos[{3:0.00}], #touches@start[{4}], #touchesNow[{5}]",
					m_pgi.PinchState, m_pgi.PinchScale, m_pgi.PinchOrigin, m_pgi.PinchPosition, m_pgi.TouchesCountAtStart, m_pgi.TouchesCountNow
					));
		}
	}
	
	#endregion
}
