/*
 * Opens the message window as the base class does, then sets the window image height to a minimum
 * plus the laid-out text height, keeping its width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class DynamicMessageWindowController : MessageWindowController
    {
        [SerializeField] private Image _windowImage;
        [SerializeField] private float _minWindowHeight;

        public override void Open(string message, bool toShowOnlyOkButton, Action buttonOkYesListener = null, Action buttonNoListener = null)
        {
            base.Open(message, toShowOnlyOkButton, buttonOkYesListener, buttonNoListener);
            // The rebuild makes the text's sizeDelta reflect the new message before it is read.
            // For example, a minimum of 200 and text of 150 give 350.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_messageText.rectTransform);
            var height = _minWindowHeight + _messageText.rectTransform.sizeDelta.y;
            _windowImage.rectTransform.sizeDelta = new Vector2(_windowImage.rectTransform.sizeDelta.x, height);
        }
    }
}
