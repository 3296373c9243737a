/*
 * Runs a stage where the player links pairs of stars with lines and wins once every pair listed in
 * _winRelationsForStages is linked. One click selects a star. A click on a second star toggles a
 * line between the two: SetLine draws and fades it in, or RemoveLine fades it out, and each
 * finished change updates State.Relations and raises OnStateUpdate. The state also holds the
 * cosmos controller's grid position, which UpdateState restores and OnPositionChanged keeps
 * current. SetVisibleForReset fades everything out, destroys the lines and sets _isReseting, so an
 * UpdateState during the reset leaves the cosmos where it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Intosecondstory
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgIntosecondstoryStage : AMgStageController<MgIntosecondstoryStage.State>
    {
        [SerializeField] private MgIntosecondstoryCosmosController _cosmosController;

        /// <summary>
        /// Star pairs that must all be linked. Each star is turned into its index in _stars by
        /// reference lookup.
        /// </summary>
        [SerializeField] private WinRelations[] _winRelationsForStages;

        [SerializeField] private MgIntosecondstoryStar[] _stars;

        [SerializeField] private Transform _linePrefab;

        [SerializeField] private Transform _linesRoot;
        
        [SerializeField] private int[] _defaultCosmosPosition;

        [SerializeField] private int[] _winCosmosPosition;
        
        [SerializeField] private AudioClip _clickSfx;

        /// <summary>
        /// Line objects drawn by SetLine. Relations stores only the index pairs, so the two lists
        /// are kept in step by SetLine and RemoveLine.
        /// </summary>
        private List<LineData> _linesData = new List<LineData>();

        /// <summary>
        /// -1 means no star is selected.
        /// </summary>
        private int _currentStarId = -1;

        /// <summary>
        /// True from the start of a hidden-reset fade until the fade back in ends.
        /// </summary>
        private bool _isReseting = false;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = delegate { };

        public class State : IMgStageState
        {
            /// <summary>
            /// Each entry is a pair of indices into _stars. isRelated matches a pair in either
            /// order.
            /// </summary>
            public List<int[]> Relations;
            public int[] CurrentCosmosPosition;
        }

        [Serializable]
        public class WinRelations
        {
            public MgIntosecondstoryStar[] Stars = new MgIntosecondstoryStar[2];
        }

        public class LineData
        {
            public int StarId1;

            public int StarId2;

            public Image Line;

            public LineData(int starId1, int starId2, Image line)
            {
                StarId1 = starId1;
                StarId2 = starId2;
                Line    = line;
            }
        }

        /// <summary>
        /// Handlers added here are removed in OnDisable, so repeated enable cycles do not stack
        /// duplicate subscriptions.
        /// </summary>
        public void OnEnable()
        {
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].OnMouseClick += OnStarClick;
            }

            _cosmosController.OnPositionChanged += OnPositionChanged;
        }

        private void OnDisable()
        {
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].OnMouseClick -= OnStarClick;
            }

            _cosmosController.OnPositionChanged -= OnPositionChanged;
        }

        public override void Init()
        {
           
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                Relations             = new List<int[]>(),
                CurrentCosmosPosition = _defaultCosmosPosition
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // A state that is already won completes at once and draws no lines.
            if (CheckWin()) { OnStageCompleted?.Invoke(); }
            else
            {
                for (int i = 0; i < _state.Relations.Count; i++)
                {
                    // isInitialization makes SetLine show the line immediately and skips adding
                    // the pair to Relations, where it already is.
                    SetLine(_state.Relations[i][0], _state.Relations[i][1], true);
                }
            }

            if(_isReseting) { return; }
            _cosmosController.Init(_state.CurrentCosmosPosition);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {

            if (!isVisible)
            {
                _isReseting = true;
                
                // Joined tweens run in parallel, so the whole fade-out lasts 0.4 s.
                Sequence sequence = DOTween.Sequence();
                for (int i = 0; i < _linesData.Count; i++)
                {
                    sequence.Join(_linesData[i].Line.DOFade(0, 0.4f));
                }
                
                foreach (var star in _stars)
                {
                    sequence.Join(GetComponent<CanvasGroup>().DOFade(0f, 0.4f));
                }

                // After the fade-out, lines are destroyed, their list is cleared and any selected
                // star is deselected, then the group fades back to full alpha.
                sequence.OnComplete(() =>
                {
                    for (int i = 0; i < _linesData.Count; i++)
                    {
                        GameObject.Destroy(_linesData[i].Line.gameObject);
                    }
                    _linesData.Clear();
                    if (_currentStarId != -1)
                    {
                        _stars[_currentStarId].SetActive(false);
                        _currentStarId = -1;
                    }
                    GetComponent<CanvasGroup>().DOFade(1, 0.4f).OnComplete(() =>
                    {
                        onComplete?.Invoke();
                        // The flag clears only after onComplete, so an UpdateState called from
                        // onComplete still skips the cosmos.
                        _isReseting = false;
                    });
                });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Each win pair must appear in Relations in either order. An empty win list counts as a
        /// win.
        /// </summary>
        public override bool CheckWin()
        {
            bool isWin = true;
            for (int i = 0; i < _winRelationsForStages.Length; i++)
            {
                var relations = _winRelationsForStages[i];
                int[] stars = new int[2] { Array.IndexOf(_stars, relations.Stars[0]), Array.IndexOf(_stars, relations.Stars[1]) };
                if (isRelated(stars) == -1)
                {
                    isWin = false;
                    break;
                }
            }
            return isWin;
        }
 
        /// <summary>
        /// Adds every win pair straight into Relations without drawing lines, moves the cosmos to
        /// _winCosmosPosition, and waits for that move before it publishes the state and finishes.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _winRelationsForStages.Length; i++)
            {
                var relations = _winRelationsForStages[i];
                int[] stars   = new int[2] { Array.IndexOf(_stars, relations.Stars[0]), Array.IndexOf(_stars, relations.Stars[1]) };
                _state.Relations.Add(stars);
            }
            
            bool isAnimating = true;
            _cosmosController.SetPosition(_winCosmosPosition, false, () =>
            {
                isAnimating = false;
            });

            // Polled each frame until the move's completion callback clears isAnimating.
            yield return new WaitWhile(()=>isAnimating);
            OnStateUpdate?.Invoke(_state);
            if (CheckWin()) { Win(); }
            yield return null;
        }

        /// <summary>
        /// Fades all lines out, then unsubscribes from stars and cosmos moves so later input has no
        /// effect, and only then raises OnStageCompleted.
        /// </summary>
        private void Win()
        {
            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < _linesData.Count; i++)
            {
                sequence.Join(_linesData[i].Line.DOFade(0, 0.4f));
            }
            sequence.OnComplete(() =>
            {
                for (int i = 0; i < _stars.Length; i++)
                {
                    _stars[i].OnMouseClick -= OnStarClick;
                }

                _cosmosController.OnPositionChanged -= OnPositionChanged;
                OnStageCompleted?.Invoke();
            });
        }

        /// <summary>
        /// A click with nothing selected selects the star. A second click on the same star
        /// deselects it. A click on a different star toggles the line between the two and clears
        /// the selection.
        /// </summary>
        private void OnStarClick(PointerEventsHandler obj)
        {
            MgIntosecondstoryStar star = obj.GetComponent<MgIntosecondstoryStar>();
            int starId = Array.IndexOf(_stars, star);
            
            if (_clickSfx != null){AudioSystem.Instance.PlayEffectSound(_clickSfx, false, 1, 1);}
            
            if (_currentStarId != -1)
            {
                if (starId != _currentStarId)
                {
                    int[] starIds = new int[] { _currentStarId, starId };
                    // isRelated returns the pair's index in Relations, which RemoveLine needs to
                    // remove the matching entry.
                    if (isRelated(starIds) != -1)
                    {
                        RemoveLine(_currentStarId, starId, isRelated(starIds));
                    }
                    else
                    {
                        SetLine(_currentStarId, starId);
                    }

                    _stars[_currentStarId].SetActive(false);
                    _currentStarId = -1;
                    _stars[starId].SetActive(false);
                }
                else
                {
                    _stars[_currentStarId].SetActive(false);
                    _currentStarId = -1;
                }
            }
            else
            {
                _currentStarId = starId;
                _stars[_currentStarId].SetActive(true);
            }
        }

        /// <summary>
        /// Looks for the LineData matching the pair in either order and fades it. On completion it
        /// destroys the line and removes entries by index: i in _linesData, captured after break,
        /// and idOfLine in Relations. The LockController is held until then.
        /// </summary>
        private void RemoveLine(int starId1, int starId2, int idOfLine)
        {
            LockController.Instance.Lock(this);
            for (int i = 0; i < _linesData.Count; i++)
            {
                LineData line = _linesData[i];
                if ((line.StarId1 == starId2 && line.StarId2 == starId1) || (line.StarId1 == starId1 && line.StarId2 == starId2))
                {
                    line.Line.DOFade(0, 0.3f).OnComplete(() =>
                    {
                        GameObject.Destroy(line.Line.gameObject);
                        _linesData.RemoveAt(i);
                        _state.Relations.RemoveAt(idOfLine);
                        OnStateUpdate?.Invoke(_state);
                        LockController.Instance.UnLock(this);
                 });
                    break;
                }
            }
        }

        /// <summary>
        /// Places the line at the midpoint, turned so its local up axis lies along the star-to-star
        /// vector, with its height set to their distance. For stars at (0,0) and (0,100), the
        /// vector is (0,-100), so the position is (0,0) minus (0,-50), that is (0,50), and the
        /// height is 100.
        /// </summary>
        private void SetLine(int starId1, int starId2, bool isInitialization = false)
        {
            Vector3 starPosition1 = _stars[starId1].transform.position;
            Vector3 starPosition2 = _stars[starId2].transform.position;

            Vector3 vector = starPosition1 - starPosition2;
            Vector3 pos = _stars[starId1].transform.position - vector / 2;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, vector);

            Transform newLine = Instantiate(_linePrefab, pos, rotation, _linesRoot);
            newLine.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, vector.magnitude);

            Image line = newLine.GetComponent<Image>();
            LineData lineData = new LineData(starId1, starId2, line);
            _linesData.Add(lineData);

            // Restored lines become opaque white at once. New lines fade in under the lock, and
            // the relation is recorded only after the fade ends.
            if (isInitialization)
            {
                line.color = Color.white;
            }
            else
            {
                LockController.Instance.Lock(this);
                line.DOFade(1, 0.3f).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                    int[] ids = new int[2] { starId1, starId2 };
                    _state.Relations.Add(ids);

                    OnStateUpdate?.Invoke(_state);
                    if (CheckWin()) { Win(); }
                    else if (_state.Relations.Count >= _winRelationsForStages.Length) { OnStageFailed?.Invoke(); }
                });
            }
        }

        private void OnPositionChanged(int[] newPosition)
        {
            // Replaces the stored array with the controller's ids array.
            _state.CurrentCosmosPosition = newPosition;
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Returns the index in Relations of the pair in either order, or -1 if it is not there.
        /// </summary>
        private int isRelated(int[] ids)
        {
            for (int i = 0; i < _state.Relations.Count; i++)
            {
                if ((_state.Relations[i][0] == ids[0] && _state.Relations[i][1] == ids[1]) || (_state.Relations[i][1] == ids[0] && _state.Relations[i][0] == ids[1]))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
