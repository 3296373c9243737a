/// <summary>
/// Kind of inventory item data: SIMPLE items (DEFAULT is another name for them) have one icon,
/// COMPLEX items several parts shown together, MULTI items several icons collected one by one.
/// </summary>
public enum INVENTORYITEMTYPE
{
    SIMPLE,
    DEFAULT = SIMPLE,
    COMPLEX,
    MULTI
}
