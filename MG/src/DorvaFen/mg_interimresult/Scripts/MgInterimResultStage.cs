/*
 * Runs a puzzle stage with a scrolling strip of photo pieces, each paired with a slot in a paged
 * notebook. Dragging a piece lifts it out of the strip. Dropping it while its own slot reports
 * IsAbove hides the piece, shows the slot text and removes its group index from
 * State.PiecesIndexes. The stage is won once that list is empty. Up and down buttons scroll the
 * strip one piece height at a time, and left and right buttons flip notebook pages, each saving
 * its index in State and raising OnStateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_interimresult.Scripts
{
    public class MgInterimResultStage : AMgStageController<MgInterimResultStage.State>
    {
        /// <summary>
        /// Each entry pairs a draggable piece with its target slot. The entry's array position is
        /// the index stored in State.PiecesIndexes.
        /// </summary>
        [SerializeField] private PuzzlesGroups[] _puzzlesGroups;
        [SerializeField] private CanvasGroup[] _pages;
        [SerializeField] private ScrollRect _photoScroll;
        [SerializeField] private Slider _slider;
        [SerializeField] private Button _upButton;
        [SerializeField] private Button _downButton;
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private VerticalLayoutGroup _verticalLayout;
        [SerializeField] private CanvasGroup _noteBook;

        [SerializeField] private AudioClip _phoneButtonClickSound;
        [SerializeField] private AudioClip _bookButtonClickSound;
        [SerializeField] private AudioClip _onPiecePlaced;

        private const float TWEEN_TIME = 0.3f;
        private const float TWEEN_TIME_LONG = 0.8f;
        /// <summary>
        /// Height of one piece image, taken from the first group. The strip moves by this much per
        /// photo index.
        /// </summary>
        private float _scrollStep;
        /// <summary>
        /// Sibling position of the piece being dragged, saved so the piece can be put back at the
        /// same place in the strip.
        /// </summary>
        private int _currentPieceIndex;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            // Requires at least one group, and treats every piece as having the first piece's
            // height.
            _scrollStep = _puzzlesGroups[0].GetPiece.GetImage.rectTransform.rect.height;
            foreach (var piecePair in _puzzlesGroups)
            {
                piecePair.GetPiece.OnDragStart += PrepareToDrag;
                piecePair.GetPiece.OnDragEnd += CheckPieceDrag;
            }

            // Up moves the photo index back by one and down moves it forward by one.
            _upButton.onClick.AddListener(() => CheckPhoneButtonClick(-1));
            _downButton.onClick.AddListener(() => CheckPhoneButtonClick(1));
            _leftButton.onClick.AddListener(() => CheckBookButtonClick(-1));
            _rightButton.onClick.AddListener(() => CheckBookButtonClick(1));
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            // Every group starts unsolved. For example, three groups give [0, 1, 2].
            state.PiecesIndexes = new List<int>();
            for (int i = 0; i < _puzzlesGroups.Length; i++)
            {
                state.PiecesIndexes.Add(i);
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _noteBook.DOFade(isVisible ? 1 : 0, TWEEN_TIME_LONG).OnComplete(() =>
            {
                if (!isVisible)
                {
                    // Leaves the current page hidden after a reset fade-out. UpdateState's
                    // SetCurrentPage later reactivates that page and fades it in.
                    _pages[_state.CurrentPageIndex].alpha = 0;
                    _pages[_state.CurrentPageIndex].gameObject.SetActive(false);
                }
                
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.PiecesIndexes.Count == 0;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Fades the notebook out, marks every group solved while it is hidden, clears the
            // unsolved list and publishes the state. It then fades the notebook back in before
            // raising completion.
            _noteBook.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                foreach (PuzzlesGroups pair in _puzzlesGroups)
                {
                    pair.GetPiece.gameObject.SetActive(false);
                    pair.GetSlot.SetTextState(true);
                }

                _upButton.interactable = false;
                _downButton.interactable = false;
                
                _state.PiecesIndexes.Clear();
                OnStateUpdate?.Invoke(_state);
                
                _noteBook.DOFade(1, TWEEN_TIME).OnComplete(() => { OnStageCompleted?.Invoke(); });
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            LoadGroups();
            // Passing the current page as the previous one with zero tween time fades it out and
            // back in at once, which reactivates and shows it.
            SetCurrentPage(_state.CurrentPageIndex, 0);
            SetCurrentPhoto();
        }

        private void LoadGroups()
        {
            for (int i = 0; i < _puzzlesGroups.Length; i++)
            {
                // A group whose index is no longer in PiecesIndexes counts as solved, so its piece
                // is hidden and its slot text is shown.
                bool completed = !_state.PiecesIndexes.Contains(i);
                _puzzlesGroups[i].GetPiece.gameObject.SetActive(!completed);
                _puzzlesGroups[i].GetSlot.SetTextState(completed);
            }

            // Repositions the remaining pieces now instead of at the next layout pass, so the
            // scroll offsets set afterwards match the actual positions.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_verticalLayout.transform as RectTransform);
        }

        private void CheckPhoneButtonClick(int direction = 1)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_phoneButtonClickSound);
            
            // The upper bound is the unsolved count minus two. For example, 5 unsolved pieces
            // allow photo indexes 0 to 3.
            _state.CurrentPhotoIndex = Mathf.Clamp(_state.CurrentPhotoIndex + direction, 0, _state.PiecesIndexes.Count - 2);
            SetCurrentPhoto();
            OnStateUpdate?.Invoke(_state);
        }

        private void SetCurrentPhoto()
        {
            // The content's y offset is the photo index times the piece height, so index 2 with
            // 150-unit pieces gives 300.
            _photoScroll.content.anchoredPosition = new Vector2(_photoScroll.content.anchoredPosition.x,
                _state.CurrentPhotoIndex * _scrollStep);
            // Maps the photo index onto the slider's 0–1 range. For example, index 2 with 5
            // unsolved pieces gives 2/3 ≈ 0.67.
            _slider.value = (float) _state.CurrentPhotoIndex / (_state.PiecesIndexes.Count - 2);

            _upButton.interactable = _state.CurrentPhotoIndex > 0;
            _downButton.interactable = _state.CurrentPhotoIndex < _state.PiecesIndexes.Count - 2;
        }

        private void PrepareToDrag(MgInterimResultPiece piece)
        {
            // With the layout disabled, the remaining pieces do not close up the gap while the
            // piece is away.
            _verticalLayout.enabled = false;
            _currentPieceIndex = piece.transform.GetSiblingIndex();
            // Moves the piece to an ancestor two levels above the scroll content so it can be
            // dragged outside the strip.
            piece.transform.SetParent(_photoScroll.content.parent.parent);
        }

        private void CheckBookButtonClick(int direction = 1)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_bookButtonClickSound);
            
            int previousIndex = _state.CurrentPageIndex;
            _state.CurrentPageIndex = Mathf.Clamp(_state.CurrentPageIndex + direction, 0, _pages.Length - 1);
            // Passing the old index makes the old page fade out before the new one fades in. At an
            // edge the two indexes are equal, so the same page fades out and back in.
            SetCurrentPage(previousIndex, TWEEN_TIME);
            OnStateUpdate?.Invoke(_state);
        }

        private void SetCurrentPage(int previousPageIndex, float tweenTime)
        {
            // The lock is released only after the new page has finished fading in. The buttons
            // update right away.
            LockController.Instance.Lock(this);
            _pages[previousPageIndex].DOFade(0, tweenTime).OnComplete(() =>
            {
                _pages[previousPageIndex].gameObject.SetActive(false);
                _pages[_state.CurrentPageIndex].gameObject.SetActive(true);
                _pages[_state.CurrentPageIndex].DOFade(1, tweenTime).OnComplete(() => { LockController.Instance.UnLock(this); });
            });

            LoadButtons();
        }

        private void LoadButtons()
        {
            _leftButton.interactable = _state.CurrentPageIndex > 0;
            _rightButton.interactable = _state.CurrentPageIndex < _pages.Length - 1;
        }

        private void CheckPieceDrag(MgInterimResultPiece piece)
        {
            LockController.Instance.Lock(this);
            // Only the dropped piece's own slot decides success, so a drop over another group's
            // slot is treated as a miss.
            int currentPuzzleGroupIndex = Array.FindIndex(_puzzlesGroups, x => x.GetPiece == piece);
            if (_puzzlesGroups[currentPuzzleGroupIndex].GetSlot.IsAbove)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onPiecePlaced);

                piece.DoScalePiece(0, () =>
                {
                    piece.gameObject.SetActive(false);
                    _verticalLayout.enabled = true;
                    // The position is reset instantly while the piece is hidden, so it sits at its
                    // start point if shown again.
                    piece.ReturnToStartPosition(0);
                    _puzzlesGroups[currentPuzzleGroupIndex].GetSlot.SetTextState(true);
                    _state.PiecesIndexes.Remove(currentPuzzleGroupIndex);

                    // Putting the piece back at its saved sibling index keeps the strip in its
                    // original order.
                    piece.transform.SetParent(_photoScroll.content);
                    piece.transform.SetSiblingIndex(_currentPieceIndex);
                    OnStateUpdate?.Invoke(_state);
                
                    LockController.Instance.UnLock(this);
                    // Unlocks before raising completion so that the stage is not left locked once
                    // it is won.
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            }
            else
            {
                // On a miss the piece tweens back and is then reinserted into the strip at its
                // saved position.
                piece.ReturnToStartPosition(TWEEN_TIME, () =>
                {
                    piece.transform.SetParent(_photoScroll.content);
                    piece.transform.SetSiblingIndex(_currentPieceIndex);
                    LockController.Instance.UnLock(this);
                });
            }
        }


        /// <summary>
        /// Saved progress: the photo scroll index, the open notebook page and the indexes of the
        /// groups still unsolved.
        /// </summary>
        public class State : IMgStageState
        {
            public int CurrentPhotoIndex { get; set; }
            public int CurrentPageIndex { get; set; }
            public List<int> PiecesIndexes { get; set; }
        }
    }
}
