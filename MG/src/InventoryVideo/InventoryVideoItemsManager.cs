/*
 * Watches items being added to the inventory. When an added name matches a configured entry, it
 * creates a video controller from the prefab under this object and passes that entry's clip to
 * PlayVideo for the item's inventory object. It subscribes in Awake and unsubscribes in OnDestroy.
 */
using System;
using InventorySaveSystem;
using UnityEngine;
using UnityEngine.Video;

namespace InventoryVideo
{
    public class InventoryVideoItemsManager : MonoBehaviour
    {
        [Serializable]
        public class InventoryVideo
        {
            public DefaultInventoryObjectData InvItem;
            public VideoClip VideoClip;
        }
        [SerializeField] private GameObject _inventoryVideoControllerPrefab;
        [SerializeField] private InventoryVideo[] _inventoryVideos;

        private void Awake()
        {
            Inventory.OnAddToInventory += CheckAndPlayVideo;
        }

        private void CheckAndPlayVideo(string addedInvName)
        {
            // Matching compares the item asset's name, and only the first matching entry is used.
            InventoryVideo video = Array.Find(_inventoryVideos, inv => inv.InvItem.name == addedInvName);
            if (video != null)
            {
                var invObj = Inventory.Instance.FindObjectInInventory(addedInvName);
                // A new controller is created for each matching addition; none are reused.
                var videoController = Instantiate(_inventoryVideoControllerPrefab, transform).GetComponent<InventoryVideoController>();
                videoController.PlayVideo(invObj, video.VideoClip);
            }
        }

        private void OnDestroy()
        {
            Inventory.OnAddToInventory -= CheckAndPlayVideo;
        }
    }
}
