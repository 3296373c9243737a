/*
 * Cheat-panel page that only holds a serialized reference to a bot switch button.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Localization;

namespace Cheater
{
    public class CheaterTabsPageBotSettings : ACheaterTabsPageBase
    {
        [SerializeField] 
        private Button _switchBotButton;

    }
}
