/*
 * Shows a message window with either an OK button or Yes and No buttons, and holds the global lock
 * while it fades in and out. Open fills the text and buttons and starts the fade in. Close starts
 * the fade out, which deactivates the object at its end and releases the lock.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageWindowController : MonoBehaviour
{
    [SerializeField] protected TMP_Text _messageText;
    [SerializeField] private Button _okButton;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;

    public virtual void Open(string message, bool toShowOnlyOkButton, Action buttonOkYesListener = null, Action buttonNoListener = null)
    {
        if (LockController.Instance != null)
        {
            LockController.Instance.Lock(this);
        }
        
        _messageText.text = message;

        // A null listener defaults to Close. A given listener replaces Close, so the window stays
        // open unless that listener closes it.
        if (buttonOkYesListener == null)    
            buttonOkYesListener = Close;

        if (buttonNoListener == null)
            buttonNoListener = Close;

        InitButton(_okButton, toShowOnlyOkButton, buttonOkYesListener);

        InitButton(_yesButton, !toShowOnlyOkButton, buttonOkYesListener);
        InitButton(_noButton, !toShowOnlyOkButton, buttonNoListener);

        gameObject.SetActive(true);

        StartCoroutine(ShowMessage(true));
    }

    private void InitButton(Button button, bool isVisible, Action onClick)
    {
        if (button == null)
        {
            return;
        }
        
        // Clearing first stops listeners from piling up when the window is reopened.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick.Invoke);
        button.gameObject.SetActive(isVisible);
    }

    public void Close()
    {
        if (LockController.Instance != null)
        {
            LockController.Instance.Lock(this);
        }
        
        StartCoroutine(ShowMessage(false));
    }

    private IEnumerator ShowMessage(bool toOpen)
    {
        var canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = (toOpen ? 0 : 1);

            int direction = toOpen ? 1 : -1;
            float progress = 0;
            // At 2.5 per second on unscaled time, the fade lasts 0.4 s and still runs when
            // Time.timeScale is 0. At 60 fps that is about 24 frames.
            while (progress < 1)
            {
                canvasGroup.alpha += 2.5f * direction * Time.unscaledDeltaTime;
                progress += 2.5f * Time.unscaledDeltaTime;
                yield return null;
            }

            canvasGroup.alpha = (toOpen ? 1 : 0);
        }
        
        gameObject.SetActive(toOpen);

        if (LockController.Instance != null)
        {
            LockController.Instance.UnLock(this);
        }
    }
}
