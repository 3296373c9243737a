/// <summary>
/// One step of the enchantment's right order: its actions, and whether it only counts under the
/// sun (IsSun) or the moon.
/// </summary>
[System.Serializable]
public class MmgEnchantmentData
{
    public ActionList Actions;
    public bool DependsOnLight;
    public bool IsSun;
}
