/*
 * Stage controller for a proof puzzle on a phone: each PuzzleGroup links a phone button, a
 * draggable piece, its target slot and a page. Buttons switch the visible page with a fade, and a
 * piece dropped on its own slot is hidden, the slot's item appears and its index leaves
 * State.PiecesIndexes. The list holds the indexes still unplaced, so an empty list means the stage
 * is won, and UpdateState rebuilds the scene from it. The LockController lock is held while a page
 * fade or a drop is being resolved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mmg_proof.Scripts
{
    [Serializable]
    public class PuzzleGroup
    {
        [SerializeField] private MmgProofPhoneButton _button;
        [SerializeField] private MmgProofPiece _piece;
        [SerializeField] private MmgProofSlot _slot;
        [SerializeField] private CanvasGroup _page;

        public MmgProofPhoneButton GetButton => _button;
        public MmgProofPiece GetPiece => _piece;
        public MmgProofSlot GetSlot => _slot;
        public CanvasGroup GetPage => _page;
    }
    
    public class MmgProofStage : AMgStageController<MmgProofStage.State>
    {
        [SerializeField] private PuzzleGroup[] _puzzleGroups;
        [SerializeField] private CanvasGroup _phone;
        [SerializeField] private AudioClip _phoneButtonClickSound;
        [SerializeField] private AudioClip _pieceClickSound;
        [SerializeField] private AudioClip _onPiecePlaced;
        
        private CanvasGroup _currentPage;
        private const float TWEEN_TIME = 0.3f;
        private const float TWEEN_TIME_LONG = 0.4f;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            // Subscribes each piece's drag events; the piece is passed back to CheckPieceDrag,
            // which finds its group by reference.
            foreach (PuzzleGroup puzzleGroup in _puzzleGroups)
            {
                puzzleGroup.GetPiece.OnDragStart += () =>
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_pieceClickSound);
                };
                puzzleGroup.GetPiece.OnDragEnd += CheckPieceDrag;
            }
            
            foreach (PuzzleGroup puzzleGroup in _puzzleGroups)
            {
                // Each iteration captures its own puzzleGroup, so every button opens its own page.
                puzzleGroup.GetButton.OnMouseClick += (handler) =>
                {
                    ChangePage(puzzleGroup);
                };
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // All indexes start unplaced: with three groups the list is 0, 1, 2.
            State state = new State();
            state.PiecesIndexes = new List<int>();
            for (int i = 0; i < _puzzleGroups.Length; i++)
            {
                state.PiecesIndexes.Add(i);
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _phone.DOFade(isVisible ? 1 : 0, TWEEN_TIME_LONG).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.PiecesIndexes.Count == 0;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Changes are made while the phone is faded out: all pieces hide, all slot items show,
            // the list is emptied and reported, and completion fires only after the phone fades
            // back in. The coroutine yields once and does not wait for the tweens.
            _phone.DOFade(0, TWEEN_TIME_LONG).OnComplete(() =>
            {
                foreach (PuzzleGroup puzzleGroup in _puzzleGroups)
                {
                    puzzleGroup.GetPiece.gameObject.SetActive(false);
                    puzzleGroup.GetSlot.SetItemState(true);
                }
                
                _state.PiecesIndexes.Clear();
                OnStateUpdate?.Invoke(_state);
                
                _phone.DOFade(1, TWEEN_TIME_LONG).OnComplete(() =>
                {
                    OnStageCompleted?.Invoke();
                });
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // LoadGroups must run after _state is assigned, since it reads PiecesIndexes.
            LoadGroups();
            SetStartPage();
        }

        private void ChangePage(PuzzleGroup puzzleGroup)
        {
            // The click sound plays even when the button's page is already showing.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_phoneButtonClickSound);
            if (_currentPage == puzzleGroup.GetPage)
            {
                return;
            }
            LockController.Instance.Lock(this);
            // Fades the old page to 0, swaps the active object, then fades the new page from its
            // current alpha to 1; the lock spans both tweens.
            _currentPage.DOFade(0, TWEEN_TIME_LONG).OnComplete(() =>
            {
                _currentPage.gameObject.SetActive(false);
                _currentPage = puzzleGroup.GetPage;
                _currentPage.gameObject.SetActive(true);
                _currentPage.DOFade(1, TWEEN_TIME_LONG).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
            });
        }

        private void SetStartPage()
        {
            // Only the first group's page starts visible; the others get alpha 0 so a later
            // ChangePage fades them in from transparent.
            _currentPage = _puzzleGroups[0].GetPage;
            foreach (PuzzleGroup puzzleGroup in _puzzleGroups)
            {
                bool state = puzzleGroup == _puzzleGroups[0];
                puzzleGroup.GetPage.gameObject.SetActive(state);
                puzzleGroup.GetPage.alpha = state ? 1 : 0;
            }
        }

        private void LoadGroups()
        {
            for (int i = 0; i < _puzzleGroups.Length; i++)
            {
                // A listed index means the piece is still unplaced, so the piece shows and the
                // slot item hides; once placed, the reverse holds.
                bool state = _state.PiecesIndexes.Contains(i);
                _puzzleGroups[i].GetPiece.gameObject.SetActive(state);
                _puzzleGroups[i].GetSlot.SetItemState(!state);
                // First sibling puts unplaced pieces behind their siblings until one is picked up.
                _puzzleGroups[i].GetPiece.transform.SetAsFirstSibling();
            }
        }
        
        private void CheckPieceDrag(MmgProofPiece piece)
        {
            LockController.Instance.Lock(this);
            // Groups are matched by piece reference, so index is the group's position in
            // _puzzleGroups.
            int index = Array.FindIndex(_puzzleGroups, x => x.GetPiece == piece);
            if (_puzzleGroups[index].GetSlot.IsAbove)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onPiecePlaced);
                piece.gameObject.SetActive(false);
                // The hidden piece is snapped back at once, restoring its start position and full
                // scale.
                piece.ReturnToStartPosition(0);
                _puzzleGroups[index].GetSlot.SetItemState(true);
                // Remove takes the value, not a position: placing piece 1 turns 0, 1, 2 into 0, 2.
                _state.PiecesIndexes.Remove(index);
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
                
                // The win test runs after the state is reported and the lock released; it is true
                // once the list is empty.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
                
                return;
            }
            // A drop anywhere but the piece's own slot sends it back over 0.3 seconds, puts it
            // behind its siblings and only then releases the lock.
            piece.ReturnToStartPosition(TWEEN_TIME, () =>
            {
                piece.transform.SetAsFirstSibling();
                LockController.Instance.UnLock(this);
            });
        }
        
        public class State : IMgStageState 
        {
            public List<int> PiecesIndexes { get; set; }
        }
    }
}
