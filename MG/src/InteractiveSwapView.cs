/*
 * Animates the exchange of two swap items as a coroutine the caller must run. Both items fade out,
 * their world positions are exchanged, and both fade back in. Each item needs a CanvasGroup.
 */
using System;
using System.Collections;
using UnityEngine;

public class InteractiveSwapView
{
    public IEnumerator Swap(InteractiveSwapItem first, InteractiveSwapItem second, Action onSelectEnd = null, Action onEnd = null)
    {
        CanvasGroup firstCG = first.gameObject.GetComponent<CanvasGroup>();
        CanvasGroup secondSG = second.gameObject.GetComponent<CanvasGroup>();

        while (firstCG.alpha > 0 || secondSG.alpha > 0)
        {
            // Alpha changes by 5 per second, so a full fade from 1 to 0 takes about 0.2 seconds;
            // the loop ends once both items reach 0.
            float delta = 5 * Time.deltaTime;
            firstCG.alpha -= delta;
            secondSG.alpha -= delta;
            yield return null;
        }
        firstCG.alpha = 0;
        secondSG.alpha = 0;

        Vector3 position = first.transform.position;
        first.transform.position = second.transform.position;
        second.transform.position = position;
        // onSelectEnd runs while both items are invisible, right after they trade places, and
        // onEnd runs once both are fully shown.
        onSelectEnd?.Invoke();

        while (firstCG.alpha < 1 || secondSG.alpha < 1)
        {
            float delta = 5 * Time.deltaTime;
            firstCG.alpha += delta;
            secondSG.alpha += delta;
            yield return null;
        }
        firstCG.alpha = 1;
        secondSG.alpha = 1;
        onEnd?.Invoke();
    }
}
