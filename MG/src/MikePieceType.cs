/// <summary>
/// Shape of a piece in Mike's puzzle; values are set on the pieces and slots.
/// </summary>
public enum MikePieceType
{
}
