/*
 * An extension on float that yields once per frame until the accumulated scaled deltaTime reaches
 * the value. Zero or negative values finish without yielding.
 */
using System.Collections;
using UnityEngine;

public static class WaitForSecondsHelper
{
    public static IEnumerator WaitRoutine(this float timeToWait)
    {
        float timePassed = 0f;

        while (timePassed < timeToWait)
        {
            timePassed += Time.deltaTime;
            yield return null;
        }
    }
}
