/*
 * Describes one mark by name and type and looks up its scene objects by name plus a fixed suffix
 * on first use, caching them; input toggling and hint gathering use the click zone for click marks
 * and the drop item and drop zone for drag-and-drop marks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [System.Serializable]
    public class HOMark
    {
        public string MarkName;
        public HOMARKTYPE MarkType;

        // Objects markeds
        public List<GameObject> UnlockObjects;
        // Marks Unlocked for find when this marked
        public List<string> UnlockOtherMarks;

        // Private
        private GameObject _clickZone;
        private GameObject _dropItem;
        private GameObject _dropZone;

        public GameObject ClickZone
        {
            get
            {
                if (_clickZone == null)
                {
                    // Lookup runs while the cached field is null, so a failed or destroyed lookup
                    // is retried on the next access.
                    _clickZone = HOManager.Instance.FindObjectsByName(MarkName + "ClickZone");
                }
                return _clickZone;
            }
        }
        public GameObject DropItem
        {
            get
            {
                if (_dropItem == null)
                {
                    _dropItem = HOManager.Instance.FindObjectsByName(MarkName + "DropItem");
                }
                return _dropItem;
            }
        }
        public GameObject DropZone
        {
            get
            {
                if (_dropZone == null)
                {
                    _dropZone = HOManager.Instance.FindObjectsByName(MarkName + "DropZone");
                }
                return _dropZone;
            }
        }

        public void UpdateInput(bool isActive)
        {
            // Any other mark type leaves input unchanged.
            if (MarkType == HOMARKTYPE.CLICK)
            {
                HOManager.SetInputGameObject(ClickZone, isActive);
            }
            else if (MarkType == HOMARKTYPE.DRAGDROP)
            {
                HOManager.SetInputGameObject(DropItem, isActive);
                HOManager.SetInputGameObject(DropZone, isActive);
            }
        }

        /// <summary>
        /// For any other mark type the returned list is empty.
        /// </summary>
        public List<GameObject> GetHintGameobjects()
        {
            List<GameObject> objects = new List<GameObject>();

            if (MarkType == HOMARKTYPE.CLICK)
            {
                objects.Add(ClickZone);
            }
            else if (MarkType == HOMARKTYPE.DRAGDROP)
            {
                objects.Add(DropItem);
                objects.Add(DropZone);
            }

            return objects;
        }
    }
}
