/*
 * Tracks a set of slots, each with an anchor transform, the element it holds and the element ID it
 * expects. A swap places one element into the slot held by the other. It does this either with a
 * 0.4 s move that records the change and raises OnElementChange when the element lands, or
 * instantly without the event. IsComplete and ResetInputElements compare each slot's element ID
 * with its expected ID.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace MG.MgCollectphotos
{
    [Serializable]
    public class SlotInfo
    {
        public Transform Root;
        public SlotElement ContainedElement;
        public int StartID;
        public int ExpectedID;
    }
    public class SlotController : MonoBehaviour
    {
        [SerializeField]
        private List<SlotInfo> _elements = new List<SlotInfo>();

        public List<SlotInfo> Elements { get => _elements; set => _elements = value; }

        /// <summary>
        /// Carries this controller, the changed slot index and the ID of the element now in that
        /// slot.
        /// </summary>
        public event System.Action<SlotController, int, int> OnElementChange;
        public void SwapElement(SlotElement first, SlotElement second, Action onComplete = null)
        {
            int firstIndex = _elements.FindIndex(x => x.ContainedElement == first);
            int secondIndex = _elements.FindIndex(x => x.ContainedElement == second);
            if(firstIndex == -1 && secondIndex == -1)
            {
                Debug.LogWarning(gameObject.name + ": wrong elements " + first + " " + second);
            }
            // Only one slot is rewritten: if first is in this list, second moves into first's
            // slot; otherwise first moves into second's slot. The other element's previous slot is
            // not updated here.
            ChangeElements(firstIndex > -1 ? second : first, firstIndex > -1 ? firstIndex : secondIndex, onComplete);
        }

        public void FastSwapElement(SlotElement first, SlotElement second)
        {
            int firstIndex = _elements.FindIndex(x => x.ContainedElement == first);
            int secondIndex = _elements.FindIndex(x => x.ContainedElement == second);
            if(firstIndex == -1 && secondIndex == -1)
            {
                Debug.LogWarning(gameObject.name + ": wrong elements " + first + " " + second);
            }
            FastChangeElements(firstIndex > -1 ? second : first, firstIndex > -1 ? firstIndex : secondIndex);
        }

        public bool IsComplete()
        {
            // True when no slot holds an element with a mismatched ID, so an empty list also
            // counts as complete.
            return _elements.FindIndex(x => x.ContainedElement.ID != x.ExpectedID) == -1;
        }

        public void ResetInputElements()
        {
            for(int i = 0; i < _elements.Count; i++)
            {
                // Marks each contained element by whether its ID matches the expected ID of its
                // slot.
                _elements[i].ContainedElement.SetWinStatus(_elements[i].ContainedElement.ID == _elements[i].ExpectedID);
            }
        }
        private void ChangeElements(SlotElement newone, int index, Action onComplete = null)
        {
            // Slot contents change only when the move ends, so IsComplete still sees the old
            // element during the 0.4 s tween.
            newone.transform.DOMove(_elements[index].Root.position, 0.4f).OnComplete(() => 
            {
                _elements[index].ContainedElement = newone; 
                OnElementChange?.Invoke(this, index, newone.ID); 
                onComplete?.Invoke();
            });
        }
        private void FastChangeElements(SlotElement newone, int index)
        {
            // Snaps the element straight to the slot root and, unlike ChangeElements, raises no
            // OnElementChange.
            newone.transform.position = new Vector3(_elements[index].Root.position.x, _elements[index].Root.position.y, _elements[index].Root.position.z);
            _elements[index].ContainedElement = newone;
        }
    }
}
