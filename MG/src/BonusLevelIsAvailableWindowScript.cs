/*
 * Shows a message window, reached through the static Instance set in Awake, that fades its
 * CanvasGroup in or out. ShowWindow writes the text and calls Show on the instance. The overridden
 * Show coroutine does the fade, and the OK button closes the window through Hide.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BonusLevelIsAvailableWindowScript : UIController
{
    public static BonusLevelIsAvailableWindowScript Instance;

    [SerializeField] private TMP_Text _messageText;
    [SerializeField] private Button _okButton;
    
    private CanvasGroup cGroup;

    public void Awake()
    {
        Instance = this;

        cGroup = this.gameObject.GetComponent<CanvasGroup>();
        _okButton.onClick.AddListener(Close);
    }

    protected override IEnumerator Show(bool state, System.Action onComplete = null)
    {
        // Raycasts are set before the fade starts, so a hiding window stops catching clicks at
        // once.
        cGroup.blocksRaycasts = state;

        var isAchived = false;
        while (!isAchived)
        {
            // Alpha moves by 3 per unscaled second, so a full fade takes about a third of a second
            // and still runs when the time scale is zero.
            var speed = 3 * Time.unscaledDeltaTime;
            cGroup.alpha += state ? speed : -speed;
            yield return null;

            if ((state && cGroup.alpha >= 1) || (!state && cGroup.alpha <= 0))
            {
                isAchived = true;
            }
        }
        // Snaps any overshoot; for example, an alpha of 1.04 after the last step becomes exactly
        // 1.
        cGroup.alpha = state ? 1 : 0;
    }

    public static void ShowWindow(string messageText)
    {
        if (Instance != null)
        {
            Instance._messageText.text = messageText;
            Instance.Show();
        }
        else
        {
            Debug.LogWarning("Instance is null!");
        }
    }

    public void Close()
    {
        Hide();
    }
}
