/// <summary>
/// Kind of a ghost-fight piece; pieces match with their own kind and fill the bar of that kind.
/// Values are set on the piece prefabs and panel rows.
/// </summary>
public enum PieceType
{
}
