/*
 * Cheat-panel page type that adds no fields or methods of its own to ACheaterTabsPageBase.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Cheater
{
    using Cheater.Tabs;
    using DG.Tweening;
    using Sirenix.OdinInspector;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class CheaterTabsPageDefault : ACheaterTabsPageBase {}
}
