/// <summary>
/// Kind of inventory item data: DEFAULT is the unset value; SIMPLE items have one icon, COMPLEX
/// items several parts shown together, MULTI items several icons collected one by one.
/// </summary>
public enum INVENTORYITEMTYPE
{
    DEFAULT,
    SIMPLE,
    COMPLEX,
    MULTI
}
