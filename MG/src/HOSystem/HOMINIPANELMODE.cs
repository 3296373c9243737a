namespace HOSystem
{
    /// <summary>
    /// What the mini task panel shows now; NULL before anything was loaded.
    /// </summary>
    public enum HOMINIPANELMODE
    {
        NULL,
        TASKMODE,
        ITEMMODE,
        TEXTMODE
    }
}
