/*
 * Top-level cheat view holding inspector references: open and close buttons, a default screen, a
 * main screen root with fast buttons, tabs and info panel, and a message popup. The headers only
 * group these fields in the inspector.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterView : MonoBehaviour
    {
        [SerializeField] private Button _openButton;
        [SerializeField] private Button _closeButton;

        [Header("Deault Screen")]
        [SerializeField] private CheaterViewDefaultScreen _defaultScreen;

        [SerializeField]
        [Header("Main Screen")]
        private GameObject _mainScreenRoot;
        [SerializeField] private CheaterViewFastButtons _fastButtons;
        [SerializeField] private CheaterViewTabs _tabs;
        [SerializeField] private CheaterViewInfoPanel _infoPanel;

        [Header("Other")]
        [SerializeField] private CheaterMessagePopup _messagePopup;
    }
}
