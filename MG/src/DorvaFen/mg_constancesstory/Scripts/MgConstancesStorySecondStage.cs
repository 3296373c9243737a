/*
 * Runs the second stage with the same flow as the first: a dialogue with per-line lip-sync, then a
 * swap puzzle whose progress is kept in State and broadcast through OnStateUpdate. Here the state
 * also stores ItemsCount, so win checks do not depend on the built item list. Completion is
 * delayed: the swap elements fade out, a ring-giving animation plays, and OnStageCompleted fires
 * only when that animation ends. Correct swaps lock the stage until the next step, and outside
 * replay mode the stage lock is also released when the OnEnableEvent component reports completion.
 */
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

using Utilities;
using Animation = Spine.Animation;

namespace DorvaFen.mg_constancesstory.Scripts
{
    public class MgConstancesStorySecondStage : AMgStageController<MgConstancesStorySecondStage.State>
    {
        public class State : IMgStageState
        {
            public int CorrectChoicesCount { get; set; }
            public List<MgConstancesStorySwapItemInfo> SwapItemPositions { get; set; }
            public bool IsSwapItemSet { get; set; }
            public bool IsStoryTold { get; set; }
            /// <summary>
            /// Item count fixed in GetDefaultState. CheckWin, Skip and reset compare against it, so
            /// they work before the swap items are rebuilt.
            /// </summary>
            public int ItemsCount { get; set; }
        }
        
        [SerializeField] private CanvasGroup _swapElements;
        [SerializeField] private CanvasGroup _dialoguePanel;

        [SerializeField] private MgConstancesStorySwapController _swapController;
        [SerializeField] private List<ContainersInfo> _containersInfo;
        [SerializeField] private SecondStageAnimationNames _secondStageAnimationNames;

        [SerializeField] private SkeletonAnimation _main;
        [SerializeField] private DialogueTranscription _dialogueTranscription;
        
        [SerializeField] private string _blockSkipBbtKey;
        /// <summary>
        /// Outside replay mode, this component's completion event releases the lock keyed on this
        /// stage.
        /// </summary>
        [SerializeField] private OnEnableEvent _onEnableEvent;
        [SerializeField] private bool _isSkippableOnDialog;

        private List<MgConstancesStorySwapItem> _swapItems;
        private List<MgConstancesStoryContainer> _containers;

        private bool _isSwapItemSet;
        private bool _isStoryTold;

        private const float TWEEN_TIME = .5f;

        private int _correctChoiceCount;
        
        private Animation _constanceStatic;
        private Animation _giveQueensSignetRing;


        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public void SpecialSkip()
        {
            if ((_state.IsStoryTold && (_state.CorrectChoicesCount != _swapItems.Count)) || _isSkippableOnDialog)
                StartCoroutine(Skip(IsSkippableInChain));
            else 
                InterfaceController.Instance.ShowBbtRequest(_blockSkipBbtKey);
        }
        
        public override void Init()
        {
            // Replay mode skips this release, so the stage lock is released at the end of
            // PlayGiveRingAnimation instead.
            if (PlayerInfo.CurrentLevelMode != PlayerInfo.LevelMode.replayMG)
            {
                _onEnableEvent.OnEnableEventComplete += () =>
                {
                    UnLock();
                    _onEnableEvent.OnEnableEventComplete -= UnLock;
                };
            }
            
            _swapController.OnCorrectSwap += UpdateCorrectChoicesCount;
            _swapController.OnSwap += SaveSwapPositions;
            
            _constanceStatic = _main.FindAnimation(_secondStageAnimationNames.constanceStatic);
            _giveQueensSignetRing = _main.FindAnimation(_secondStageAnimationNames.give_queenssignetring);
            
            _dialogueTranscription.Init();
            _dialogueTranscription.OnDialogueLineStart += PlayStoryAnimation;
            _dialogueTranscription.OnDialogueLineEnd += StopStoryAnimation;
            _dialogueTranscription.OnDialogueEnd += SetStoryTold;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State { SwapItemPositions = new List<MgConstancesStorySwapItemInfo>() };
            
            InitiateSwapItemsAndContainers();
            // Stored once here so later sessions can check the win from the state alone.
            state.ItemsCount = _swapItems.Count;

            foreach (var item in _swapItems)
                state.SwapItemPositions.Add(item.GetSwapItemInfo);

            return state;
        }

