/*
 * Matches a Pick item to a Patch item across two clicks. The first click must land on a Pick item,
 * which gets outlined; the second, on a Patch item, compares the two correct numbers. A match
 * marks both items picked and raises OnCorrectPick, while a mismatch just clears the selection.
 * _firstItem holds the pending selection between clicks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_roadfrombranches.Scripts
{
    public class MgRoadFromBranchesPickController : MonoBehaviour
    {
        [SerializeField]
        private AudioClip _firstClickAudio;
        [SerializeField]
        private AudioClip _secondClickAudio;

        public event Action OnCorrectPick;

        private List<MgRoadFromBranchesItem> _pickItems;
        private List<MgRoadFromBranchesItem> _patchItems;
        private MgRoadFromBranchesItem _firstItem;

        public void Init(List<MgRoadFromBranchesItem> pickItems, List<MgRoadFromBranchesItem> patchItems)
        {
            _pickItems = pickItems;
            _patchItems = patchItems;

            foreach (MgRoadFromBranchesItem patchItem in _patchItems)
            {
                patchItem.OnMouseClick += CheckClick;
            }

            foreach (MgRoadFromBranchesItem pickItem in _pickItems)
            {
                pickItem.OnMouseClick += CheckClick;
            }
        }

        /// <summary>
        /// Picked items lost all their click handlers in SetPickState(false), so only they are
        /// re-subscribed before every item is made available again.
        /// </summary>
        public void ResetItems()
        {
            foreach (var pickItem in _pickItems)
            {
                if (pickItem.GetItemInfo.isPicked)
                {
                    pickItem.OnMouseClick += CheckClick;
                }
                pickItem.SetPickState(true);
            }

            foreach (var patchItem in _patchItems)
            {
                if (patchItem.GetItemInfo.isPicked)
                {
                    patchItem.OnMouseClick += CheckClick;
                }
                patchItem.SetPickState(true);
            }
        }

        private void CheckClick(MgRoadFromBranchesItem item)
        {
            // A Patch item clicked with nothing selected is ignored.
            if (_firstItem == null && item.GetItemType == ItemType.Patch)
            {
                return;
            }
            if (_firstItem == null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_firstClickAudio);
                _firstItem = item;
                _firstItem.SetOutlineState(true);
                return;
            }
            // Clicking the selected item again, or another Pick item, cancels the selection
            // instead of switching it.
            if (item == _firstItem || item.GetItemType == ItemType.Pick)
            {
                _firstItem.SetOutlineState(false);
                _firstItem = null;
                return;
            }
            Pick(item);
            // The second-click sound plays whether or not the pair matched.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_secondClickAudio);
        }

        private void Pick(MgRoadFromBranchesItem item)
        {
            // Items share a correct number when they sit in the same entry of the stage's pair
            // list, e.g. pick 2 with patch 2 matches, pick 2 with patch 3 does not.
            if (item.GetCorrectItemNumber() == _firstItem.GetCorrectItemNumber())
            {
                _firstItem.SetPickState(false);
                item.SetPickState(false);
                OnCorrectPick?.Invoke();
            }
            _firstItem.SetOutlineState(false);
            _firstItem = null;
        }
    }
}
