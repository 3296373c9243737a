/*
 * Holds nine serialized buttons for quick actions: recharge, next, rect, raycast, log, completing
 * all the game or the current level, sending the log, and OK. No listeners are wired in this
 * class.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterViewFastButtons : MonoBehaviour
    {
        [SerializeField] private Button _rechargeButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _rectButton;
        [SerializeField] private Button _raycastButton;
        [SerializeField] private Button _logButton;
        [SerializeField] private Button _completeAllGameButton;
        [SerializeField] private Button _completeCurrentLevelButton;
        [SerializeField] private Button _sendLogButton;
        [SerializeField] private Button _okButton;
    }
}