        public override void BeginStage(Action onComplete)
        {
            // An already won stage only runs the base begin logic; it is not activated, and
            // neither the dialogue nor the swap items are set up.
            if (CheckWin())
            {
                base.BeginStage(onComplete);
                return;
            }
            
            _isStoryTold = _state.IsStoryTold;
            _correctChoiceCount = _state.CorrectChoicesCount;
            
            gameObject.SetActive(true);
            if (!_state.IsStoryTold){
                _dialoguePanel.gameObject.SetActive(true);
                PlayDialogue(0);
            }
            else
                SetUpSwapItems();

            base.BeginStage(onComplete);
        }
        
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Same reset rule as the first stage, but it compares against the stored ItemsCount.
            // With the story told and 2 of 4 items correct, items go back and the local count
            // drops to 0; otherwise current values are written back.
            if (_isStoryTold && (_correctChoiceCount != _state.ItemsCount))
            {
                _correctChoiceCount = 0;
                _swapController.MoveToStartPositions();

                onComplete?.Invoke();
                
                _state.IsStoryTold = true;
                _state.IsSwapItemSet = _isSwapItemSet;

                OnStateUpdate?.Invoke(_state);
            }
            else
            {
                if(!_isSkippableOnDialog)
                    InterfaceController.Instance.ShowBbtRequest(_blockSkipBbtKey);
                
                onComplete?.Invoke();
                
                _state.IsStoryTold = _isStoryTold;
                _state.CorrectChoicesCount = _correctChoiceCount;
                
                OnStateUpdate?.Invoke(_state);
            }
        }
        
        public override bool CheckWin()
        {
            return _state.CorrectChoicesCount == _state.ItemsCount;
        }
        
        public override IEnumerator Skip(bool isChained)
        {
            // During the dialogue no swap is forced. Otherwise swaps are forced and the stage is
            // locked while items move; that lock stays held through the fade and animation that
            // follow.
            if (_isStoryTold)
            {
                _swapController.CorrectSwap();
                LockController.Instance.Lock(this);
                yield return new WaitForSeconds(_swapController.GetMoveDuration);
            }
            
            _state.CorrectChoicesCount = _state.ItemsCount;
            OnStateUpdate?.Invoke(_state);
            
            // Completion is not fired here; it comes from PlayGiveRingAnimation once the swap
            // elements have faded out.
            _swapElements.DOFade(0f, TWEEN_TIME).OnComplete(PlayGiveRingAnimation);
        }

        public override void UpdateState(State state)
        {
            _state = state;
        }

        private void UnLock()
        {
            LockController.Instance.UnLock(this);
        }
        
