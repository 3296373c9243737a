namespace HOSystem
{
    /// <summary>
    /// How a hidden-object scene ends: with the win dialog (Standart, also named WithDialogWindow)
    /// or straight to its OK outcome.
    /// </summary>
    public enum HOWINTYPE
    {
        Standart,
        WithDialogWindow = Standart,
        WithoutDialogWindow
    }
}
