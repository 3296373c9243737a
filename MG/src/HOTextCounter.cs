/*
 * Shows a localized task label with an "xN" suffix for the current count. Each sender object may
 * change the count only once, because increment and decrement share one list of senders.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;

public class HOTextCounter : MonoBehaviour
{
    public string LocalizationTable = "level_ho_tasks";
    public string LocalizationKey = "";
    public int Count;

    private TextMeshProUGUI _textComponent;
    private List<object> _sendersList = new List<object>();

    void Start()
    {
        // With no TextMeshProUGUI on this object, UpdateText does nothing and the count only
        // changes internally.
        _textComponent = GetComponent<TextMeshProUGUI>();
        UpdateText();
    }

    void UpdateText()
    {
        if (_textComponent != null)
        {
            _textComponent.text = LocalizationController.GetLocalizedString(LocalizationTable, LocalizationKey);

            // A negative count shows the label with no suffix. Once a zero count deactivates the
            // object, later updates rewrite the text but do not reactivate it.
            if (Count > 0)
            {
                _textComponent.text += " x" + Count;
            }
            else if(Count == 0)
            {
                // Отключаем текст, если Count = 0
                _textComponent.gameObject.SetActive(false);
            }
        }
    }

    public void IncrementValue(object sender)
    {
        // A sender already recorded by either method is ignored, so a sender that incremented
        // cannot later decrement.
        if (!_sendersList.Contains(sender))
        {
            _sendersList.Add(sender);
            Count++;
            UpdateText();
        }
    }

    public void DecrementValue(object sender)
    {
        if (!_sendersList.Contains(sender))
        {
            _sendersList.Add(sender);
            Count--;
            UpdateText();
        }
    }
}
