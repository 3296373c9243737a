/*
 * Shows a counter that restarts at zero each time the object is enabled and advances by one second
 * per _frequency interval, formatted through TimeSpan with _format.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;

namespace Utilities
{
    public class TimerView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _timerText;
        /// <summary>
        /// The colon is escaped because TimeSpan custom formats need literal characters escaped.
        /// Because mm wraps each hour, 3725 seconds shows as 02:05.
        /// </summary>
        [SerializeField] private string _format = @"mm\:ss";
        [SerializeField] private float _frequency = 1f;

        private void OnEnable()
        {
            StartCoroutine(TimerCoroutine());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator TimerCoroutine()
        {
            var seconds = 0;
            while (true)
            {
                var ts = TimeSpan.FromSeconds(seconds);
                _timerText.text = ts.ToString(_format);
                yield return new WaitForSeconds(_frequency);
                // One second is added per tick whatever _frequency is, so the display matches real
                // time only when _frequency is 1.
                seconds++;
            }
        }
    }
}
