/*
 * Animates a sprite sheet by moving the renderer material's texture offset. Start builds the list
 * of tile offsets in the chosen order, optionally reversed, and records the start time. Update
 * turns elapsed time into a frame index and applies that tile's offset, either looping with
 * optional pause frames or holding the last tile.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class TiledSpriteAnimator : MonoBehaviour {
	public float m_fps = 1.0f;
	public int m_horizontalTiles = 4;
	public int m_verticalTiles = 4;
	public TiledSpritesOrder m_tilesOrder;
	public bool m_loop;
	public bool m_reverse;
	public int m_pauseBetweenLoops = 0;
	public bool m_disableInPauseBetweenLoops;

	private float m_secondsPerFrame;
	private float m_startTime;
	private int m_countPlusPause;
	private readonly List<Vector2> m_offsets = new List<Vector2>();

	private void Start()
	{
		m_secondsPerFrame = 1.0f / m_fps;

		float horizontalTileSize = 1f / m_horizontalTiles;
		float verticalTileSize = 1f / m_verticalTiles;

		switch (m_tilesOrder)
		{
			case TiledSpritesOrder.BottomLeftToTopRightRowWise:
				for (int r = 0; r < m_verticalTiles; r++)
				{
					for (int c = 0; c < m_horizontalTiles; c++)
					{
						// For example, with 4×4 tiles, entry 5 is row 1, column 1, at offset
						// (0.25, 0.25).
						m_offsets.Add(new Vector2(horizontalTileSize * c, verticalTileSize * r));
					}
				}
				break;
			
			case TiledSpritesOrder.TopLeftToBottomRightRowWise:
				for (int r = m_verticalTiles - 1; r >= 0; r--)
				{
					for (int c = 0; c < m_horizontalTiles; c++)
					{
						m_offsets.Add(new Vector2(horizontalTileSize * c, verticalTileSize * r));
					}
				}
				break;
		}

		if (m_reverse)
		{
			m_offsets.Reverse();
		}

		m_countPlusPause = m_offsets.Count + m_pauseBetweenLoops;
		// The pause frames end each cycle, so the first cycle begins right away on the first tile.
		SetAnimationStartTime(Time.time);
	}

	private void Update()
	{
		GetComponent<Renderer>().material.mainTextureOffset = GetCurrentOffset();
	}

	public void SetAnimationStartTime(float time)
	{
		m_startTime = time;
	}

	private int GetFrame()
	{
		float elapsed = Time.time - m_startTime;
		return (int)(elapsed / m_secondsPerFrame);
	}
	
	public Vector2 GetCurrentOffset()
	{
		// An empty list, from an order with no case above or from zero tiles, falls back to an
		// offset of zero.
		if (m_offsets.Count == 0)
		{
			return Vector2.zero;
		}

		int frame = GetFrame();

		if (m_loop)
		{
			// Takes the frame modulo the cycle length; for example, 16 tiles with a 4-frame pause
			// at frame 37 gives 37 − 2 × 20 = 17, a pause frame that shows the last tile.
			frame -= (frame / m_countPlusPause) * m_countPlusPause;
			if (frame >= m_offsets.Count)
			{
				if (m_disableInPauseBetweenLoops)
				{
					GetComponent<Renderer>().enabled = false;
				}

				return m_offsets[m_offsets.Count - 1];
			}

			if (m_disableInPauseBetweenLoops)
			{
				GetComponent<Renderer>().enabled = true;
			}

			return m_offsets[frame];
		}

		if (frame >= m_offsets.Count)
		{
			return m_offsets[m_offsets.Count - 1];
		}

		return m_offsets[frame];
	}
}
