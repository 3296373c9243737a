/*
 * References a bot-off button and an FPS text, plus a flag, true by default, marking that button
 * as available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterViewDefaultScreen : MonoBehaviour
    {
        [SerializeField] private Button _turnOffBotButton;
        [SerializeField] private TextMeshProUGUI _fpsText;

        [SerializeField] private bool _isTurnOffBotButtonAvailable = true;
    }
}
