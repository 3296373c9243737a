/*
 * On Awake, unless the object is tagged Action and already done, starts a coroutine on the
 * persistent Executor. The coroutine optionally waits for scene loading, then runs ActionSteps and
 * yields until the run finishes.
 */
using System.Collections;
using UnityEngine;

public class OnAwakeEvent : ActionList, IDebuggable
{
    [SerializeField]
    private bool _isWaitingForLoad;
    [SerializeField]
    private bool _isWaitingForLocation;

    public void Awake()
    {
        if (!gameObject.CompareTag("Action") || !IsDone())
            Executor.Instance.StartCoroutine(AwakeObject());
    }

    private IEnumerator AwakeObject()
    {
        if (_isWaitingForLocation)
        {
            // Waits only while loading is in progress and the current location is missing,
            // mismatched or still loading.
            yield return new WaitWhile(() =>
            {
                return SceneTransition.Instance.IsLoadingInProgress &&
                       (LocationController.Current == null ||
                        LocationController.Current.AreaName != SceneTransition.Instance.CurrentSceneName ||
                        LocationController.Current.IsLoading);
            });
        }

        if (_isWaitingForLoad)
        {
            yield return new WaitWhile(() => { return SceneTransition.Instance.IsLoadingInProgress; });
        }

        yield return Executor.Execute(ActionSteps, this.gameObject);
    }
}
