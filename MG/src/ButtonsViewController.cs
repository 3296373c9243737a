/*
 * Collects the button children of this object and fades them in or out as one group through a
 * CanvasGroup. Init must run first so that Buttons is filled. Other code reads that list to toggle
 * single buttons, while SetButtonsView drives the whole group's fade through the Show coroutine
 * below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonsViewController : UIController
{
    private List<GameObject> _buttons = new List<GameObject>();

    public List<GameObject> Buttons
    {
        get => _buttons;
        private set => _buttons = value;
    }

    public void Init()
    {
        // Iterating a Transform visits direct children only; the Contains check stops repeated
        // Init calls from adding a button twice.
        foreach (Transform child in transform)
        {
            if (child.GetComponent<Button>() != null &&
                !_buttons.Contains(child.gameObject))
            {
                _buttons.Add(child.gameObject);
            }
        }
    }
    
    public void SetButtonsView(bool state, System.Action onComplete = null)
    {
        if (state) Show(onComplete);
        else Hide(onComplete);
    }

    protected override IEnumerator Show(bool state, System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);

        if (SkipHintTimerManager.IsSkipPressedAnimationPlaying)
        {
            yield return new WaitWhile(() => SkipHintTimerManager.IsSkipPressedAnimationPlaying);
        }
        
        var cGroup = gameObject.GetComponent<CanvasGroup>();
        // Alpha moves 3 units per second, so a full fade takes about a third of a second; the line
        // after the loop snaps any overshoot to exactly 0 or 1.
        while ((state && cGroup.alpha < 1.0f) || (!state && cGroup.alpha > 0.0f))
        {
            cGroup.alpha = state ? cGroup.alpha += 3.0f * Time.deltaTime : cGroup.alpha -= 3.0f * Time.deltaTime;
            yield return null;
        }
        cGroup.alpha = state ? 1 : 0;

        if (state == false)
        {
            gameObject.SetActive(false);
        }
        
        LockController.Instance.UnLock(this);
        onComplete?.Invoke();
    }
}
