/*
 * Schedules work after a delay on Unity objects, either through a coroutine started on a given
 * MonoBehaviour or through Task.Delay in an async method. Coroutine variants return an
 * ObjectCallback at once while the wait is still pending. Their wait uses scaled time through
 * WaitForSeconds, and it stops if the host's GameObject is deactivated or the host is destroyed.
 * Async variants return their ObjectCallback only after the action or state change has run, and
 * they wait in real milliseconds regardless of timescale.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;


namespace Utilities
{
    public static class ObjectDelayExecute
    {
        public static ObjectCallback DelayedExecute(this MonoBehaviour setMonoBehaviour, Action setAction, float delay)
        {
            // The local iterator captures setAction and delay. The action runs on the main thread
            // after the wait and is skipped silently if it is null.
            setMonoBehaviour.StartCoroutine(WaitForExecute());
            return new ObjectCallback(setMonoBehaviour,delay);
            
            System.Collections.IEnumerator WaitForExecute()
            {
                yield return new WaitForSeconds(delay);
                setAction?.Invoke();
            }
        }
        public static async Task<ObjectCallback> DelayedExecuteAsync(this MonoBehaviour setMonoBehaviour,Action setAction, float delay)
        {
            // Seconds become whole milliseconds by truncation, so 1.25 becomes 1250 and 0.0004
            // becomes 0.
            await Task.Delay((int)(delay * 1000));
            setAction?.Invoke();
            return new ObjectCallback(delay);
        }
        public static ObjectCallback SetActiveFor(this GameObject gameObject, MonoBehaviour callingClass, float time)
        {
            gameObject.SetActive(true);
            // The coroutine runs on callingClass, not on gameObject. Turning gameObject off early
            // does not cancel it, but deactivating callingClass's object does.
            callingClass.StartCoroutine(WaitForSetActive());
            return new ObjectCallback(callingClass, time);
            
            System.Collections.IEnumerator WaitForSetActive()
            {
                yield return new WaitForSeconds(time);
                gameObject.SetActive(false);
            }
        }
        public static ObjectCallback SetActiveAfter(this GameObject gameObject, MonoBehaviour callingClass, float time, bool state = true)
        {
            callingClass.StartCoroutine(WaitForSetActive());
            return new ObjectCallback(callingClass, time);

            System.Collections.IEnumerator WaitForSetActive()
            {
                yield return new WaitForSeconds(time);
                gameObject.SetActive(state);
            }
        }

        public static async Task<ObjectCallback> SetAsyncActiveFor(this GameObject gameObject, float time)
        {
            gameObject.SetActive(true);
            await Task.Delay((int)(time * 1000));
            // Unity's overloaded null check also catches an object destroyed during the wait,
            // which would otherwise throw on SetActive.
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
            return new ObjectCallback(time);
        }
        public static async Task<ObjectCallback> SetAsyncActiveAfter(this GameObject gameObject, float time, bool state = true)
        {
            await Task.Delay((int)(time * 1000));
            if(gameObject != null)
            {
                gameObject.SetActive(state);
            }
            return new ObjectCallback(time);
        }

    }
}
