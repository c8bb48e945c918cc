///////////////////////////////////////////////////////////////////////////////
namespace Gestures
{
/// <summary>
/// Interprets further gestures from the GestureManager's data; called after each frame's classification.
/// </summary>
public interface IAdditionalGestureInterpreter
{
	void Interpret();
}
}
