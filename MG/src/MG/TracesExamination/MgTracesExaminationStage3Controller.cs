/*
 * Runs a stage where the player links a row of bubbles in order with arrows. Clicking a bubble
 * raises the arrow that starts there, hovering another bubble snaps the arrow to it as a preview,
 * and clicking the next bubble in the row fixes the link. _arrowDragSourceIndex is the state the
 * pointer handlers share, and it is -1 when no arrow is raised. Skip resets to the default state,
 * restarts the stage and then connects every link in turn before playing the win animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.TracesExamination
{
    /// <summary>
    /// Saved progress, with one int per bubble that is nonzero when the arrow starting at that
    /// bubble is linked to the next one.
    /// </summary>
    [System.Serializable]
    public class MgTracesExaminationStageState : IMgStageState
    {
        public int[] TraceStates;
    }
    
    public class MgTracesExaminationStage3Controller : AMgStageController<MgTracesExaminationStageState>
    {
        [SerializeField] private CanvasGroup _stageCanvasGroup;
        [SerializeField] private Animator _animator;
        [SerializeField] private Button _backButton;
        [SerializeField] private DraggableArrowUI[] _arrows;
        [SerializeField] private PointerEventsHandler[] _bubbles;
        [SerializeField] private AudioClip _bubbleClickSFX;
        /// <summary>
        /// Index of the bubble whose arrow is currently raised, or -1 when none is.
        /// </summary>
        private int _arrowDragSourceIndex;
        private int _connectedArrows;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            foreach (var arrow in _arrows)
            {
                arrow.Init();
            }
            
            for (int i = 0; i < _bubbles.Length; i++)
            {
                PointerEventsHandler bubble = _bubbles[i];
                // The loop index is copied so that each click handler keeps its own bubble index
                // and not the final loop value.
                int index = i;
                bubble.OnMouseEnter += OnMouseEnterBubble;
                bubble.OnMouseExit += OnMouseExitBubble;
                bubble.OnMouseClick += item => OnBubbleClick(index);
            }
            
            _backButton.onClick.AddListener(HideActiveArrow);
        }

        public override IMgStageState GetDefaultState()
        {
            MgTracesExaminationStageState state = new MgTracesExaminationStageState();
            state.TraceStates = new int[_bubbles.Length];
            return state;
        }

        public override void UpdateState(MgTracesExaminationStageState state)
        {
            _state = state;
            // Any arrow raised before the restore is forgotten, and the links are counted again
            // from the saved flags.
            _arrowDragSourceIndex = -1;
            _connectedArrows = 0;
            
            for (int i = 0; i < _arrows.Length; i++)
            {
                PointerEventsHandler bubble = _bubbles[i];
                bool exists = _state.TraceStates[i] != 0;
                DraggableArrowUI arrow = _arrows[i];
                // Every arrow is hidden first, so only saved links are shown, each drawn from its
                // bubble to the next one.
                arrow.ForceHide();

                if (exists)
                {
                    arrow.Show(bubble.transform);
                    SnapArrow(arrow, _bubbles[i + 1].transform as RectTransform);
                    _connectedArrows++;
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            BeginAnimation();
        }
        
        private void SetVisible(bool isVisible, Action onComplete)
        {
            _stageCanvasGroup.blocksRaycasts = isVisible;
            _stageCanvasGroup.DOFade(isVisible ? 1 : 0, 1f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }
        
        private void BeginAnimation()
        {
            gameObject.SetActive(true);
            _animator.Play("Show");
        }
        
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                SetVisible(true, null);
                BeginAnimation();
                // When showing, the caller is called back at once, without waiting for the fade
                // in.
                onComplete?.Invoke();
            }
            else
            {
                SetVisible(false, onComplete);
            }
        }

        public override bool CheckWin()
        {
            // A win needs one link fewer than there are arrows; e.g. with 5 arrows, 4 links are
            // needed.
            return _connectedArrows == _arrows.Length - 1;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // A standalone skip calls EndStage and waits 1 second first; a chained skip goes
            // straight on.
            if (!isChained)
            {
                EndStage(null);
                yield return new WaitForSeconds(1f);
            }
            
            _state = GetDefaultState() as MgTracesExaminationStageState;
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            BeginStage(null);
            
            // Links are made one by one from each bubble to the next, and the state is published
            // after each; e.g. 5 bubbles give 4 links.
            for (int i = 0; i < _bubbles.Length - 1; i++)
            {
                DraggableArrowUI arrow = _arrows[i];
                arrow.Show(_bubbles[i].transform);
                SnapArrow(arrow, _bubbles[i + 1].transform as RectTransform);
                _connectedArrows++;
                _state.TraceStates[i] = 1;
                OnStateUpdate?.Invoke(_state);
            }
            
            yield return new WaitForSeconds(1f);
            _animator.Play("Win");
            yield return new WaitForSeconds(2f);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnMouseEnterBubble(PointerEventsHandler bubble)
        {
            int index = Array.IndexOf(_bubbles, bubble);
            
            // Hovering only previews while an arrow is raised, and hovering the arrow's own source
            // bubble does nothing.
            if (_arrowDragSourceIndex == -1 || index == _arrowDragSourceIndex)
            {
                return;
            }
            
            SnapArrow(_arrows[_arrowDragSourceIndex], bubble.transform as RectTransform);
        }

        private void SnapArrow(DraggableArrowUI arrow, RectTransform target)
        {
            arrow.SnapTo(target, target.rect.width / 2);
        }

        private void OnMouseExitBubble(PointerEventsHandler bubble)
        {
            if (_arrowDragSourceIndex == -1)
            {
                return;
            }

            _arrows[_arrowDragSourceIndex].Unsnap();
        }

        private void OnBubbleClick(int bubbleIndex)
        {
            if (_bubbleClickSFX != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_bubbleClickSFX);
            }
            
            if (_arrowDragSourceIndex == -1)
            {
                DraggableArrowUI arrow = _arrows[bubbleIndex];
                // An arrow whose IsSnapped is true is not raised again.
                if (arrow.IsSnapped)
                {
                    return;
                }
                
                arrow.Show(_bubbles[bubbleIndex].transform);
                _arrowDragSourceIndex = bubbleIndex;
                return;
            }
            
            // Only the bubble right after the source fixes the link; e.g. an arrow from bubble 2
            // connects only when bubble 3 is clicked.
            if (bubbleIndex == _arrowDragSourceIndex + 1)
            {
                PointerEventsHandler bubble = _bubbles[bubbleIndex];
                SnapArrow(_arrows[_arrowDragSourceIndex], bubble.transform as RectTransform);
                _connectedArrows++;
                _state.TraceStates[_arrowDragSourceIndex] = 1;
                OnStateUpdate?.Invoke(_state);
                
                if (CheckWin())
                {
                    _animator.Play("Win");
                    // Completion is raised 2 seconds after the win animation starts.
                    StartCoroutine(DoAfterSecondsCoroutine(OnStageCompleted, 2));
                }
                // The source is cleared whether or not the stage was won, so the next click raises
                // a new arrow.
                _arrowDragSourceIndex = -1;
                return;
            }
            
            HideActiveArrow();
        }

        private void HideActiveArrow()
        {
            if (_arrowDragSourceIndex == -1)
            {
                return;
            }

            DraggableArrowUI arrow = _arrows[_arrowDragSourceIndex];
            arrow.Unsnap();
            arrow.Hide();
            _arrowDragSourceIndex = -1;
        }

        private IEnumerator DoAfterSecondsCoroutine(Action callback, float time)
        {
            yield return new WaitForSeconds(time);
            callback?.Invoke();
        }
    }
}
