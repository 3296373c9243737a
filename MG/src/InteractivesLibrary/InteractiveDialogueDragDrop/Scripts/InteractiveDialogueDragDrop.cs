/*
 * Runs a dialogue puzzle in turns, where each turn fades in a group of cards and each card must be
 * dragged onto the slot paired with it. A correct snap locks the card in place and saves; a wrong
 * one plays an error effect and sends the card back. Once every slot of the turn is filled, the
 * turn index advances and is saved, the group fades out, and the turn's character lines play in
 * order with voice, subtitle key and skeleton animations before the next group appears. State
 * holds the turn index and only the current turn's card infos. LoadState must restore positions,
 * create the drag handler and subscribe its events before any drag can happen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Interactives;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

namespace InteractivesLibrary.InteractiveDialogueDragDrop.Scripts
{
    /// <summary>
    /// One dialogue step: its cards, the slots each card belongs in, and the lines spoken once
    /// every slot is filled.
    /// </summary>
    [Serializable]
    public class Turn
    {
        /// <summary>
        /// The turn ends when the number of cards whose ItemInfo.IsCorrect is true equals the
        /// number of Slots.
        /// </summary>
        public InteractiveDialogueDragDropItem[] Items;
        /// <summary>
        /// A snap is accepted only when both the slot rect and the card match the same entry here.
        /// </summary>
        public DropSlot[] Slots;
        /// <summary>
        /// Faded to alpha 1 when the turn starts, then faded to 0 and deactivated when it ends.
        /// </summary>
        public CanvasGroup ItemsGroup;
        /// <summary>
        /// Played in list order after the turn is complete; an empty list runs the callback at
        /// once.
        /// </summary>
        public List<CharacterLine> CharacterLines;
    }

    /// <summary>
    /// Pairs a slot with the one card accepted in it; GetHintObject reads that card's ItemInfo, so
    /// Item must be set.
    /// </summary>
    [Serializable]
    public class DropSlot
    {
        public RectTransform Slot;
        public InteractiveDialogueDragDropItem Item;
    }

    /// <summary>
    /// Data for one spoken line: the voice clip's length sets how long the line lasts, the key is
    /// passed to ShowBbtRequest, and both animation names play on the given skeleton.
    /// </summary>
    [Serializable]
    public class CharacterLine
    {
        [SerializeField]
        private AudioClip _lineVoice;
        [SerializeField]
        private string _localizationKey;
        [SerializeField]
        private string _staticAnimationName;
        [SerializeField]
        private string _lipSyncAnimationName;
        [SerializeField]
        private SkeletonAnimation _skeleton;

        public AudioClip GetLineVoice => _lineVoice;
        public string GetLineBbt => _localizationKey;
        public string GetStaticAnimationName => _staticAnimationName;
        public string GetLipSyncAnimationName => _lipSyncAnimationName;
        public SkeletonAnimation GetSkeleton => _skeleton;
    }
    
    /// <summary>
    /// Dialogue puzzle played turn by turn; CurrentTurn equal to the number of turns means it is
    /// finished.
    /// </summary>
    public class InteractiveDialogueDragDrop : InteractiveWithState<InteractiveDialogueDragDrop.State>, IPointerDownHandler
    {
        [SerializeField]
        private Turn[] _turns;
        [SerializeField]
        private AudioClip _beginDragSFX;
        [SerializeField]
        private AudioClip _endDragSFX;
        [SerializeField]
        private List<ActionStep> _wrongDragSteps;
        
        /// <summary>
        /// Created in Init each time an unfinished puzzle loads, and left null when the loaded
        /// state is already won.
        /// </summary>
        private DragDropHandler<InteractiveDialogueDragDropItem> _dragDropHandler;
        /// <summary>
        /// Seconds used for group fades and for sending a wrong card back.
        /// </summary>
        private const float TWEEN_TIME = 0.25f;
        
        /// <summary>
        /// Suggests the first slot of the current turn whose card is not placed yet, along with
        /// that card.
        /// </summary>
        public override List<GameObject> GetHintObject()
        {
            var hintObjects = new List<GameObject>();

            if (CheckWin())
            {
                return hintObjects;
            }
            
            var currentTurn = _turns[_state.CurrentTurn];
            // Array.Find returns the first slot whose card is not correct, or null when all are,
            // leaving the hint list empty.
            var emptyDropSlot = Array.Find(currentTurn.Slots, slot => !slot.Item.ItemInfo.IsCorrect);

            if (emptyDropSlot != null)
            {
                hintObjects.Add(emptyDropSlot.Slot.gameObject);
                hintObjects.Add(emptyDropSlot.Item.gameObject);
            }
            
            return hintObjects;
        }

        /// <summary>
        /// The default state lists cards from every turn, but saving keeps only the current turn's
        /// cards, and loading reads them by index.
        /// </summary>
        protected override State GetDefaultState()
        {
            var newState = new State();
            // CurrentTurn starts at the int default of 0, so a fresh puzzle begins at the first
            // turn.
            newState.ItemInfos = new List<ItemInfo>();
            
            foreach (var tour in _turns)
            {
                foreach (var item in tour.Items)
                {
                    // Local positions are recorded, which is why unplaced cards are restored
                    // through localPosition.
                    var itemPosition = item.transform.localPosition;
                    newState.ItemInfos.Add(new ItemInfo
                    {
                        StartPosition = new ItemPosition{XPos = itemPosition.x, YPos = itemPosition.y},
                        CurrentPosition = new ItemPosition{XPos = itemPosition.x, YPos = itemPosition.y},
                    });
                }
            }

            return newState;
        }

        /// <summary>
        /// A finished puzzle sets up nothing, so the drag handler stays null and the null check in
        /// OnDisable matters.
        /// </summary>
        protected override void LoadState()
        {
            if (CheckWin())
            {
                return;
            }

            // Cards get their saved ItemInfo before Init runs, so every card's Init sees the
            // loaded data.
            LoadItemPositions();
            Init();
            
            _dragDropHandler.OnItemSnappedToSlot += OnItemSnapped;
            _dragDropHandler.OnDragBegin += OnDragBegin;
            _dragDropHandler.OnDragEnd += OnDragEnd;
            // The handler is emptied and then refilled only with this turn's unplaced cards;
            // placed cards stay fixed.
            _dragDropHandler.Clear();

            var currentTurn = _turns[_state.CurrentTurn];
            
            foreach (var item in currentTurn.Items)
            {
                if (!item.ItemInfo.IsCorrect)
                {
                    // The start position given here is where a wrongly dropped card is sent back.
                    _dragDropHandler.AddItem(item, item.ItemRect, item.TargetRect, new Vector2(item.ItemInfo.StartPosition.XPos, item.ItemInfo.StartPosition.YPos));
                }
            }
            
            currentTurn.ItemsGroup.gameObject.SetActive(true);
            currentTurn.ItemsGroup.DOFade(1, TWEEN_TIME);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            if (_dragDropHandler == null)
            {
                return;
            }
            
            _dragDropHandler.OnItemSnappedToSlot -= OnItemSnapped;
            _dragDropHandler.OnDragBegin -= OnDragBegin;
            _dragDropHandler.OnDragEnd -= OnDragEnd;
        }

        private void Init()
        {
            foreach (var turn in _turns)
            {
                // Every group is hidden first, so only the current turn's group becomes visible
                // below.
                turn.ItemsGroup.alpha = 0;
                turn.ItemsGroup.gameObject.SetActive(false);
            }
            
            _dragDropHandler = new DragDropHandler<InteractiveDialogueDragDropItem>(false);
            
            foreach (var turn in _turns)
            {
                foreach (var item in turn.Items)
                {
                    item.Init();
                }
            }
        }

        private void OnDragEnd()
        {
            if (_endDragSFX != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSFX);
            }
            
            foreach (var item in _turns[_state.CurrentTurn].Items)
            {
                item.SetPointerEnabled(true);
            }
        }

        private void OnDragBegin()
        {
            if (_beginDragSFX != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_beginDragSFX);
            }
            
            foreach (var item in _turns[_state.CurrentTurn].Items)
            {
                // Only unplaced cards lose pointer input and highlight; placed cards keep their
                // highlight.
                if (!item.ItemInfo.IsCorrect)
                {
                    item.SetPointerEnabled(false);
                    item.SetHighLightVisible(false);
                }
            }
        }

        /// <summary>
        /// A snap counts only when the slot's own card lands in it; any other card plays the wrong
        /// effect and returns, with input locked until the effect ends.
        /// </summary>
        private void OnItemSnapped(RectTransform slot, InteractiveDialogueDragDropItem item)
        {
            DropSlot dropSlot = null;
            var currentTurn = _turns[_state.CurrentTurn];
            
            foreach (var slotPair in currentTurn.Slots)
            {
                if (slotPair.Slot == slot && slotPair.Item == item)
                {
                    dropSlot = slotPair;
                    break;
                }
            }
                
            if (dropSlot == null)
            {
                // Input stays locked through both effect transitions and is released in the
                // innermost callback.
                LockController.Instance.Lock(this);
                item.SetIncorrectEffect(true, () =>
                {
                    // Order: error effect on, card sent back, wrong-drag steps run, effect off,
                    // then unlock.
                    _dragDropHandler.SnapItemToOriginalPosition(item, TWEEN_TIME);
                    Executor.Execute(_wrongDragSteps, gameObject);
                    item.SetIncorrectEffect(false, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }
            
            // A placed card keeps its slot's world position; loading puts it back as such.
            item.ItemInfo.CurrentPosition.XPos = slot.transform.position.x;
            item.ItemInfo.CurrentPosition.YPos = slot.transform.position.y;
            item.SetCorrectState(true);
            // Saving here stores the updated ItemInfo, so a reload restores this card as placed.
            SaveItemPositions();
            item.SetPointerEnabled(false);
            item.SetHighLightVisible(true);

            // Every card of the turn that targets this slot is made non-draggable, not only the
            // one just placed.
            foreach (var targetItem in currentTurn.Items)
            {
                if (targetItem.TargetRect == dropSlot.Slot)
                {
                    targetItem.SetPointerEnabled(false);
                    _dragDropHandler.SetDraggable(targetItem, false);
                }
            }
            
            CheckSnappedItemsCount();
        }

        /// <summary>
        /// When every slot in the turn holds a correct card, the turn advances and is saved before
        /// the lines play, so reloading resumes at the next turn.
        /// </summary>
        private void CheckSnappedItemsCount()
        {
            var currentTurn = _turns[_state.CurrentTurn];
            // For example, with three slots the turn completes only when three of its cards are
            // marked correct.
            var correctSnappedItems = Array.FindAll(currentTurn.Items, x => x.ItemInfo.IsCorrect);
            
            if (correctSnappedItems.Length != currentTurn.Slots.Length)
            {
                return;
            }
            
            // After the last turn this equals _turns.Length; SaveItemPositions would then index
            // past the array, so only SaveState runs.
            _state.CurrentTurn++;
            if (CheckWin())
            {
                SaveState();
            }
            else
            {
                // Saves the new turn's cards, so a reload during the lines resumes at that turn.
                SaveItemPositions();
            }
            // The lock is released at the end of PlayCharacterLines.
            LockController.Instance.Lock(this);
            
            // Runs after the lines finish; adds every card of the new turn to the handler and
            // fades its group in.
            void SetupNextTurn()
            {
                currentTurn = _turns[_state.CurrentTurn];
                
                foreach (var item in currentTurn.Items)
                {
                    _dragDropHandler.AddItem(item, item.ItemRect, item.TargetRect, new Vector2(item.ItemInfo.StartPosition.XPos, item.ItemInfo.StartPosition.YPos));
                }
                
                currentTurn.ItemsGroup.gameObject.SetActive(true);
                currentTurn.ItemsGroup.DOFade(1, TWEEN_TIME);
            }
            
            if (CheckWin())
            {
                // The same turn that _turns[_state.CurrentTurn - 1] would give, since CurrentTurn
                // now equals the length.
                Turn lastTurn = _turns[_turns.Length - 1];
                lastTurn.ItemsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
                {
                    lastTurn.ItemsGroup.gameObject.SetActive(false);
                    // The handler is cleared only after the fade, so cards stay registered while
                    // the group is still visible.
                    _dragDropHandler.Clear();
                    StartCoroutine(PlayCharacterLines(lastTurn.CharacterLines, Win));
                });
            }
            else
            {
                Turn previousTurn = _turns[_state.CurrentTurn - 1];
                previousTurn.ItemsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
                {
                    previousTurn.ItemsGroup.gameObject.SetActive(false);
                    _dragDropHandler.Clear();
                    StartCoroutine(PlayCharacterLines(previousTurn.CharacterLines, SetupNextTurn));
                });
            }
        }

        protected override bool CheckWin()
        {
            // CurrentTurn runs from 0 up to _turns.Length, and the last value marks the end.
            return _state.CurrentTurn == _turns.Length;
        }

        protected override void Win()
        {
            _winAction.SetActive(true);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _dragDropHandler.OnPointerDown(eventData);
        }

        /// <summary>
        /// Plays each line for the length of its voice clip, switching to the lip-sync animation
        /// and then to the static one; every line needs a voice clip.
        /// </summary>
        private IEnumerator PlayCharacterLines(List<CharacterLine> characterLines, Action callback = null)
        {
            int currentLineIndex = 0;
            
            // For example, lines with 3 s and 2 s clips run the callback after about 5 s.
            while (currentLineIndex < characterLines.Count)
            {
                var characterLine = characterLines[currentLineIndex];
                StaticInstance<AudioSystem>.Instance.PlayVoice(characterLine.GetLineVoice);
                SetCharacterAnimationState(characterLine.GetSkeleton, characterLine.GetLipSyncAnimationName, false);
                InterfaceController.Instance.ShowBbtRequest(characterLine.GetLineBbt);
                // A line with no voice clip would throw here when its length is read.
                yield return new WaitForSeconds(characterLine.GetLineVoice.length);
                SetCharacterAnimationState(characterLine.GetSkeleton, characterLine.GetStaticAnimationName, false);
                
                currentLineIndex++;
            }
            
            // Unlocking before the callback lets the next turn's setup run with input released.
            LockController.Instance.UnLock(this);
            callback?.Invoke();
        }

        /// <summary>
        /// An empty name keeps the current animation; MixDuration 0 swaps instantly without
        /// blending.
        /// </summary>
        private void SetCharacterAnimationState(SkeletonAnimation skeleton, string animationState, bool isLooped)
        {
            if (string.IsNullOrWhiteSpace(animationState))
            {
                return;
            }
            
            // Track 0 is used, so each new animation replaces the one before it.
            skeleton.AnimationState.SetAnimation(0, animationState, isLooped).MixDuration = 0;
        }
        
        private void SaveItemPositions()
        {
            // The list is rebuilt in the same order as the turn's Items, because LoadItemPositions
            // matches them by index.
            _state.ItemInfos.Clear();

            foreach (var item in _turns[_state.CurrentTurn].Items)
            {
                _state.ItemInfos.Add(item.ItemInfo);
            }

            SaveState();
        }
        
        private void LoadItemPositions()
        {
            var currentTurn = _turns[_state.CurrentTurn];
            
            for (int i = 0; i < currentTurn.Items.Length; i++)
            {
                var item = currentTurn.Items[i];
                // Entry i of the saved list belongs to card i, and the card keeps that object as
                // its ItemInfo.
                item.ItemInfo = _state.ItemInfos[i];
                var position = new Vector3(item.ItemInfo.CurrentPosition.XPos, item.ItemInfo.CurrentPosition.YPos);
                // Placed cards were saved with the slot's world position, while unplaced ones hold
                // local positions.
                if (item.ItemInfo.IsCorrect)
                {
                    item.transform.position = position;
                }
                else
                {
                    item.transform.localPosition = position;
                }
            }
        }

        public class State
        {
            /// <summary>
            /// Index into _turns for the turn being played, or _turns.Length once the puzzle is
            /// won.
            /// </summary>
            public int CurrentTurn;
            public List<ItemInfo> ItemInfos;
        }
    }
}
