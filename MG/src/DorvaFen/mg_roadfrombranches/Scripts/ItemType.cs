/*
 * Item kinds in this microgame: a pick or a patch.
 */
namespace DorvaFen.mg_roadfrombranches.Scripts
{
    public enum ItemType
    {
        Pick,
        Patch
    }
}
