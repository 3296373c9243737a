/*
 * Holds the inspector settings for one task's item panel slot: counter mode, fill image, fill
 * mode, and whether the slot leaves the panel once fully filled. Removal is on by default, and
 * each setting is read-only from outside.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem {
    public class UniversalHOStageClassicTaskItemPanelObject : MonoBehaviour {
        [SerializeField]
        private ItemPanelController.ItemPanelElementCounterMode _counterMode;

        [SerializeField]
        private Image _fillImage;

        [SerializeField]
        private ItemPanelController.FillMode _fillMode;

        [SerializeField]
        private bool _isRemoveFromPanelAfterFullFill = true;

        public ItemPanelController.ItemPanelElementCounterMode CounterMode => _counterMode;
        public Image FillImage => _fillImage;
        public ItemPanelController.FillMode FillMode => _fillMode;
        public bool IsRemoveFromPanelAfterFullFill => _isRemoveFromPanelAfterFullFill;
    }
}
