/*
 * Serialized progress for the shooting puzzle: one 0/1 hit flag per area.
 */
namespace Interactive.Shooting
{
public class InteractiveShootingState
{
    public int[] AreasState;
}
}
