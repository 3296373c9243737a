namespace HOSystem
{
    /// <summary>
    /// How a mark is resolved: CLICK-like types by their "ClickZone" object, DRAGDROP by its
    /// "DropItem" and "DropZone" objects. Serialized by value, so DEFAULT stays first.
    /// </summary>
    public enum HOMARKTYPE
    {
        DEFAULT,
        CLICK,
        DRAGDROP,
        CLICKZONE,
        CLICKZONE_WITH_FEEDBACK,
        INTERACTIVE,
        TAPONLY
    }
}
