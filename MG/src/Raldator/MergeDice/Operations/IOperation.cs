using System.Collections;

namespace Raldator.MergeDice.Operations
{
    /// <summary>
    /// One step of the game cycle, run as a coroutine.
    /// </summary>
    public interface IOperation
    {
        IEnumerator Execute();
    }
}
