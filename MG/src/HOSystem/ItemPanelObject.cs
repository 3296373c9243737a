/*
 * Holds the per-task state that the item panel reads and changes: the icon root with its optional
 * counter, lock and fill objects, the stored scale, and the counts.
 */
using UnityEngine;
using UnityEngine.UI;
using static HOSystem.ItemPanelController;

namespace HOSystem
{
    public class ItemPanelObject
    {
        public GameObject RootGameObjects;
        public ItemPanelElementCounterMode CounterMode;
        /// <summary>
        /// Count at load time; fill mode divides by it to get progress.
        /// </summary>
        public int StartCount;
        /// <summary>
        /// Remaining items, lowered by CompleteTask or set by SetTaskCount.
        /// </summary>
        public int Count;
        public GameObject CountGameObjects;
        public bool IsLock;
        public GameObject LockGameObjects;
        /// <summary>
        /// Scale to restore when the icon is inside the visible window.
        /// </summary>
        public Vector3 LocalScale;
        public Image FillImage;
        public bool IsRemoveFromPanelAfterFullFill;

        public ItemPanelObject()
        {
            
        }
        
        /// <summary>
        /// StartCount and Count both begin at count.
        /// </summary>
        public ItemPanelObject(GameObject rootGameObjects, ItemPanelElementCounterMode counterMode, int count, GameObject countGameObjects, bool isLock, GameObject lockGameObjects, Vector3 localScale, Image fillImage, bool isRemoveFromPanelAfterFullFill)
        {
            RootGameObjects = rootGameObjects;
            CounterMode = counterMode;
            StartCount = count;
            Count = count;
            CountGameObjects = countGameObjects;
            IsLock = isLock;
            LockGameObjects = lockGameObjects;
            LocalScale = localScale;
            FillImage = fillImage;
            IsRemoveFromPanelAfterFullFill = isRemoveFromPanelAfterFullFill;
        }
    }
}
