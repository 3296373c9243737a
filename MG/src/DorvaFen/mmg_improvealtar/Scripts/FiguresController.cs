/*
 * Moves figures between corners by dragging. On the first drag event, the octant of the pointer
 * delta picks which of the start corner's end corners to slide toward. Later drag events push the
 * figure along that vector until it comes within _maxDistance of the target. It then either tweens
 * into an empty corner and records the move in both corners' CornerInfo, or bumps toward an
 * occupied corner and returns to its start. _currentStartCorner, _currentEndCorner,
 * _slideDirection and _isFigureMoving carry one move across calls, and Init must subscribe to the
 * figures before any drag is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mmg_improvealtar.Scripts
{
    public class FiguresController : MonoBehaviour
    {
        [SerializeField] private List<Corner> _corners;

        [SerializeField] private List<Figure> _figures;
        public List<Corner> GetCorners => _corners;
        public List<Figure> GetFigures => _figures;

        /// <summary>
        /// Scales the unnormalized corner-to-corner vector in Move, so wider gaps between corners
        /// slide faster.
        /// </summary>
        [SerializeField] private float _speed;
        
        [SerializeField] private float _moveDuration = 0.8f;

        /// <summary>
        /// Once the figure is closer than this to the target corner, the drag is cut off and a
        /// tween finishes the move.
        /// </summary>
        [SerializeField] private float _maxDistance = 350;
        /// <summary>
        /// A bump toward an occupied corner stops once the figure is this close to it.
        /// </summary>
        [SerializeField] private float _minDistance = 50;

        [SerializeField] private AudioClip _beginMoveAudio;
        [SerializeField] private AudioClip _endMoveAudio;
        
        private AudioClip _correctMoveAudio;

        private Vector2 _slideDirection;
        
        private Corner _currentStartCorner;
        private Corner _currentEndCorner;

        /// <summary>
        /// True while a finishing tween or bump is running; drag events and end-of-drag returns are
        /// ignored meanwhile.
        /// </summary>
        private bool _isFigureMoving;

        public event Action OnNewFigurePlacement;

        /// <summary>
        /// Stops any bump coroutine and kills DOTween tweens whose target is a figure.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
            foreach (var figure in _figures)
            {
                DOTween.Kill(figure);
            }
        }
        public void Init(AudioClip correctMoveAudio)
        {
            _correctMoveAudio = correctMoveAudio;
            foreach (var figure in _figures)
            {
                figure.OnEndMouseDrag += OnEndDrag;
                figure.OnMouseDrag += OnDrag;
            }
        }

        public void DeactivateFigures()
        {
            foreach (var figure in _figures)
            {
                figure.enabled = false;
            }
        }

        public void MoveToRightCorners(Action onComplete = null)
        {
            foreach (var figure in _figures)
            {
                // Matches on CorrectFigureType, so each figure goes to the corner that expects it
                // whatever that corner holds now; CornerInfo is not changed here.
                Corner currentCorner = _corners.Find(x => x.CornerInfo.CorrectFigureType == figure.GetFigureType());

                figure.transform.DOMove(currentCorner.transform.position, _moveDuration)
                    .OnComplete(() =>
                    {
                        figure.UpdateFigurePosition();
                        figure.SetHighlightState(true);
                        figure.enabled = false;
                    });
            }
            
            // Completion is timed to the tween duration rather than attached to any single tween.
            DOVirtual.DelayedCall(_moveDuration, () =>
            {
                onComplete?.Invoke();
            });
        }

        public void MoveToStartCorners(Action onComplete = null)
        {
            // When every corner already holds its start type, nothing moves and onComplete runs at
            // once.
            if (_corners.Exists(x => x.CornerInfo.CurrentFigureType != x.CornerInfo.StartFigureType) == false)
            {
                onComplete?.Invoke();
                return;
            }
            foreach (var figure in _figures)
            {
                // Uses the saved start local coordinates; CornerInfo values are left as they are.
                figure.transform.DOLocalMove(new Vector2(figure.FigurePosition.StartFigurePositionX, figure.FigurePosition.StartFigurePositionY), _moveDuration);
            }

            DOVirtual.DelayedCall(_moveDuration, () =>
            {
                onComplete?.Invoke();
            });
        }

        private void OnDrag(Figure figure)
        {
            if (_isFigureMoving)
            {
                return;
            }

            AudioSystem.Instance.PlayEffectSound(_beginMoveAudio);
            
            Vector2 pointerDelta = figure.PointerEventData.delta;

            // Recomputed on each drag event from the corner currently recorded as holding this
            // figure's type.
            _currentStartCorner = _corners.Find(x => x.CornerInfo.CurrentFigureType == figure.GetFigureType());

            // Once the figure is close enough to the chosen end corner, the drag stops steering
            // and a tween resolves the move. The lock taken here is released when that tween
            // completes.
            if (_currentEndCorner != null 
                && Vector2.Distance(figure.transform.position, _currentEndCorner.transform.position) < _maxDistance)
            {
                _slideDirection = Vector2.zero;
                LockController.Instance.Lock(this);
                
                if (_currentEndCorner.CornerInfo.CurrentFigureType == FigureType.None)
                {
                    SetFigureInNewCorner(figure);
                }
                else
                {
                    ReturnToStartAfterCollision(figure);
                }
                
                // Clearing pointerDrag leaves the event system with no drag target for the rest of
                // this gesture.
                figure.PointerEventData.pointerDrag = null;
                return;
            }

            // The direction is fixed once per drag. If no end corner lies in the delta's octant,
            // the direction stays zero, Move adds nothing, and the next drag event tries again.
            if (_slideDirection == Vector2.zero)
            {
                DetermineSlideDirection(pointerDelta);
            }
            
            Move(_slideDirection, figure);

            LockController.Instance.UnLock(this);
        }

        private void ReturnToStart(Figure figure)
        {
            _isFigureMoving = true;
            
            // On completion the move state is cleared and the lock from OnDrag is released.
            figure.transform.DOMove(_currentStartCorner.transform.position, _moveDuration)
                .OnComplete(() =>
                {
                    _isFigureMoving = false;
                    _currentStartCorner = null;
                    _currentEndCorner = null;
                    LockController.Instance.UnLock(this);
                });
        }
        
        private void ReturnToStartAfterCollision(Figure figure)
        {
            StartCoroutine(MoveFigureToCollide(figure));
        }

        private IEnumerator MoveFigureToCollide(Figure figure)
        {
            _isFigureMoving = true;

            // The tween heads for the occupied corner but is killed once within _minDistance, so
            // the figure only touches it before ReturnToStart sends it back.
            Tween tweener = figure.transform.DOMove(_currentEndCorner.transform.position, _moveDuration);

            while (Vector2.Distance(figure.transform.position, _currentEndCorner.transform.position) >= _minDistance)
            {
                yield return null;
            }

            tweener.Kill();
            
            ReturnToStart(figure);
        }

        private void SetFigureInNewCorner(Figure figure)
        {
            _isFigureMoving = true;
            
            figure.transform.DOMove(_currentEndCorner.transform.position, _moveDuration)
                .OnComplete(() =>
                {
                    // Corner data changes only after the tween lands: the start corner is emptied
                    // and the end corner takes this figure's type.
                    _currentStartCorner.CornerInfo.CurrentFigureType = FigureType.None;
                    _currentEndCorner.CornerInfo.CurrentFigureType = figure.GetFigureType();

                    // The highlight and the correct-move sound happen only when the figure lands
                    // on the corner whose CorrectFigureType matches its own type.
                    if (_currentEndCorner.CornerInfo.CurrentFigureType == _currentEndCorner.CornerInfo.CorrectFigureType)
                    {
                        AudioSystem.Instance.PlayEffectSound(_correctMoveAudio);
                        figure.SetHighlightState(true);
                    }
                    else
                    {
                        figure.SetHighlightState(false);
                    }
                        

                    _currentStartCorner = null;
                    _currentEndCorner = null;
                    figure.UpdateFigurePosition();
                    // Raised after UpdateFigurePosition, so the stage controller saves the new
                    // coordinates.
                    OnNewFigurePlacement?.Invoke();
                    _isFigureMoving = false;
                    
                    AudioSystem.Instance.PlayEffectSound(_endMoveAudio);
                    
                    LockController.Instance.UnLock(this);
                });
        }

        private void DetermineSlideDirection(Vector2 dragVector)
        {
            int planeByDelta = FindPlane(dragVector);

            // Picks the first end corner whose start-to-end vector falls in the same octant as the
            // drag.
            foreach (Corner endCorner in _currentStartCorner.GetEndCorners())
            {
                Vector3 direction = endCorner.transform.position - _currentStartCorner.transform.position;

                int planeCurrentCorner = FindPlane(direction);

                if (planeByDelta == planeCurrentCorner)
                {
                    // Keeps the full corner-to-corner vector rather than a unit vector.
                    _slideDirection = direction;
                    _currentEndCorner = endCorner;
                    break;
                }
            }
        }

        private void Move(Vector2 slideDirection, Figure figure)
        {
            Vector3 direction = new Vector3(slideDirection.x, slideDirection.y, 0);

            // For example, a 400-unit gap with _speed 2 and a 0.016 s frame moves the figure 400 ×
            // 0.016 × 2 = 12.8 units per drag event.
            figure.transform.position +=  direction * Time.deltaTime * _speed;
        }

        /// <summary>
        /// Splits directions into eight 45° sectors numbered clockwise from straight up: 1 and 2
        /// up-right (steep, then shallow), 3 and 4 down-right, 5 and 6 down-left, 7 and 8 up-left.
        /// For example, (12, -4) gives 3, (5, 5) gives 1 and (0, 0) gives 5.
        /// </summary>
        private int FindPlane(Vector2 vector)
        {
            if (vector.x > 0)
            {
                if (vector.y > 0)
                {
                    if (vector.x > vector.y)
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (vector.x > Mathf.Abs(vector.y))
                    {
                        return 3;
                    }
                    else
                    {
                        return 4;
                    }
                }
            }
            else
            {
                if (vector.y > 0)
                {
                    if (Mathf.Abs(vector.x) > vector.y)
                    {
                        return 7;
                    }
                    else
                    {
                        return 8;
                    }
                }
                else
                {
                    if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
                    {
                        return 6;
                    }
                    else
                    {
                        return 5;
                    }
                }
            }
        }

        private void OnEndDrag(Figure figure)
        {
            // A released drag that chose a direction and has no tween running slides back to its
            // start corner; in every case the direction is cleared.
            if (_currentEndCorner != null && _isFigureMoving == false)
            {
                ReturnToStart(figure);    
            }
            
            _slideDirection = Vector2.zero;
        }
    }
}
