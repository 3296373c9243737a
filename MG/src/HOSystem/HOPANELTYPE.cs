namespace HOSystem
{
    /// <summary>
    /// Which mini panel a mini HO stage fills.
    /// </summary>
    public enum HOPANELTYPE
    {
        MINITASKPANEL,
        MINIITEMPANEL
    }
}
