namespace HOSystem
{
    /// <summary>
    /// How a mark is resolved: a click mark (stages name it DEFAULT, CLICK, CLICKZONE,
    /// CLICKZONE_WITH_FEEDBACK, INTERACTIVE or TAPONLY; one value) by its "ClickZone" object,
    /// DRAGDROP by its "DropItem" and "DropZone" objects. Serialized by value, so DEFAULT stays first.
    /// </summary>
    public enum HOMARKTYPE
    {
        DEFAULT,
        CLICK = DEFAULT,
        DRAGDROP,
        CLICKZONE = DEFAULT,
        CLICKZONE_WITH_FEEDBACK = DEFAULT,
        INTERACTIVE = DEFAULT,
        TAPONLY = DEFAULT
    }
}
