/*
 * A clickable piece on a board of Cell objects. Clicking it raises OnSelect, and highlighting
 * shows the empty cells it can reach. MakeAMove fades the piece out, re-parents it to the chosen
 * cell and fades it back in. The piece knows its start cell and its one correct target; reaching
 * that target runs its configured action steps before OnMakeAMove reports the move and whether it
 * was correct. SetStartPosition and SetWinPosition place it instantly when state is restored, and
 * Init must run before input or moves are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace MG.MgGameofgreats
{
    [RequireComponent(typeof(PolygonCollider2D))]
    [RequireComponent(typeof(UIRaycastHandlerCollider2D))]
    [RequireComponent(typeof(Image))]

    public class Figurine : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private List<ListWrapper<Cell>> _move;
        [SerializeField]
        private Cell _startCell;
        [SerializeField]
        private Cell _rightMove;
        [SerializeField]
        private List<ActionStep> _onRightMove;
        [SerializeField]
        private AudioClip _clickSound;
        [SerializeField]
        private AudioClip _moveSound;

        private Collider2D _collider;
        private Image _image;

        public Cell RightMove => _rightMove;
        public event Action<Figurine> OnSelect;
        public event Action<Figurine, bool> OnMakeAMove;

        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _image = GetComponent<Image>();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
            OnSelect?.Invoke(this);
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }

        public void ShowPosibleMoves(bool state, Action onComplete = null)
        {
            // The lock is held for 0.3 s while the highlight changes, then released before
            // onComplete is called.
            LockController.Instance.Lock(this);
            StartCoroutine(WaitRoutine(0.3f, () =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }));

            for (int i = 0; i < _move.Count; i++)
                for (int j = 0; j < _move[i].Count; j++)
                {
                    // Stops scanning this line of cells at the first occupied one, so cells beyond
                    // it are never highlighted.
                    if (!_move[i][j].IsEmpty) break;

                    _move[i][j].ShowAdd(state);
                }
        }

        private IEnumerator WaitRoutine(float time, Action onComlete = null)
        {
            yield return new WaitForSeconds(time);
            onComlete?.Invoke();
        }

        public void SetWinPosition()
        {
            // Frees the start cell, marks the target occupied, and applies _onRightMove through
            // Executor.Load rather than Execute.
            _startCell.IsEmpty = true;
            transform.SetParent(_rightMove.transform, false);
            _rightMove.IsEmpty = false;
            Executor.Load(_onRightMove);
            SetInput(false);
        }

        public void SetStartPosition()
        {
            // The start cell counts as occupied only if this piece is active.
            _startCell.IsEmpty = !gameObject.activeSelf;
            transform.SetParent(_startCell.transform, false);
            _rightMove.IsEmpty = true;
            SetInput(true);
        }

        public void MakeAMove(Cell target, Action onComplete = null)
        {
            // Frees the start cell and hides the highlights before the 0.3 s fade-out and 0.3 s
            // fade-in.
            _startCell.IsEmpty = true;
            ShowPosibleMoves(false);
            _image.DOFade(0, 0.3f).OnComplete(() =>
            {
                transform.SetParent(target.transform, false);

                _image.DOFade(1, 0.3f).OnComplete(() =>
                {
                    // Input is turned off after every move, whether correct or not.
                    SetInput(false);

                    // Only the correct target becomes occupied and runs the action steps, after
                    // which OnMakeAMove fires with true; any other target fires it at once with
                    // false.
                    if (target == _rightMove)
                    {
                        target.IsEmpty = false;

                        Executor.Execute(_onRightMove, null, () =>
                        {
                            OnMakeAMove?.Invoke(this, target == _rightMove);
                            onComplete?.Invoke();
                        });
                    }
                    else
                    {
                        OnMakeAMove?.Invoke(this, target == _rightMove);
                        onComplete?.Invoke();
                    }
                });
            });
        }
    }
}
