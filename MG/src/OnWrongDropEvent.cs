public class OnWrongDropEvent : ActionList
{
    /// <summary>
    /// Считается что пычается положить итем над другим итемом, ну или просто просто вбливизи друг друга, когда работает нужно обработать так же перетаскивание при открытом диалоге
    /// </summary>
	[UnityEngine.SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_isInZone")] private bool _isInZoneOrDialogue;
    /// <summary>
    /// Set in the inspector to flag a drop that lands near or over another item, or a drag made
    /// while a dialogue is open.
    /// </summary>
    [UnityEngine.SerializeField] private InventoryObjectData _wrongInvObj;
    public bool IsInZoneOrDialogue => _isInZoneOrDialogue;
    public InventoryObjectData WrongInvObj => _wrongInvObj;
}
