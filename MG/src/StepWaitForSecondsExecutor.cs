/*
 * Waits Float1 seconds in a coroutine run on the Executor, then completes the step. When Bool is
 * set, the executor also holds the lock for the whole wait and releases it afterwards.
 */
using System.Collections;
using UnityEngine;

public class StepWaitForSecondsExecutor : IStepExecutor
{
    public virtual void Execute(ActionStep toWait)
    {
        // Accepts only values strictly between 0 and 31, so 30.5 passes while 0 and 31 are
        // refused; a refused step stays pending and takes no lock.
        if (!(toWait.Float1 > 0 && toWait.Float1 < 31))
        {
            Debug.LogWarning("StepWaitForSecondsExecutor: time must be > 0 and < 31");
            return;
        }

        if (toWait.Bool)
        {
            LockController.Instance.Lock(this);
        }

        Executor.Instance.StartCoroutine(Wait(toWait));
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }

    private IEnumerator Wait(ActionStep toWait)
    {
        // Yielding the nested coroutine resumes this routine only after the helper's wait has
        // ended.
        yield return Executor.Instance.StartCoroutine(WaitForSecondsHelper.WaitRoutine(toWait.Float1));

        toWait.IsDone = true;
        if (toWait.Bool)
        {
            LockController.Instance.UnLock(this);
        }
    }
}
