/// <summary>
/// Names of the game's separate inventories (one per playable character in projects that switch
/// characters). This game keeps a single inventory, so there is none to name and the current
/// inventory name stays empty.
/// </summary>
public enum InventoriesNames
{
}
