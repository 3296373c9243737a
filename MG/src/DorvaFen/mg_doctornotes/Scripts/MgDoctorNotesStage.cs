/*
 * Runs a notebook puzzle stage where pieces are dragged, or clicked in click mode, onto slots, and
 * page buttons move through the notebook. Init subscribes each piece's OnDragStart to
 * PrepareToDrag, which starts a drag coroutine that calls UpdateDragPosition on each step and
 * EndDrag at the end. EndDrag hands over to CheckPieceDrag, which removes a filled slot's index
 * from the inherited _state and raises OnStateUpdate. A non-empty _pagesAnimation switches to
 * animated mode: pages play step lists, and the stage is won on the last page. Otherwise pages
 * cross-fade with DOTween, and the stage is won once every slot is filled.
 */
using DG.Tweening;
using MG;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace DorvaFen.mg_doctornotes.Scripts
{
    public class MgDoctorNotesStage : AMgStageController<MgDoctorNotesStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Each entry pairs a piece with an optional slot, and entries without a slot are never
        /// listed in PiecesIndexes. One piece may sit in several entries and stays active until all
        /// of those slots are filled.
        /// </summary>
        [SerializeField] private PuzzlesGroups[] _puzzlesGroups;
        [SerializeField] private CanvasGroup[] _pages;
        /// <summary>
        /// When non-empty, this turns on animated mode and is indexed by the page being left, not
        /// the page being entered.
        /// </summary>
        [SerializeField] private PageAnimation[] _pagesAnimation;
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private CanvasGroup _noteBook;
        [SerializeField] private AudioClip _bookButtonClickSound;
        [SerializeField] private AudioClip _onPiecePlaced;
        /// <summary>
        /// True means a piece is selected by clicking and never follows the pointer. False means
        /// the piece is dragged under the pointer and tweens back to its start after each drop.
        /// </summary>
        [SerializeField] private bool _isClickStage;

        private const float TWEEN_TIME = 0.3f;
        private const float TWEEN_TIME_LONG = 0.8f;
        /// <summary>
        /// Started in PrepareToDrag and stopped by CheckPieceDrag once a drop lands on a slot.
        /// </summary>
        private Coroutine _dragCoroutine;
        private MgDoctorNotesPiece _currentPiece;
        /// <summary>
        /// Tracks the page last reached with the book buttons, so GetDefaultState can keep that
        /// page across a reset in animated mode.
        /// </summary>
        private int _currentPageIndex;

        [Serializable]
        public class PuzzlesGroups
        {
            [SerializeField] private MgDoctorNotesPiece _piece;
            [SerializeField] private MgDoctorNotesSlot _slot;

            public MgDoctorNotesPiece GetPiece => _piece;
            public MgDoctorNotesSlot GetSlot => _slot;
        }

        [Serializable]
        public class PageAnimation
        {
            public List<ActionStep> ForwardSteps;
            public List<ActionStep> BackSteps;
        }
        
        public class State : IMgStageState
        {
            public int CurrentPageIndex { get; set; }
            /// <summary>
            /// Indices into _puzzlesGroups whose slot still waits for its piece; an empty list
            /// means every slot is filled.
            /// </summary>
            public List<int> PiecesIndexes { get; set; }
        }

        public override void Init()
        {
            foreach (PuzzlesGroups element in _puzzlesGroups)
            {
                // Subscribes only when no handler exists yet, so calling Init again does not
                // deliver each drag start to PrepareToDrag twice.
                if (element.GetPiece.OnDragStart == null)
                {
                    element.GetPiece.OnDragStart += PrepareToDrag;
                }
            }

            // In fade mode every page starts hidden and transparent, and SetCurrentPage later
            // fades the current page in.
            if (_pagesAnimation.Length == 0)
            {
                foreach (CanvasGroup element in _pages)
                {
                    element.gameObject.SetActive(false);
                    element.alpha = 0;
                }
            }

            // A single page needs no navigation, so the buttons stay hidden and get no listeners;
            // LoadButtons skips this case too.
            if (_pages.Length == 1)
            {
                _leftButton.gameObject.SetActive(false);
                _rightButton.gameObject.SetActive(false);
                return;
            }

            // Each button moves one page, and CheckBookButtonClick clamps the result to the valid
            // range.
            _leftButton.onClick.AddListener(() => CheckBookButtonClick(-1));
            _rightButton.onClick.AddListener(() => CheckBookButtonClick(1));
        }

        /// <summary>
        /// Lists every group that has a slot as unfilled. For example, groups [slot, no slot, slot]
        /// give PiecesIndexes [0, 2].
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            State state = new State();

            if (_pagesAnimation.Length != 0)
            {
                if (_currentPageIndex != 0)
                {
                    state.CurrentPageIndex = _currentPageIndex;
                }
            }

            state.PiecesIndexes = new List<int>();

            for (int i = 0; i < _puzzlesGroups.Length; i++)
            {
                if (_puzzlesGroups[i].GetSlot != null)
                {
                    state.PiecesIndexes.Add(i);
                }
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Hiding in fade mode also hides the current page. UpdateState only fades the new
            // state's page, so without this the page shown before the reset would stay visible.
            _noteBook.DOFade(isVisible ? 1 : 0, TWEEN_TIME_LONG).OnComplete(() =>
            {
                if (isVisible == false && _pagesAnimation.Length == 0)
                {
                    _pages[_state.CurrentPageIndex].alpha = 0;
                    _pages[_state.CurrentPageIndex].gameObject.SetActive(false);
                }

                onComplete?.Invoke();
            });
        }

        public override void EndStage(Action onComplete)
        {
            foreach (PuzzlesGroups element in _puzzlesGroups)
            {
                element.GetPiece.gameObject.SetActive(false);
            }

            base.EndStage(onComplete);
        }

        /// <summary>
        /// For example, with 4 pages in animated mode the stage is won only when CurrentPageIndex
        /// is 3.
        /// </summary>
        public override bool CheckWin()
        {
            if (_pagesAnimation.Length != 0)
            {
                return _state.CurrentPageIndex == _pages.Length - 1;
            }

            return AreAllPiecesPlaced;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // In animated mode Skip jumps to the last page with direction 0, which activates the
            // pages without playing steps, and completes at once.
            if (_pagesAnimation.Length != 0)
            {
                _state.PiecesIndexes.Clear();
                _state.CurrentPageIndex = _pages.Length - 1;
                SetCurrentPage(_state.CurrentPageIndex, 0, default);

                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
                
                yield break;
            }

            // In fade mode the notebook fades out, every piece is hidden and every slot shows its
            // text, and completion is raised only after the fade back in. The coroutine itself
            // returns after one frame without waiting for these tweens.
            _noteBook.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                foreach (PuzzlesGroups element in _puzzlesGroups)
                {
                    element.GetPiece.gameObject.SetActive(false);
                    if (element.GetSlot != null)
                    {
                        element.GetSlot.SetTextState(true);
                    }
                }

                _state.PiecesIndexes.Clear();
                OnStateUpdate?.Invoke(_state);
                _noteBook.DOFade(1, TWEEN_TIME).OnComplete(() => OnStageCompleted?.Invoke());
            });
            yield return null;
        }

        /// <summary>
        /// Replaces the state and redraws the pieces and page from it. Slot raycasts stay off until
        /// a piece is picked up.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            LoadGroups();
            SetCurrentPage(_state.CurrentPageIndex, 0, default);
            SetSlotsState(state: false);
        }

        private bool AreAllPiecesPlaced => _state.PiecesIndexes.Count == 0;

        private void LoadGroups()
        {
            for (int i = 0; i < _puzzlesGroups.Length; i++)
            {
                // After a win every piece is hidden. Otherwise a piece shows if its group has no
                // slot or its slot is still unfilled, and a slot shows its text exactly when its
                // piece is hidden.
                bool isPieceActive = !CheckWin() && (_puzzlesGroups[i].GetSlot == null || _state.PiecesIndexes.Contains(i));
                _puzzlesGroups[i].GetPiece.gameObject.SetActive(isPieceActive);
                _puzzlesGroups[i].GetPiece.SetHighlightState(false);
                
                if (_puzzlesGroups[i].GetSlot != null)
                {
                    _puzzlesGroups[i].GetSlot.SetTextState(isPieceActive == false);
                }
            }
        }

        private void PrepareToDrag(MgDoctorNotesPiece piece)
        {
            // Picking the piece that is already held cancels the selection and stops the slots
            // from taking raycasts.
            if (_currentPiece == piece)
            {
                StopAllCoroutines();
                _currentPiece.SetHighlightState(false);
                _currentPiece = null;

                SetSlotsState(state: false);
                return;
            }
            
            // In click mode a new pick replaces the old one, so the old drag coroutine is stopped
            // and the old piece's raycast and highlight are restored.
            if (_currentPiece != null && _isClickStage)
            {
                StopAllCoroutines();
                _currentPiece.SetRaycastTargetState(true);
                _currentPiece.SetHighlightState(false);
            }

            _currentPiece = piece;

            // While dragged, the piece ignores raycasts so the pointer reaches the slots beneath
            // it. It also becomes the last sibling so it draws on top.
            if (_isClickStage == false)
            {
                _currentPiece.SetRaycastTargetState(false);
                _currentPiece.transform.SetAsLastSibling();
            }

            // Slots take raycasts only while a piece is held.
            SetSlotsState(true);
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag));
        }

        private void UpdateDragPosition(DRAGTYPE obj)
        {
            // Pausing or losing focus aborts the pick. Click mode just drops the selection, while
            // drag mode snaps the piece home with no tween.
            if (_isClickStage)
            {
                if (TimeManager.Pause || Application.isFocused == false)
                {
                    StopAllCoroutines();
                    _currentPiece.SetHighlightState(false);
                    _currentPiece = null;
                }
                return;
            }

            if (TimeManager.Pause || Application.isFocused == false)
            {
                StopAllCoroutines();
                _currentPiece.ReturnToStartPosition(0, default);
                _currentPiece = null;
                return;
            }

            // Shows the grab cursor while the piece follows the pointer; EndDrag restores the
            // default cursor.
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
            Vector2 pointerPosition = DragDropHelpMethods.GetPointerPosition();
            _currentPiece.transform.position = pointerPosition;
        }

        private void EndDrag(DRAGTYPE obj)
        {
            CursorManager.Instance.ShowCursor();
            CheckPieceDrag();
        }

        private void SetSlotsState(bool state)
        {
            foreach (PuzzlesGroups element in _puzzlesGroups)
            {
                if (element.GetSlot != null)
                {
                    element.GetSlot.SetRaycastTargetSate(state);
                }
            }
        }

        private void CheckBookButtonClick(int direction = 1)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_bookButtonClickSound);

            // The old index is kept so SetCurrentPage knows which page to fade out or which step
            // list to play. For example, with 3 pages at index 2, a right click clamps to 2 and
            // the same page is faded out and back in.
            int previousPageIndex = _state.CurrentPageIndex; 
            _state.CurrentPageIndex = _currentPageIndex = Mathf.Clamp(_state.CurrentPageIndex + direction, 0, _pages.Length - 1);
            SetCurrentPage(previousPageIndex, TWEEN_TIME, direction);

            OnStateUpdate?.Invoke(_state);
        }

        private void SetCurrentPage(int previousPageIndex, float tweenTime, int direction = 0)
        {
            LoadButtons();
            if (_pagesAnimation.Length != 0)
            {
                // Direction 0 restores a page without animation: pages 0 through the current one
                // are active and later ones are inactive.
                if (direction == 0)
                {
                    for (int i = 0; i < _pages.Length; i++)
                    {
                        bool isActive = i <= _state.CurrentPageIndex;
                        _pages[i].gameObject.SetActive(isActive);
                    }
                    return;
                }

                LockController.Instance.Lock(this);
                // Moving forward from page 1 to 2 plays _pagesAnimation[1].ForwardSteps, and
                // moving back from 2 to 1 plays _pagesAnimation[2].BackSteps. Input stays locked
                // until the steps finish.
                List<ActionStep> animation = direction == 1 ? _pagesAnimation[previousPageIndex].ForwardSteps : _pagesAnimation[previousPageIndex].BackSteps;
                Executor.Execute(animation, gameObject, () =>
                {
                    OnStageCompleted?.Invoke();
                    LockController.Instance.UnLock(this);
                });
                return;
            }
            
            // In fade mode the old page fades out before the new one is activated and faded in.
            // When both indices are equal, the same page simply fades out and back in.
            _pages[previousPageIndex].DOFade(0, tweenTime).OnComplete(() =>
            {
                _pages[previousPageIndex].gameObject.SetActive(false);
                _pages[_state.CurrentPageIndex].gameObject.SetActive(true);
                
                _pages[_state.CurrentPageIndex].DOFade(1, tweenTime).OnComplete(() => LockController.Instance.UnLock(this));
            });
        }

        private void LoadButtons()
        {
            if (_pages.Length == 1)
            {
                return;
            }

            // In animated mode the last page hides both buttons, so the book cannot turn back from
            // the winning page.
            if (_pagesAnimation.Length != 0 && _state.CurrentPageIndex == _pages.Length - 1)
            {
                _leftButton.gameObject.SetActive(false);
                _rightButton.gameObject.SetActive(false);
                return;
            }

            _leftButton.interactable = _state.CurrentPageIndex > 0;
            _rightButton.interactable = _state.CurrentPageIndex < _pages.Length - 1;

            if (_pagesAnimation.Length != 0)
            {
                // In animated mode the turn onto the last page also needs every slot filled. For
                // example, with 4 pages the right button at index 2 is enabled only when
                // PiecesIndexes is empty.
                _rightButton.interactable = _state.CurrentPageIndex < _pages.Length - 2 || AreAllPiecesPlaced;
            }
        }

        private void CheckPieceDrag()
        {
            // Takes the first group whose slot reports the pointer above it, or -1 when the
            // pointer is over no slot.
            int slotIndex = Array.FindIndex(_puzzlesGroups, x => x.GetSlot != null && x.GetSlot.IsAbove);

            // In drag mode the piece always tweens back to its start with input locked, whether or
            // not the drop matched.
            if (_isClickStage == false)
            {
                LockController.Instance.Lock(this);
                _currentPiece.ReturnToStartPosition(TWEEN_TIME, () => LockController.Instance.UnLock(this));
            }

            if (slotIndex == -1)
            {
                // With no slot under the pointer, drag mode ends the drag, while click mode keeps
                // the current selection.
                if (_isClickStage == false)
                {
                    _currentPiece = null;
                    StopCoroutine(_dragCoroutine);
                }
                return;
            }

            SetSlotsState(false);
            _currentPiece.SetHighlightState(false);
            StopCoroutine(_dragCoroutine);

            // Collects every group that holds this piece; for example, a piece used in groups 1
            // and 3 gives [1, 3].
            int[] activePiecesIndexes = _puzzlesGroups
                .Select((value, index) => new { value, index })
                .Where(pair => pair.value.GetPiece == _currentPiece)
                .Select(pair => pair.index)
                .ToArray();

            if (_puzzlesGroups[slotIndex].GetSlot != null && activePiecesIndexes.Contains(slotIndex))
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onPiecePlaced);

                _puzzlesGroups[slotIndex].GetSlot.SetTextState(true);
                _state.PiecesIndexes.Remove(slotIndex);
                OnStateUpdate?.Invoke(_state);
                LoadButtons();

                // The piece stays while any of its slots is unfilled, and this return also keeps
                // it as _currentPiece. For example, after filling slot 1 of [1, 3], slot 3 is
                // still pending.
                if (activePiecesIndexes.Any(index => _state.PiecesIndexes.Contains(index)))
                {
                    return;
                }

                _currentPiece.gameObject.SetActive(false);
                OnStageCompleted?.Invoke();
            }
            else
            {
                // A slot that does not belong to this piece plays its wrong animation along with
                // the piece, and PiecesIndexes stays unchanged.
                _currentPiece.SetHighlightState(false);
                _currentPiece.PlayWrongAnimation();
                _puzzlesGroups[slotIndex].GetSlot.PlayWrongAnimation(TWEEN_TIME);
            }

            _currentPiece = null;
        }

        /// <summary>
        /// Disabling only the component does not end its coroutines, so the drag loop is stopped
        /// here explicitly.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
        }
    }
}
