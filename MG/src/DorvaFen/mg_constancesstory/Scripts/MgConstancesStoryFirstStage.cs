/*
 * Runs the first stage of a story mini-game. A dialogue plays first, with a lip-sync clip for each
 * line. When the dialogue ends, the panel fades out and swap items are laid into containers for
 * the player to sort. Progress lives in State (correct-swap count, saved item positions and two
 * flags); each step updates it and broadcasts it through OnStateUpdate so the stage can resume.
 * BeginStage picks the dialogue or the swap phase from IsStoryTold, SetStoryTold leads from one to
 * the other, and UpdateCorrectChoicesCount reports completion once every item sits in its correct
 * container.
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
    public class MgConstancesStoryFirstStage : AMgStageController<MgConstancesStoryFirstStage.State>
    {
        /// <summary>
        /// Progress handed out through OnStateUpdate and restored through UpdateState.
        /// SwapItemPositions is ordered like _swapItems, so entry i describes the item built from
        /// container i.
        /// </summary>
        public class State : IMgStageState
        {
            public int CorrectChoicesCount { get; set; }
            public List<MgConstancesStorySwapItemInfo> SwapItemPositions { get; set; }
            public bool IsSwapItemSet { get; set; }
            public bool IsStoryTold { get; set; }
        }

        [SerializeField] private CanvasGroup _swapElements;
        [SerializeField] private CanvasGroup _dialoguePanel;


        [SerializeField] private MgConstancesStorySwapController _swapController;
        /// <summary>
        /// The order of this list fixes container numbers: the item found in entry i gets
        /// StartContainerNumber i, and each entry's CorrectContainer is turned into an index into
        /// this same order.
        /// </summary>
        [SerializeField] private List<ContainersInfo> _containersInfo;
        [SerializeField] private FirstStageAnimationNames _firstStageAnimationNames;

        [SerializeField] private SkeletonAnimation _main;
        [SerializeField] private DialogueTranscription _dialogueTranscription;

        [SerializeField] private string _blockSkipBbtKey;
        /// <summary>
        /// When set, SpecialSkip is allowed at any point, including during the dialogue, and the
        /// reset path shows no refusal request.
        /// </summary>
        [SerializeField] private bool _isSkippableOnDialog;
        
        private List<MgConstancesStorySwapItem> _swapItems;
        private List<MgConstancesStoryContainer> _containers;

        /// <summary>
        /// Local mirrors of the state. _isStoryTold and _correctChoiceCount are loaded in
        /// BeginStage and raised by the handlers; SetVisibleForReset and Skip decide from these
        /// fields rather than from _state.
        /// </summary>
        private bool _isSwapItemSet = false;
        private bool _isStoryTold = false;

        private const float TWEEN_TIME = .5f;
        
        private int _correctChoiceCount;

        private Animation _constanceStatic;


        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public void SpecialSkip()
        {
            // Skipping is allowed while the swap phase is open and unfinished, or at any time when
            // _isSkippableOnDialog is set; otherwise the request keyed by _blockSkipBbtKey is
            // shown. _swapItems must already be built by GetDefaultState or SetUpSwapItems,
            // because its count is read here.
            if ((_state.IsStoryTold && (_state.CorrectChoicesCount != _swapItems.Count)) || _isSkippableOnDialog)
                StartCoroutine(Skip(IsSkippableInChain));
            else 
                InterfaceController.Instance.ShowBbtRequest(_blockSkipBbtKey);
        }
        
        public override void Init()
        {
            // Each call adds another handler to every event, so Init must run once or correct
            // swaps would be counted more than once.
            _swapController.OnCorrectSwap += UpdateCorrectChoicesCount;
            _swapController.OnSwap += SaveSwapPositions;
            
            _constanceStatic = _main.FindAnimation(_firstStageAnimationNames.constanceStatic);
            
            _dialogueTranscription.Init();
            _dialogueTranscription.OnDialogueLineStart += PlayStoryAnimation;
            _dialogueTranscription.OnDialogueLineEnd += StopStoryAnimation;
            _dialogueTranscription.OnDialogueEnd += SetStoryTold;
        }

        public override IMgStageState GetDefaultState()
        {
            // Builds a fresh state from the scene layout. Every item starts in its own container,
            // so for three containers the saved current numbers read 0, 1, 2.
            var state = new State { SwapItemPositions = new List<MgConstancesStorySwapItemInfo>() };
            
            InitiateSwapItemsAndContainers();
            
            foreach (var item in _swapItems)
                state.SwapItemPositions.Add(item.GetSwapItemInfo);
            
            return state;
        }
        
        public override void BeginStage(Action onComplete)
        {
            // The mirrors are restored before anything else because reset and skip read them, not
            // _state.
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
            // Reset only rewinds an unfinished swap phase. For example, with the story told and 1
            // of 3 items correct, items return to their start containers and the local count drops
            // to 0. In every other case (dialogue still running, or all items correct) nothing
            // moves and the current mirror values are written back into the state.
            if (_isStoryTold && (_correctChoiceCount != _swapItems.Count))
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
        
        public override void EndStage(Action onComplete)
        {
            // The lock keyed on this controller is held for the fade-out. It is released just
            // before the object is deactivated and the base end logic receives onComplete.
            LockController.Instance.Lock(this);
            
            _swapElements.DOFade(0f, TWEEN_TIME).OnComplete(
                () =>
                {
                    LockController.Instance.UnLock(this);
                    gameObject.SetActive(false);
                    base.EndStage(onComplete);
                });
        }
        
        public override bool CheckWin()
        {
            // Compares against the built item list, so the stage counts as won only after that
            // list exists and every item in it has been counted as correct.
            return _state.CorrectChoicesCount == _swapItems.Count;
        }
        
        public override IEnumerator Skip(bool isChained)
        {
            // Swaps are forced only once the swap phase has begun. During the dialogue, the
            // coroutine goes straight to marking all items correct. The wait lets the forced moves
            // finish before completion is announced.
            if (_isStoryTold)
            {
                _swapController.CorrectSwap();
                yield return new WaitForSeconds(_swapController.GetMoveDuration);
            }

            _state.CorrectChoicesCount = _swapItems.Count;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            _state = state;
        }

        private void UpdateCorrectChoicesCount()
        {
            LockController.Instance.UnLock(_swapController);
            
            // The state count and the local mirror rise together. Completion fires on the swap
            // that makes the state count equal the item count.
            _state.CorrectChoicesCount += 1;
            OnStateUpdate?.Invoke(_state);
            
            _correctChoiceCount += 1;
            if (CheckWin())            
                OnStageCompleted?.Invoke();            
        }

        private void SaveSwapPositions()
        {
            // Rewrites the saved positions in the swap controller's item order after each swap, so
            // a resumed stage can place items again through SetPosition.
            _state.SwapItemPositions.Clear();
            foreach (var item in _swapController.GetItems)
                _state.SwapItemPositions.Add(item.GetSwapItemInfo);
            
            OnStateUpdate?.Invoke(_state);
        }

        private void SetUpSwapItems()
        {
            // Items and containers are rebuilt from the scene before the swap controller receives
            // them, so its lists use the same indices as the saved positions.
            InitiateSwapItemsAndContainers();
            
            _swapElements.gameObject.SetActive(true);
            
            _swapController.Init(_swapItems, _containers);
            // A saved layout is applied at once and the lock taken in SetStoryTold is released
            // here. Without one, items tween into place and MoveToStartPositions releases the
            // lock.
            if (_state.IsSwapItemSet)
            {
                _isSwapItemSet = true;
                
                for (int i = 0; i < _swapItems.Count; i++)
                    SetPosition(_swapItems[i], _swapController.GetContainers, i);
                
                LockController.Instance.UnLock(this);
            }
            else
            {
                MoveToStartPositions();
            }
        }

        private void InitiateSwapItemsAndContainers()
        {
            // Example: with containers A, B, C and A's entry naming C as correct, the item from A
            // gets start and current number 0 and correct number 2. A CorrectContainer missing
            // from the list gives FindIndex's -1.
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
                // Each item tweens to its container's origin. The shared counter makes only the
                // last tween to finish mark the items as set, save the state and release the lock;
                // with 3 items that is the third completion.
                item.transform.DOLocalMove(Vector3.zero, _swapController.GetMoveDuration).OnComplete(() =>
                {
                    movedItemsCount++;
                    if (movedItemsCount == _swapItems.Count)
                    {
                        _state.IsSwapItemSet = true;
                        _isSwapItemSet = true;
                        OnStateUpdate?.Invoke(_state);

                        LockController.Instance.UnLock(this);
                    }
                });
            }
        }
        
        private void SetPosition(MgConstancesStorySwapItem item, List<MgConstancesStoryContainer> containers, int index)
        {
            // Entry index of the saved positions must belong to the item built from container
            // index, and the saved number must be a valid index into containers.
            var containerNumber = _state.SwapItemPositions[index].CurrentContainerNumber;
            item.transform.SetParent(containers[containerNumber].transform);
            item.GetSwapItemInfo.CurrentContainerNumber = containerNumber;
            item.transform.localPosition = Vector3.zero;
            item.CheckSwapState();
        }
        
        private void SetStoryTold(int dialogueNumber)
        {
            // Runs when the dialogue ends. It unsubscribes itself so the swap phase is built only
            // once, and it locks during the panel fade. The state update goes out immediately,
            // before the fade completes.
            _state.IsStoryTold = true;
            _isStoryTold = true;
            
            _dialogueTranscription.OnDialogueEnd -= SetStoryTold;
            
            LockController.Instance.Lock(this);            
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
        
        private void PlayStoryAnimation(int dialogueNumber)
        {
            // Each line locks input for the dialogue's line lock time. The lip-sync clip for the
            // line index plays with no crossfade, and the static pose returns when the clip
            // completes. dialogueNumber must be a valid index into ConstanceLipSyncs.
            StartCoroutine(LockWithDelayedUnlock());
            
            var trackEntry = _main.AnimationState.SetAnimation(0,
                _firstStageAnimationNames.ConstanceLipSyncs[dialogueNumber], false);

            trackEntry.Complete += a =>
            {
                _main.AnimationState.SetAnimation(0, _constanceStatic, false);
            };
            
            trackEntry.MixDuration = 0f;
        }

        private void StopStoryAnimation()
        {
            // Snaps to the static pose without mixing when a line ends, even if its lip-sync clip
            // is still running.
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
