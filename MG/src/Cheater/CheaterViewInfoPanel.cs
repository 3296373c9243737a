/*
 * Info panel with two views, a default one and a hidden one, plus hide and show buttons. It also
 * has ten text fields for active zone, event and scene names, current level, next event, time
 * scale, FPS, two hints and an audio name. The class has no logic and only groups these inspector
 * references.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterViewInfoPanel : MonoBehaviour
    {
        [Header("Views")]
        [SerializeField] private GameObject _defaultView;
        [SerializeField] private GameObject _hiddenView;

        [Header("Buttons")]
        [SerializeField] private Button _hideButton;
        [SerializeField] private Button _showButton;

        [Header("Texts")]
        [SerializeField] private TextMeshProUGUI _activeZoneNameText;
        [SerializeField] private TextMeshProUGUI _eventNameText;
        [SerializeField] private TextMeshProUGUI _currentSceneNameText;
        [SerializeField] private TextMeshProUGUI _currentLevelText;
        [SerializeField] private TextMeshProUGUI _nextEventNameText;
        [SerializeField] private TextMeshProUGUI _timeScaleText;
        [SerializeField] private TextMeshProUGUI _fpsText;
        [SerializeField] private TextMeshProUGUI _hint1Text;
        [SerializeField] private TextMeshProUGUI _hint2Text;
        [SerializeField] private TextMeshProUGUI _audioName;
    }
}
