/*
 * Runs a matching puzzle in which each drag object is placed in a drop zone, and drop zones are
 * grouped into slots. The whole puzzle state is one int array that maps each drag-object list
 * index to a drop-zone list index, or to -1. Every query, such as whether a zone is free, which
 * object sits in a zone, or whether a slot is correct, is worked out by scanning that array
 * against the two serialized lists. Drag objects change the state through SetDragObjectOnDropZone
 * and RemoveDragObjectFromCurrentDropZone, and each change raises OnStateUpdate. UpdateGameField
 * redraws the objects and slots from the state. Init must run before any drag, because it hands
 * each drag object this stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;

namespace MG.Demonicball
{
    public class MgDemonicballStage : AMgStageController<MgDemonicballStage.State>
    {
        /// <summary>
        /// DemonicballState[i] is the drop-zone index for drag object i, or -1 when it is in no
        /// zone. Its length must match dragObjectDemonicballs, and winState must be at least as
        /// long as the state.
        /// </summary>
        [SerializeField] private int[] startState = { -1, -1, -1, -1, };
        /// <summary>
        /// Skip copies this layout into the state. CheckWin never reads it; it judges slots only by
        /// _correctDragObjectsSet, so this layout must actually fill every slot with a matching set
        /// for Skip to complete the stage.
        /// </summary>
        [SerializeField] private int[] winState = { 0, 1, 2, 3, };

        /// <summary>
        /// Fading this group hides the field during a reset or skip. EndStage turns off the
        /// colliders under it.
        /// </summary>
        [SerializeField] private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// A drag object's position in this list is its id in the state, so reordering the list
        /// changes what a stored state means.
        /// </summary>
        [SerializeField] private List<DragObjectDemonicball> dragObjectDemonicballs;
        /// <summary>
        /// A zone's position in this list is the value stored in the state, so reordering it also
        /// changes what a stored state means.
        /// </summary>
        [SerializeField] private List<DropZoneDemonicball> dropZoneDemonicballs;

        [SerializeField] private Slot[] _slots;
        /// <summary>
        /// Each set lists objects that may share a slot.
        /// </summary>
        [SerializeField] private CorrectDragObjectsSet[] _correctDragObjectsSet;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Groups only decide which zones a drag object may be dropped on. An object accepts a zone
        /// whose group equals its own.
        /// </summary>
        public enum DragDropGroup
        {
            A,
            B,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            J,
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            // The field is drawn from whatever state is current when the stage begins.
            UpdateGameField();
        }

        public override bool CheckWin()
        {
            bool isWin = true;

            // An empty slot array counts as a win.
            for (int i = 0; i < _slots.Length; i++)
            {
                if (!IsSlotCorrect(_slots[i]))
                {
                    isWin = false;
                    break;
                }
            }

            return isWin;
        }

        public override void EndStage(Action onComplete)
        {
            // Turning the colliders off stops further drags while the stage ends. Only active
            // children are found, because includeInactive is not passed.
            foreach (var iteratedCollider2d in _canvasGroup.GetComponentsInChildren<Collider2D>())
            {
                iteratedCollider2d.enabled = false;
            }
            
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            // Copying into a new array keeps placements and Skip from writing into the serialized
            // startState.
            state.DemonicballState = new int[startState.Length];
            for (int i = 0; i < state.DemonicballState.Length; i++)
            {
                state.DemonicballState[i] = startState[i];
            }

            return state;
        }

        public override void Init()
        {
            // Each drag object also records its current local position here, and returns there
            // when it has no zone.
            for (int i = 0; i < dragObjectDemonicballs.Count; i++)
            {
                dragObjectDemonicballs[i].Init(this);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                // The field is redrawn before the fade-in, so it is correct by the time it becomes
                // visible. The fade-out leaves it as it is.
                UpdateGameField();
            }
            
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The field fades out, the state jumps to winState, and the field fades back in, all
            // hidden behind the fade.
            _canvasGroup.DOFade(0, 0.5f);
            yield return new WaitForSeconds(0.5f);
            
            for (int i = 0; i < _state.DemonicballState.Length; i++)
            {
                _state.DemonicballState[i] = winState[i];
            }

            // Listeners get the solved state before the field is redrawn.
            OnStateUpdate?.Invoke(_state);
            
            UpdateGameField();
            
            _canvasGroup.DOFade(1, 0.5f);
            yield return new WaitForSeconds(0.5f);

            // Completion still depends on CheckWin, so a winState that does not satisfy every slot
            // ends the skip without completing the stage.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            // The field is redrawn later, by BeginStage or a reset fade-in, not here.
            _state = state;
        }

        public void UpdateGameField()
        {
            // Drag objects are positioned first and the slot indicators second. Both read only the
            // state.
            UpdateDragObjects();
            UpdateSlots();
        }

        public void UpdateDragObjects()
        {
            for (int i = 0; i < dragObjectDemonicballs.Count; i++)
            {
                dragObjectDemonicballs[i].UpdateState();
            }
        }

        public void UpdateSlots()
        {
            for (int i = 0; i < _slots.Length; i++)
            {
                var isSlotCorrect = IsSlotCorrect(_slots[i]);
                // Indicators show only when the slot is full, so a half-filled slot shows neither
                // correct nor wrong.
                var isSlotFull = IsSlotFull(_slots[i]);
                for (int j = 0; j < _slots[i].CorrectIndicatorGameObjects.Length; j++)
                {
                    _slots[i].CorrectIndicatorGameObjects[j].SetActive(isSlotCorrect && isSlotFull);
                }
                for (int j = 0; j < _slots[i].WrongIndicatorGameObjects.Length; j++)
                {
                    _slots[i].WrongIndicatorGameObjects[j].SetActive(!isSlotCorrect && isSlotFull);
                }

                if (_slots[i].TitleWithNamesText != null)
                {
                    List<DragObjectDemonicball> tempDragObjects = GetObjectsListInSlot(_slots[i]);

                    if (tempDragObjects.Count != 0)
                    {
                        // Names are joined with "+". For example, two items A and B give "A+B".
                        string formatedString = "";
                        for (int j = 0; j < tempDragObjects.Count; j++)
                        {
                            formatedString += tempDragObjects[j].GetTitleName();
                            if (j != tempDragObjects.Count - 1)
                            {
                                formatedString += "+";
                            }
                        }
                        _slots[i].TitleWithNamesText.text = formatedString;
                    }
                    else
                    {
                        _slots[i].TitleWithNamesText.text = "";
                    }
                }
            }
        }

        public int GetIdForDragObject(DragObjectDemonicball dragObjectDemonicball)
        {
            // This is a linear search by reference. It returns the list index, which is the id
            // used in the state, or -1 when the object is not found.
            for (int i = 0; i < dragObjectDemonicballs.Count; i++)
            {
                if (dragObjectDemonicballs[i] == dragObjectDemonicball) return i;
            }

            return -1;
        }

        public int GetIdForDropZone(DropZoneDemonicball dropZoneDemonicball)
        {
            // Works like GetIdForDragObject, but over the zones. A null zone gives -1.
            for (int i = 0; i < dropZoneDemonicballs.Count; i++)
            {
                if (dropZoneDemonicballs[i] == dropZoneDemonicball) return i;
            }

            return -1;
        }

        public Slot GetSlotForDropZone(DropZoneDemonicball dropZoneDemonicball)
        {
            // The first slot that lists the zone is returned. It is null when no slot lists it,
            // and IsSlotCorrect then reports false.
            for (int iSlot = 0; iSlot < _slots.Length; iSlot++)
            {
                for (int iDropZone = 0; iDropZone < _slots[iSlot].DropZones.Length; iDropZone++)
                {
                    if (_slots[iSlot].DropZones[iDropZone] == dropZoneDemonicball)
                    {
                        return _slots[iSlot];
                    }
                }
            }

            return null;
        }

        public bool IsDropZoneFree(DropZoneDemonicball dropZoneDemonicball)
        {
            // A zone that is not in the list (id -1, including null) is reported as free.
            int dropZoneID = GetIdForDropZone(dropZoneDemonicball);   //Айди дроп зоны

            if (dropZoneID != -1)
            {
                // Any drag object that stores this zone's id marks the zone as occupied.
                for (int i = 0; i < _state.DemonicballState.Length; i++)
                {
                    if (_state.DemonicballState[i] == dropZoneID)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        public bool IsDropZoneHaveCorrectObject(DropZoneDemonicball dropZoneDemonicball)
        {
            // A zone that belongs to no slot is never reported as correct, so an item in it stays
            // draggable.
            return IsSlotCorrect(GetSlotForDropZone(dropZoneDemonicball));
        }
        
        public void SetDragObjectOnDropZone(DragObjectDemonicball dragObjectDemonicball, DropZoneDemonicball dropZoneDemonicball, bool isWithoutCheckWin = false)
        {
            // A null zone stores -1. A drag object that is not in the list gives index -1 and
            // throws.
            _state.DemonicballState[GetIdForDragObject(dragObjectDemonicball)] = GetIdForDropZone(dropZoneDemonicball);
            OnStateUpdate?.Invoke(_state);

            // Every placement is checked for a win unless the caller suppresses it, as pick-up and
            // swaps do.
            if (!isWithoutCheckWin && CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        public void RemoveDragObjectFromCurrentDropZone(DragObjectDemonicball dragObjectDemonicball)
        {
            // Unlike SetDragObjectOnDropZone, this never runs a win check.
            _state.DemonicballState[GetIdForDragObject(dragObjectDemonicball)] = -1;
            OnStateUpdate?.Invoke(_state);
        }

        public DropZoneDemonicball GetDropZoneForDragObject(DragObjectDemonicball dragObjectDemonicball)
        {
            int id = GetIdForDragObject(dragObjectDemonicball);

            // An object missing from the list gives id -1 and this index throws.
            int dropZoneID = _state.DemonicballState[id];

            if (dropZoneID != -1)
            {
                // The stored id must be a valid index in dropZoneDemonicballs.
                return dropZoneDemonicballs[dropZoneID];
            }

            return null;
        }

        public DragObjectDemonicball GetDragObjectForDropZone(DropZoneDemonicball dropZoneDemonicball)
        {
            int dropZoneID = GetIdForDropZone(dropZoneDemonicball);

            if (dropZoneID != -1)
            {
                for (int i = 0; i < _state.DemonicballState.Length; i++)
                {
                    // The first object in that zone is returned. The state is expected to have at
                    // most one object per zone.
                    if (_state.DemonicballState[i] == dropZoneID)
                    {
                        return dragObjectDemonicballs[i];
                    }
                }
            }

            return null;
        }

        private bool IsSlotFull(Slot slot)
        {
            // A slot with no zones counts as full.
            foreach (var iteratedDropZoneDemonicball in slot.DropZones)
            {
                if (GetDragObjectForDropZone(iteratedDropZoneDemonicball) == null) return false;
            }

            return true;
        }

        private bool IsSlotCorrect(Slot slot)
        {
            if (slot == null)
            {
                return false;
            }
            // For example, a slot with two zones holding A and B, with sets {A, B, C} and {D},
            // passes on the first set. If it holds A and D instead, no set contains both, so it
            // fails.
            List<DragObjectDemonicball> tempDragObjectDemonicballs = new List<DragObjectDemonicball>();

            foreach (var iteratedDropZoneDemonicball in slot.DropZones)
            {
                var dragObject = GetDragObjectForDropZone(iteratedDropZoneDemonicball);
                if (dragObject != null)
                {
                    tempDragObjectDemonicballs.Add(dragObject);
                }
                else
                {
                    return false;
                }
            }

            // A slot is correct when all its zones are filled and every item in it belongs to one
            // set. Order does not matter, and a set may be larger than the slot.
            foreach (var iteratedCorrectDragObjectsSet in _correctDragObjectsSet)
            {
                bool isCorrect = true;

                // The loop does not stop at the first miss, but one miss is enough to rule the set
                // out.
                foreach (var iteratedDragObjectDemonicball in tempDragObjectDemonicballs)
                {
                    if (!iteratedCorrectDragObjectsSet.DragObjects.Contains(iteratedDragObjectDemonicball))
                    {
                        isCorrect = false;
                    }
                }
                if (isCorrect)
                {
                    return true;
                }
            }

            return false;
        }

        private List<DragObjectDemonicball> GetObjectsListInSlot(Slot slot)
        {
            List<DragObjectDemonicball> tempDragObjects = new List<DragObjectDemonicball>();

            // Names follow the order of slot.DropZones, and that is the order they appear in the
            // title text.
            foreach (var iteratedDropZoneDemonicball in slot.DropZones)
            {
                DragObjectDemonicball dragObject = GetDragObjectForDropZone(iteratedDropZoneDemonicball);
                if (dragObject != null)
                {
                    tempDragObjects.Add(dragObject);
                }
            }

            return tempDragObjects;
        }

        /// <summary>
        /// The same State object is passed to OnStateUpdate listeners, so they see every later
        /// change made to DemonicballState.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] DemonicballState;
        }

        /// <summary>
        /// Slots are set in the inspector. Their indicators and title text are driven by
        /// UpdateSlots.
        /// </summary>
        [Serializable]
        public class Slot
        {
            public DropZoneDemonicball[] DropZones;

            public GameObject[] CorrectIndicatorGameObjects;
            public GameObject[] WrongIndicatorGameObjects;

            public TextMeshProUGUI TitleWithNamesText;
        }

        [Serializable]
        public class CorrectDragObjectsSet
        {
            public DragObjectDemonicball[] DragObjects;
        }
    }
}
