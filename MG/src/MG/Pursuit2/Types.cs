/*
 * Four kinds with Default first, so an unset value reads as Default.
 */
namespace MG.Pursuit2
{
    public enum Types
    {
        Default,
        Inactive,
        Hole,
        Enemy
    }
}
