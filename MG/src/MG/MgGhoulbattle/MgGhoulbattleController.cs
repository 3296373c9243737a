/*
 * Runs a stage where points sit on a ring and line i joins point i to the next point, with the
 * last wrapping to point 0. Each click must land on an unselected neighbour of the last selected
 * point. Once every point is taken, clicking the first point closes the loop, and that extra entry
 * makes CheckWin true. Skip finishes the walk automatically, and UpdateState redraws lines from
 * the saved order and resumes a skip that was in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.MgGhoulbattle
{
    public class MgGhoulbattleController : AMgStageController<MgGhoulbattleController.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Point indices in click order. A finished loop ends with the first index repeated.
            /// </summary>
            public List<int> Selected;
            public bool IsSkipped;
        }

        [SerializeField] private List<PointerEventsHandler> _points;
        [SerializeField] private List<Image> _lines;
        [SerializeField] private GameObject _selected;
        [SerializeField] private GameObject _skipObject;
        [SerializeField] private GameObject _failObject;

        /// <summary>
        /// Each line is stored under both (a, b) and (b, a) keys, so lookups work in either
        /// direction.
        /// </summary>
        private Dictionary<KeyValuePair<int, int>, Image> _dependences = new Dictionary<KeyValuePair<int, int>, Image>();

        private CanvasGroup _canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;


        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            for (var i = 0; i < _points.Count; i++)
            {
                var ind = i + 1 == _points.Count ? 0 : i + 1;
                _dependences[new KeyValuePair<int, int>(i, ind)] = _lines[i];
                _dependences[new KeyValuePair<int, int>(ind, i)] = _lines[i];
            }

            foreach (var point in _points)
                point.OnMouseClick += CheckLines;
        }

        public override IMgStageState GetDefaultState() => new State
        {
            Selected = new(),
            IsSkipped = false,
        };

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.3f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            // The win needs one more entry than there are points. With 4 points, 0,1,2,3,0 wins.
            return _state.Selected.Count > _points.Count;
        }

        public override IEnumerator Skip(bool isChained)
        {
            _state.IsSkipped = true;
            OnStateUpdate?.Invoke(_state);

            bool isAnimationPlaying = false;

            // With nothing selected, the walk starts from point 0 once the marker has faded in.
            if (_state.Selected.Count == 0)
            {
                isAnimationPlaying = true;
                _selected.GetComponent<Image>().DOFade(1f, 0.3f).OnComplete(() => isAnimationPlaying = false);
                yield return new WaitWhile(() => isAnimationPlaying);
                _state.Selected.Add(0);
            }

            int current = _state.Selected.Count > 0 ? _state.Selected[_state.Selected.Count - 1] : 0;
            // With a single entry, previous equals current, so FindKey accepts either neighbour
            // and that choice sets the direction.
            int previous = _state.Selected.Count > 1 ? _state.Selected[_state.Selected.Count - 2] : current;

            // Example with 4 points and Selected [0,1]: the walk adds 2, then 3, then 0, and stops
            // at 5 entries.
            while (_state.Selected.Count <= _points.Count)
            {
                isAnimationPlaying = true;
                var key = FindKey(current, previous);
                _dependences[key].DOFade(1, 0.3f).OnComplete(() => isAnimationPlaying = false);
                _selected.transform.DOMove(_points[key.Value].transform.position, 0.3f);
                yield return new WaitWhile(() => isAnimationPlaying);

                _state.Selected.Add(key.Value);
                OnStateUpdate?.Invoke(_state);
                previous = current;
                current = key.Value;
            }

            if (_skipObject != null)
                _skipObject.SetActive(true);

            _selected.GetComponent<Image>().DOFade(0f, 0.3f).OnComplete(() => OnStageCompleted?.Invoke());
        }

        /// <summary>
        /// Returns the first key in dictionary enumeration order that starts at start and does not
        /// lead back to previos. If none matches it returns (-1, -1).
        /// </summary>
        private KeyValuePair<int, int> FindKey(int start, int previos)
        {
            foreach (var value in _dependences)
                if (value.Key.Key == start && value.Key.Value != previos)
                    return value.Key;

            return new KeyValuePair<int, int>(-1, -1);
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // The marker and every line are cleared, and then the lines for each consecutive pair
            // of selected points fade back in.
            var transparent = new Color(255, 255, 255, 0);
            _selected.GetComponent<Image>().color = transparent;
            foreach (var image in _lines)
                image.color = transparent;

            for (int i = 0; i < _state.Selected.Count - 1; i++)
                _dependences[new KeyValuePair<int, int>(_state.Selected[i], _state.Selected[i + 1])].DOFade(1f, 0.3f);

            if (_state.Selected.Count > 0)
            {
                _selected.transform.position = _points[_state.Selected[_state.Selected.Count - 1]].transform.position;
                _selected.GetComponent<Image>().DOFade(1, 0.3f);
            }

            // A state saved mid-skip carries on the walk from the last selected point.
            if (_state.IsSkipped)
                StartCoroutine(Skip(IsSkippableInChain));
        }

        private void CheckLines(PointerEventsHandler current)
        {
            int ind = _points.FindIndex(x => x == current);
            var last = _state.Selected.Count - 1;
            // Wrapped neighbours. Example with 5 points: ind 0 gives right 1 and left 4.
            var right = ind + 1 == _points.Count ? 0 : ind + 1;
            var left = ind - 1 == -1 ? _points.Count - 1 : ind - 1;

            // The first click may be any point.
            if (_state.Selected.Count < 1)
            {
                _state.Selected.Add(ind);
                _selected.transform.position = current.transform.position;
                _selected.GetComponent<Image>().DOFade(1, 0.3f);
            }
            else if ((!_state.Selected.Contains(ind) && (right == _state.Selected[last] || left == _state.Selected[last])) || _state.Selected[0] == ind && _state.Selected.Count == _points.Count)
            {
                _state.Selected.Add(ind);
                _selected.transform.DOMove(current.transform.position, 0.3f);
                _dependences[new KeyValuePair<int, int>(_state.Selected[last], ind)].DOFade(1, 0.3f);
            }
            else
            {
                // A wrong click leaves Selected unchanged, but the state is still reported below.
                OnStageFailed?.Invoke();
                if (_failObject != null)
                    _failObject.SetActive(true);
            }

            OnStateUpdate?.Invoke(_state);

            // Runs after every click, so the click that closes the loop fades the marker and then
            // completes the stage.
            if (CheckWin())
                _selected.GetComponent<Image>().DOFade(0, 0.3f).OnComplete(() => OnStageCompleted?.Invoke());
        }
    }

    /// <summary>
    /// Declares an empty, obsolete single-stage manager typed to this controller's state.
    /// </summary>
    [Obsolete]
    public class MgGhoulbattleManager : AMgSingleStageManager<MgGhoulbattleController.State>
    {

    }
}
