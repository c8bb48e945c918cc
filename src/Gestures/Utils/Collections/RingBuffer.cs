///////////////////////////////////////////////////////////////////////////////
namespace Gestures.Utils.Collections
{
/// <summary>
/// A fixed number of slots addressed by an ever-growing index that wraps around the capacity.
/// MinIndex and MaxIndex are the oldest and the newest index still held.
/// </summary>
public class RingBuffer<T>
{
	private readonly T[] m_data;
	private int m_maxIndex = -1;

	public RingBuffer(int capacity) { m_data = new T[capacity]; }

	public int Capacity { get { return m_data.Length; } }

	public int MaxIndex { get { return m_maxIndex; } }

	public int MinIndex { get { return System.Math.Max(0, m_maxIndex - m_data.Length + 1); } }

	public T this[int index]
	{
		get { return m_data[index % m_data.Length]; }
		set
		{
			m_data[index % m_data.Length] = value;
			if (index > m_maxIndex) m_maxIndex = index;
		}
	}
}
}