        private void UpdateCorrectChoicesCount()
        {
            // Every correct swap locks the stage. On the winning swap the lock stays held through
            // the fade and ring animation; otherwise both the swap controller's lock and this
            // stage's lock are released at once.
            LockController.Instance.Lock(this);
            _state.CorrectChoicesCount += 1;
            _correctChoiceCount += 1;
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                _swapElements.DOFade(0f, TWEEN_TIME).OnComplete(PlayGiveRingAnimation);
            }
            else
            {
                LockController.Instance.UnLock(_swapController);
                LockController.Instance.UnLock(this);
            }
        }

        private void SaveSwapPositions()
        {
            // Rewrites the saved positions in the swap controller's order after each swap so
            // SetPosition can restore them later.
            _state.SwapItemPositions.Clear();
            foreach (var item in _swapController.GetItems)
                _state.SwapItemPositions.Add(item.GetSwapItemInfo);
            
            OnStateUpdate?.Invoke(_state);
        }

        private void SetUpSwapItems()
        {
            InitiateSwapItemsAndContainers();
            
            _swapElements.gameObject.SetActive(true);
            
            _swapController.Init(_swapItems, _containers);
            // A saved layout is applied at once with no tween. Otherwise the items tween into
            // place and MoveToStartPositions releases the lock.
            if (_state.IsSwapItemSet)
            {
                for (int i = 0; i < _swapItems.Count; i++)
                    SetPosition(_swapItems[i], _swapController.GetContainers, i);
            }
            else
            {
                MoveToStartPositions();
            }
        }

        private void InitiateSwapItemsAndContainers()
        {
            // Example: with containers A, B, C and B's entry naming A as correct, the item from B
            // gets start and current number 1 and correct number 0.
            _containers = new List<MgConstancesStoryContainer>();
            _swapItems = new List<MgConstancesStorySwapItem>();
            
            for (int i = 0; i < _containersInfo.Count; i++)
                _containers.Add(_containersInfo[i].Container);
            
            for (var i = 0; i < _containers.Count; i++)
            {
                _swapItems.Add(_containers[i].GetSwapItem());

                _swapItems[i].GetSwapItemInfo.StartContainerNumber = i;
                _swapItems[i].GetSwapItemInfo.CurrentContainerNumber = i;
                
                var correctContainer = _containersInfo.Find(x => x.Container == _containers[i]).CorrectContainer;
                var correctContainerIndex = _containers.FindIndex(x => x == correctContainer);
                
                _swapItems[i].SetCorrectContainerNumber(correctContainerIndex);
                _swapItems[i].CheckSwapState();
            }
        }

        private void MoveToStartPositions()
        {
            var movedItemsCount = 0;
            foreach (var item in _swapItems)
            {                                
                // Only the last tween to finish marks the items as set, stores the state and
                // releases the lock.
                item.transform.DOLocalMove(Vector3.zero, _swapController.GetMoveDuration).OnComplete(() =>
                {
                    movedItemsCount++;
                    if (movedItemsCount == _swapItems.Count)
                    {
                        _state.IsSwapItemSet = true;
                        _isSwapItemSet = true;
                        UpdateState(_state);
                        OnStateUpdate?.Invoke(_state);
                        
                        LockController.Instance.UnLock(this);
                    }
                });
            }
        }
        
        private void SetPosition(MgConstancesStorySwapItem item, List<MgConstancesStoryContainer> containers, int index)
        {
            // Relies on saved entry index matching the item built from container index; the saved
            // container number must index into containers.
            var containerNumber = _state.SwapItemPositions[index].CurrentContainerNumber;
            item.transform.SetParent(containers[containerNumber].transform);
            item.GetSwapItemInfo.CurrentContainerNumber = containerNumber;
            item.transform.localPosition = Vector3.zero;
            item.CheckSwapState();
        }
        
        private void SetStoryTold(int dialogueNumber)
        {
            // Same hand-off to the swap phase as the first stage, but no lock is taken during the
            // panel fade.
            _state.IsStoryTold = true;
            _isStoryTold = true;
            
            _dialogueTranscription.OnDialogueEnd -= SetStoryTold;
            
            _dialoguePanel.DOFade(0f, TWEEN_TIME).OnComplete(
                () =>
                {
                    _dialoguePanel.gameObject.SetActive(false);
                    SetUpSwapItems();
                });
            
            OnStateUpdate?.Invoke(_state);
        }

        private void PlayDialogue(int dialogueNumber)
        {
            _dialogueTranscription.SetDialogueIndex(dialogueNumber);
            _dialogueTranscription.PlayDialogue();
            _dialoguePanel.DOFade(1f, TWEEN_TIME);
            PlayStoryAnimation(dialogueNumber);
        }
        
        private void PlayGiveRingAnimation()
        {            
            // Releases the swap controller's lock and plays the ring animation with no crossfade.
            // When it ends, the static pose loops, completion is reported and the stage is hidden;
            // the stage's own lock is released here only in replay mode.
            LockController.Instance.UnLock(_swapController);
            var animation = _main.AnimationState.SetAnimation(0, _giveQueensSignetRing, false);
            
            animation.Complete += a =>
            {
                _main.AnimationState.SetAnimation(0, _constanceStatic, true);
                OnStageCompleted?.Invoke();
                gameObject.SetActive(false);
                
                if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayMG)
                    LockController.Instance.UnLock(this);
            };
            
            animation.MixDuration = 0;
        }
        
        private void PlayStoryAnimation(int dialogueNumber)
        {
            // Locks input for the line lock time, then plays the line's lip-sync clip.
            // dialogueNumber must index into ConstanceLipSyncs.
            StartCoroutine(LockWithDelayedUnlock());
            
            var trackEntry = _main.AnimationState.SetAnimation(0,
                _secondStageAnimationNames.ConstanceLipSyncs[dialogueNumber], false);

            trackEntry.Complete += a =>
            {
                _main.AnimationState.SetAnimation(0, _constanceStatic, false);
            };
            
            trackEntry.MixDuration = 0f;
        }
        
        private void StopStoryAnimation()
        {
            // Snaps to the static pose at line end without mixing.
            var trackEntry = _main.AnimationState.SetAnimation(0, _constanceStatic, false);
            trackEntry.MixDuration = 0;
        }
        
        private IEnumerator LockWithDelayedUnlock()
        {
            LockController.Instance.Lock(this);
            
            yield return new WaitForSeconds(_dialogueTranscription.GetDialogueLineLockTime);
            
            LockController.Instance.UnLock(this);
        }
    }
}
