/*
 * Shows messages one at a time from a static queue, so callers can enqueue through
 * AddMessageInQueue before any window exists. The first instance to run Init becomes the shared
 * Instance and at once shows anything already waiting. _isShowNow marks a message on screen.
 * Closing it fades the window out and then pulls the next message, and an empty queue deactivates
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageWindowWithQueueController : MonoBehaviour
{
    private static MessageWindowWithQueueController Instance;

    struct MessageParameters
    {
        public string message;
        public bool toShowOnlyOkButton;
        public Action buttonOkYesListener;
        public Action buttonNoListener;

        public MessageParameters(string message, bool toShowOnlyOkButton, Action buttonOkYesListener = null, Action buttonNoListener = null)
        {
            this.message = message;
            this.toShowOnlyOkButton = toShowOnlyOkButton;
            this.buttonOkYesListener = buttonOkYesListener;
            this.buttonNoListener = buttonNoListener;
        }
    }

    [SerializeField] private TMP_Text _messageText;
    [SerializeField] private Button _okButton;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;
    
    private static Queue<MessageParameters> _messagesQueue = new Queue<MessageParameters>();
    private bool _isShowNow = false;

    private void Awake ()
    {
        Init();
    }

    public void Init()
    {
        // Only the first instance registers; Init on any later instance does nothing.
        if (Instance == null)
        {
            Instance = this;
            Instance.ShowMessageFromQueue();
        }
    }

    public static void AddMessageInQueue(string message, bool showOkOnly = true, Action onPositiveCallback = null, Action onNegativeCallback = null)
    {
        _messagesQueue.Enqueue(new MessageParameters(message, showOkOnly, onPositiveCallback, onNegativeCallback));

        if (Instance != null)
        {
            Instance.ShowMessageFromQueue();
        }
    }
    
    private void ShowMessageFromQueue()
    {
        // While a message is on screen this returns at once, and pending messages stay queued
        // until the current one closes.
        if (!_isShowNow)
        {
            if (_messagesQueue.Count > 0)
            {
                var parameters = _messagesQueue.Dequeue();
                Open(parameters.message, parameters.toShowOnlyOkButton, parameters.buttonOkYesListener, parameters.buttonNoListener);
                _isShowNow = true;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void Open(string message, bool toShowOnlyOkButton, Action buttonOkYesListener = null, Action buttonNoListener = null)
    {
        if (LockController.Instance != null)
        {
            LockController.Instance.Lock(this);
        }
        
        _messageText.text = message;
        // A null listener is allowed here because InitButton wraps it in a call that also closes
        // the window.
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
        
        button.onClick.RemoveAllListeners();
        // Each button runs its callback first and then Close, so the window always closes after a
        // click and the queue moves on.
        button.onClick.AddListener(() =>
        {
            onClick?.Invoke();
            Close();
        });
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
            // Same fade as the plain window: 2.5 per second on unscaled time, about 0.4 s.
            while (progress < 1)
            {
                canvasGroup.alpha += 2.5f * direction * Time.unscaledDeltaTime;
                progress += 2.5f * Time.unscaledDeltaTime;
                yield return null;
            }

            canvasGroup.alpha = (toOpen ? 1 : 0);
        }

        if (!toOpen)
        {
            // The flag must clear before ShowMessageFromQueue, which otherwise returns early and
            // the queue would stall. Example: with A and B queued, closing A ends its fade, clears
            // the flag and opens B; closing B finds the queue empty and deactivates the window.
            _isShowNow = false; 
            ShowMessageFromQueue();
        }
        
        if (LockController.Instance != null)
        {
            LockController.Instance.UnLock(this);
        }
    }
}
