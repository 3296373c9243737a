/*
 * Cheat-panel save page holding buttons for saving and resetting progress, the profile and all
 * saves, plus a quick-save view prefab and the parent for its instances.
 */
using Cheater;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cheater.Tabs
{
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class CheaterTabsPageSave : ACheaterTabsPageBase {
        [SerializeField]
        private Button _saveCurrentProgress;
        [SerializeField]
        private Button _resetCurrentLevelProgress;
        [SerializeField]
        private Button _resetProfile;
        [SerializeField]
        private Button _resetAllSaves;
        
        [SerializeField]
        private QuickSaveView _quickSavePrefab;
        [SerializeField]
        private Transform _quickSavesParent;

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        private List<QuickSaveView> _quickSaveViews;
    }
}
