/*
 * Plain data holder for element state values and a current stick index.
 */
namespace Interacitve.Breackingng
{
    public class InteractiveBreackingState
    {
        public int[] ElementStates;
        public int CurrentStickIndex;
    }
}
