/*
 * Runs the chest-escape stage, in which the player drags an object through a series of trigger
 * zones. Zone enter and exit events keep a count of the zones the object is in. Leaving the last
 * zone stops the drag and fails the stage, and releasing the object also fails it. Leaving a zone
 * while still inside another marks that zone completed and lights its lamp. The stage is won when
 * the object comes within _winDistance of _winPoint, or, if there is no win point, when every zone
 * is completed; the win is checked on each drag step.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.Getoutofchest
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgGetoutofchestStage : AMgStageController<MgGetoutofchestStage.State>
    {
        [SerializeField]
        private MgGetoutofchestDragable _dragable;
        [SerializeField]
        private MgGetoutofchestZone[] _zones;
        [SerializeField]
        private Image[] _lights;
        [SerializeField]
        private Transform _startPoint;
        [SerializeField]
        private Transform _winPoint;
        /// <summary>
        /// Win radius in local units, compared against the local-position distance to _winPoint.
        /// </summary>
        [SerializeField]
        private float _winDistance = 20f;
        
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Number of zones the object is in now: +1 on enter, -1 on exit.
        /// </summary>
        private int _currentZonesCount;
        
        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _dragable.OnStartDrag += OnStartDrag;
            _dragable.OnDrag += OnDrag;
            _dragable.OnDragDrop += OnDragDrop;

            foreach (var zone in _zones)
            {
                zone.OnEnter += OnColliderEnter;
                zone.OnExit += OnColliderExit;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                Completed = new bool[_zones.Length]
            };
        }

        /// <summary>
        /// Moves the object back to the start and makes every light transparent at once, since a
        /// zero-length fade takes effect immediately.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            _dragable.transform.localPosition = _startPoint.localPosition;
            
            foreach (var l in _lights)
            {
                l.DOFade(0, 0);
            }
        }
        
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
           _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// With a win point set, only distance counts. For example, an offset of (12, 16) has
        /// magnitude 20, which is not below the default 20 and so is not a win. Without a win
        /// point, every zone must be completed.
        /// </summary>
        public override bool CheckWin()
        {
            if (_winPoint != null)
            {
                var distance = _winPoint.transform.localPosition -
                               _dragable.transform.localPosition;
                return distance.magnitude < _winDistance;
            }
            
            var temp = true;
            foreach (var completed in _state.Completed)
            {
                if (!completed)
                {
                    temp = false;
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Lights every lamp, marks all zones completed, and fades the object out, moves it to the
        /// win point if there is one, fades it back in, and then completes.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            yield return null;
            foreach (var l in _lights)
            {
                l.DOFade(1, 0.4f);
            }
            Array.Fill(_state.Completed, true);
            _dragable.GetComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(() =>
            {
                if (_winPoint != null)
                {
                    _dragable.transform.localPosition = _winPoint.localPosition;
                }
                
                _dragable.GetComponent<CanvasGroup>().DOFade(1, 0.25f)
                    .OnComplete(() => OnStageCompleted?.Invoke());
            });
        }
        
        public void OnStartDrag()
        {
        
        }

        /// <summary>
        /// Checked on every drag step; on a win the drag stops and all lights fade in together
        /// before completion is raised.
        /// </summary>
        public void OnDrag()
        {
            if (CheckWin())
            {
                _dragable.StopDrag();
                var seq = DOTween.Sequence();
                foreach (var l in _lights)
                {
                    seq.Join(l.DOFade(1, 0.2f));
                }
                seq.OnComplete(() => OnStageCompleted?.Invoke());
            }
        }
    
        /// <summary>
        /// Releasing the object before a win always fails the stage.
        /// </summary>
        public void OnDragDrop()
        {
            OnStageFailed?.Invoke();
        }

        public void OnColliderEnter(MgGetoutofchestZone zone)
        {
            _currentZonesCount++;
        }
    
        /// <summary>
        /// A count of zero or less means the object has left every zone, so this counts as a
        /// failure and no zone is completed.
        /// </summary>
        public void OnColliderExit(MgGetoutofchestZone zone)
        {
            _currentZonesCount--;
        
            if (_currentZonesCount <= 0)
            {
                _dragable.StopDrag();
                OnStageFailed?.Invoke();
                return;
            }

            // _lights is matched to _zones by index. For example, leaving _zones[2] lights
            // _lights[2].
            var index = Array.IndexOf(_zones, zone);
            _lights[index].DOFade(1, 0.2f);
            _state.Completed[index] = true;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        /// <summary>
        /// Starts with an empty handler, so the event is never null.
        /// </summary>
        public override event Action OnStageFailed = () => { };
        
        public class State : IMgStageState
        {
            public bool[] Completed;
        }
    }
}
