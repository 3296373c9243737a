/*
 * Holds a piece's column index (PieceX) and row index (PieceY) as a serializable pair.
 */
using System;

[Serializable]
public class MgVideoPiecePosition
{
	public int PieceX;
	public int PieceY;
}
