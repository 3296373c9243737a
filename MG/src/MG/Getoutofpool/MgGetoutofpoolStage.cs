/*
 * Runs a timed puzzle stage in which the player dives to one of several boards and links
 * neighbouring circles of a grid with pipes, while a water level rises and an oxygen bar drains.
 * Each link is stored as a circle-index pair in State.Boards and shown twice: as an underwater
 * pipe, and as an above-water pipe whose prefab shows whether the pair matches one of the board's
 * configured Pairs. IsCircleOutOfReach tests adjacency and leaves the angle in the shared
 * _pipeDegree field, which the pipe-building methods then read, so it runs before them for each
 * pair. Clicks take a LockController lock, and tween completion callbacks release it, which keeps
 * the state lists and the pipe lists in step. The stage fails when the water or oxygen tween
 * finishes, and completes when the player surfaces with every board won or when Skip fills in the
 * configured answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Getoutofpool
{
    public class MgGetoutofpoolStage : AMgStageController<MgGetoutofpoolStage.State>
    {
        /// <summary>
        /// Progress reported through OnStateUpdate. Boards[b] holds the circle-index pairs drawn on
        /// board b, IsBoardWon has one flag per board, and PoolTimeLeft is the number of seconds of
        /// water rise still to go.
        /// </summary>
        public class State : IMgStageState
        {
            public List<List<int[]>> Boards;
            public bool[] IsBoardWon;
            public float PoolTimeLeft;
        }

        /// <summary>
        /// Seconds taken by the tweens that grow a new underwater pipe or shrink a removed one.
        /// </summary>
        private const float PIPE_DRAW_TIME = .5f;

        // - Serialized fields

        [SerializeField] private AudioClip _diveAudio;
        [SerializeField] private AudioClip _goUpAudio;
        [SerializeField] private AudioClip _clkCircleAudio;
        [SerializeField] private AudioClip _drawLineAudio;
        [SerializeField] private Board[] _boards;
        [SerializeField] private int _rowsCounter;
        /// <summary>
        /// Circles per grid row; IsCircleOutOfReach gets a circle's row as index / _columnsCounter.
        /// </summary>
        [SerializeField] private int _columnsCounter;
        [SerializeField] private Image _oxygenBar;
        /// <summary>
        /// Seconds the oxygen bar takes to drain from full during one dive; when the drain
        /// finishes, the stage fails.
        /// </summary>
        [SerializeField] private float _oxygenTime;
        /// <summary>
        /// Seconds the water takes to rise by _waterYOffset; PoolTimeLeft starts from this value.
        /// </summary>
        [SerializeField] private float _poolTime;
        [SerializeField] private float _waterYOffset;
        /// <summary>
        /// Underwater circles shared by every board; only the pipe parent and the focus sprite
        /// change with the current board. The same index addresses the circle children of each
        /// Board.BoardTransform.
        /// </summary>
        [SerializeField] private Transform[] _underwaterCircles;
        [SerializeField] private GameObject _underwaterPipePrefab;
        [SerializeField] private GameObject _abovewaterCorrectVerticalPipePrefab;
        [SerializeField] private GameObject _abovewaterWrongVerticalPipePrefab;
        [SerializeField] private GameObject _abovewaterCorrectDiagonalPipePrefab;
        [SerializeField] private GameObject _abovewaterWrongDiagonalPipePrefab;
        [SerializeField] private Button _goUpButton;
        [SerializeField] private Transform _waterAnimToMove;
        [SerializeField] private Transform[] _underwaterGeneratedPipesParents;
        [SerializeField] private Image _fader;
        /// <summary>
        /// Steps handed to Executor after the water reaches the top, before failure is reported.
        /// </summary>
        [SerializeField] private List<ActionStep> _stepsOnHighWater;
        
        // - Private fields
        
        private List<List<int[]>> _defaultState;
        
        private int _currentBoard;
        /// <summary>
        /// -1 means no circle is selected; otherwise this is the first circle of a pending
        /// connection.
        /// </summary>
        private int _currentCircle = -1;

        /// <summary>
        /// Angle of the pair last checked by IsCircleOutOfReach (0, 90, 45 or -45). The
        /// pipe-building methods read it, so each must run after that check for the same pair.
        /// </summary>
        private float _pipeDegree;
        private float _waterTargetY;
        private float _waterDefaultY;
        
        private Coroutine _waterStateSavingCoroutine;
        private Coroutine _oxygenFaderCoroutine;

        /// <summary>
        /// Per board, entry k of these lists and State.Boards[board][k] describe the same pipe;
        /// adding and removing keep the three lists aligned.
        /// </summary>
        private List<Transform>[] _generatedUnderwaterPipes;
        private List<Transform>[] _generatedAbovewaterPipes;

        /// <summary>
        /// True from the start of a dive until surfacing begins; SetVisibleForReset and Skip use it
        /// to decide whether to play the surfacing motion.
        /// </summary>
        private bool _isUnderwaterNow;

        // - Public methods

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        
        /// <summary>
        /// Records the water's resting height and its top height before anything moves it;
        /// UpdateState and the reset code read both. Also makes one empty pipe list per board.
        /// </summary>
        public override void Init()
        {
            _waterTargetY = _waterAnimToMove.localPosition.y + _waterYOffset;
            _waterDefaultY = _waterAnimToMove.localPosition.y;
            _generatedUnderwaterPipes = new List<Transform>[_boards.Length];
            _generatedAbovewaterPipes = new List<Transform>[_boards.Length];
            for (int i = 0; i < _generatedUnderwaterPipes.Length; i++)
            {
                _generatedUnderwaterPipes[i] = new List<Transform>();
                _generatedAbovewaterPipes[i] = new List<Transform>();
            }
        }

        /// <summary>
        /// Every board starts with no pairs and not won, and the pool has its full time.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            _defaultState = new List<List<int[]>>();
            for (int i = 0; i < _boards.Length; i++)
            {
                _defaultState.Add(new List<int[]>());
            }
            return new State { Boards = _defaultState, PoolTimeLeft = _poolTime, IsBoardWon = new bool[_boards.Length]};
        }

        /// <summary>
        /// Applies a saved or fresh state: places the water, resumes its rise if needed, sets the
        /// arrows and rebuilds all pipes from the pairs.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;

            // Water height follows elapsed time: with _poolTime 60 and PoolTimeLeft 45, the water
            // sits at default + 0.25 * _waterYOffset.
            _waterAnimToMove.localPosition = new Vector2(_waterAnimToMove.localPosition.x,
                _waterDefaultY + (1 - _state.PoolTimeLeft/_poolTime) * _waterYOffset);
            
            // Once every board is won, the water stays still. Otherwise it keeps rising over the
            // remaining seconds and the coroutine keeps saving progress.
            if (!CheckWin())
            {
                var duration = _state.PoolTimeLeft;
                _waterAnimToMove.DOLocalMoveY(_waterTargetY, duration)
                    .SetId("water")
                    .OnComplete(() =>
                    {
                        OnHighWater();
                    });
                _waterStateSavingCoroutine = StartCoroutine(SavingWaterState());
            }
            
            for (int i = 0; i < _boards.Length; i++)
            {
                _boards[i].ConnectedArrow.interactable = !_state.IsBoardWon[i];
            }
            
            // Nothing here removes existing pipes, so a caller that rebuilds clears them first, as
            // Skip does with UpdateForSkipReset.
            for (int boardIndex = 0; boardIndex < _state.Boards.Count; boardIndex++)
            {
                for (int pairIndex = 0; pairIndex < _state.Boards[boardIndex].Count; pairIndex++)
                {
                    var circle1 = _state.Boards[boardIndex][pairIndex][0];
                    var circle2 = _state.Boards[boardIndex][pairIndex][1];
                    
                    // Called for its side effect only: it sets _pipeDegree for this pair, which
                    // the two calls below read.
                    IsCircleOutOfReach(circle1, circle2);
                    CreatePipeAbove(boardIndex, circle1, circle2);
                    CreatePipeUnderwater(boardIndex, circle1, circle2);
                }
            }
        }

        /// <summary>
        /// Failure path when the water tween ends: stops the dive and oxygen tweens, saves zero
        /// time left, then fades out, moves the stage to the surfaced position and fades back in.
        /// Next it runs _stepsOnHighWater, passing a callback that locks again and raises
        /// OnStageFailed.
        /// </summary>
        private void OnHighWater()
        {
            LockController.Instance.Lock(this);
            
            DOTween.Kill("oxygen");
            DOTween.Kill("dive");

            _isUnderwaterNow = false;
            StopCoroutine(_waterStateSavingCoroutine);
            _state.PoolTimeLeft = 0;
            OnStateUpdate?.Invoke(_state);

            _fader.DOFade(1, .5f)
                .OnComplete(() =>
                {
                    // -344 is the same surfaced height that Dive(false) ends at.
                    transform.localPosition = new Vector2(transform.localPosition.x, -344);
                    _fader.DOFade(0, .5f)
                        .OnComplete(() =>
                        {
                            Executor.Execute(_stepsOnHighWater, null, () =>
                            {
                                LockController.Instance.Lock(this);
                                OnStageFailed?.Invoke();
                            });
                        });
                });
        }

        /// <summary>
        /// Places a pipe instantly, centred between the two circles, rotated by _pipeDegree and
        /// stretched to their distance; DrawNewPipe reaches the same result with a tween.
        /// </summary>
        private void CreatePipeUnderwater(int boardIndex, int circle1, int circle2)
        {
            var generatedPipe = Instantiate(_underwaterPipePrefab, 
                _underwaterGeneratedPipesParents[boardIndex]).transform;
            generatedPipe.GetComponent<Image>().sprite = _boards[boardIndex].UnderwaterPipeSprite;
            
            var pipeRectTransform = generatedPipe.GetComponent<RectTransform>();
            _generatedUnderwaterPipes[boardIndex].Add(generatedPipe);
                
            generatedPipe.position = Vector3.Lerp(_underwaterCircles[circle1].position, _underwaterCircles[circle2].position, .5f);
            generatedPipe.eulerAngles = new Vector3(0, 0, _pipeDegree);
            pipeRectTransform.sizeDelta = new Vector2(Vector3.Distance(_underwaterCircles[circle1].position, 
                _underwaterCircles[circle2].position), pipeRectTransform.sizeDelta.y);
        }

        /// <summary>
        /// Builds the above-water copy of a pipe, choosing the correct or wrong prefab, and then
        /// refreshes which circles on that board are shown.
        /// </summary>
        private void CreatePipeAbove(int boardIndex, int circle1, int circle2)
        {
            var generatedPipe = Instantiate(GetAboveWaterPipePrefab(boardIndex, circle1, circle2), 
                _boards[boardIndex].BoardTransform).transform;

            // Circles are taken as the first children of the board transform; pipes instantiated
            // under it become later siblings, so these indexes still point at circles.
            var startCircle = _boards[boardIndex].BoardTransform.GetChild(circle1);
            var endCircle = _boards[boardIndex].BoardTransform.GetChild(circle2);
            _generatedAbovewaterPipes[boardIndex].Add(generatedPipe);
            
            generatedPipe.position = Vector3.Lerp(startCircle.position, endCircle.position, .5f);

            var angle = 0f;
            // Maps the underwater angle to the above-water rotation: -45 and 90 give 0, while 0
            // and 45 give 90.
            switch (_pipeDegree)
            {
                case -45f:
                    angle = 0;
                    break;
                case 0:
                    angle = 90;
                    break;
                case 45:
                    angle = 90;
                    break;
                case 90f:
                    angle = 0;
                    break;
            }
            generatedPipe.eulerAngles = new Vector3(0, 0, angle);

            startCircle.gameObject.SetActive(true);
            endCircle.gameObject.SetActive(true);
            
            UpdateAboveCirclesState(boardIndex);
        }

        /// <summary>
        /// Shows circle i above water only if some pair on that board contains i, so a circle hides
        /// again once its last pipe is removed.
        /// </summary>
        private void UpdateAboveCirclesState(int boardIndex)
        {
            var generatedCircle = _boards[boardIndex].BoardTransform;
            var currentBoardState = _state.Boards[boardIndex];
            for (int i = 0; i < _underwaterCircles.Length; i++)
            {
                var isActive = currentBoardState.Find(x => Array.Exists(x, a => a == i)) != null;
                generatedCircle.GetChild(i).gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Saves the water's progress in 5-second steps until stopped. With _poolTime 60, 20
        /// seconds in gives PoolTimeLeft 40, while the tween itself moves continuously.
        /// </summary>
        private IEnumerator SavingWaterState()
        {
            while (true)
            {
                yield return new WaitForSeconds(5f);
                _state.PoolTimeLeft -= 5f;
                OnStateUpdate?.Invoke(_state);
            }
        }

        /// <summary>
        /// Darkens the fader to 0.3 once half the oxygen time has passed; with _oxygenTime 20 that
        /// happens 10 seconds into the dive.
        /// </summary>
        private IEnumerator OxygenCoroutineForFader()
        {
            yield return new WaitForSeconds(_oxygenTime/2f);
            _fader.DOFade(.3f, 1);
        }
        
        /// <summary>
        /// Horizontal (0) and straight vertical (90) pairs use the vertical prefabs, diagonal pairs
        /// use the diagonal ones; the correct or wrong variant follows IsPairCorrect.
        /// </summary>
        private GameObject GetAboveWaterPipePrefab(int boardIndex, int circle1, int circle2)
        {
            bool isVertical, isCorrect;
            
            isVertical = _pipeDegree == 0f || _pipeDegree == 90f;
            isCorrect = IsPairCorrect(boardIndex, circle1, circle2);

            if (isCorrect)
            {
                return isVertical ? _abovewaterCorrectVerticalPipePrefab : _abovewaterCorrectDiagonalPipePrefab;
            }
            return isVertical ? _abovewaterWrongVerticalPipePrefab : _abovewaterWrongDiagonalPipePrefab;
        }

        /// <summary>
        /// True when any configured pair of the board contains both circles, in either order.
        /// </summary>
        private bool IsPairCorrect(int boardIndex, int circle1, int circle2)
        {
            var pairs = _boards[boardIndex].Pairs;
            for (int i = 0; i < pairs.Length; i++)
            {
                if (Array.Exists(pairs[i].PairIndexes, x => x == circle1))
                {
                    if (Array.Exists(pairs[i].PairIndexes, x => x == circle2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Showing fades the fader out. Hiding stops the water and oxygen tracking, lowers the
        /// water to its resting height, fades to black, clears all pipes and selection, and then
        /// calls onComplete.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                _fader.DOFade(0, .5f)
                    .OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
            }
            else
            {
                StopAndKillTracking();
                _waterAnimToMove.DOLocalMoveY(_waterDefaultY, .5f);
                if (_isUnderwaterNow)
                {
                    _isUnderwaterNow = false;
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_goUpAudio, false);
                    
                    // Same three legs as Dive(false) but untagged; they take 0.5 + 1.5 + 0.5 = 2.5
                    // s, the length of the fade below, so the pipes are cleared only after the
                    // stage has surfaced.
                    transform.DOLocalMoveY(384, .5f)
                        .OnComplete(()=>
                        {
                            transform.DOLocalMoveY(-384, 1.5f)
                                .OnComplete(()=>
                                {
                                    transform.DOLocalMoveY(-344, .5f)
                                        .OnComplete(() =>
                                        {
                                            _goUpButton.interactable = false;
                                        });
                                });
                        });
                    _fader.DOFade(1, 2.5f)
                        .OnComplete(() =>
                        {
                            UpdateForSkipReset();
                            onComplete?.Invoke();
                        });
                }
                else
                {
                    _fader.DOFade(1, .5f)
                        .OnComplete(() =>
                        {
                            UpdateForSkipReset();
                            onComplete?.Invoke();
                        });
                }
            }
        }

        /// <summary>
        /// Kills the water and oxygen tweens and stops both coroutines; the null checks cover
        /// coroutines that were never started.
        /// </summary>
        private void StopAndKillTracking()
        {
            DOTween.Kill("water");
            DOTween.Kill("oxygen");
            if (_oxygenFaderCoroutine is not null)
            {
                StopCoroutine(_oxygenFaderCoroutine);
            }
            if (_waterStateSavingCoroutine is not null)
            {
                StopCoroutine(_waterStateSavingCoroutine);
            }
        }

        /// <summary>
        /// Clears the focus highlight of a selected circle, destroys every generated pipe, hides
        /// all board children and starts fresh, empty pipe lists.
        /// </summary>
        private void UpdateForSkipReset()
        {
            if (_currentCircle != -1)
            {
                SetFocusObject(_underwaterCircles[_currentCircle]);
            }
            for (int i = 0; i < _generatedUnderwaterPipes.Length; i++)
            {
                for (int j = 0; j < _generatedUnderwaterPipes[i].Count; j++)
                {
                    // Both lists are indexed with the underwater count, which relies on the two
                    // lists having the same length.
                    Destroy(_generatedUnderwaterPipes[i][j].gameObject);
                    Destroy(_generatedAbovewaterPipes[i][j].gameObject);
                }
                var generatedCircle = _boards[i].BoardTransform;
                for (int j = 0; j < generatedCircle.childCount; j++)
                {
                    generatedCircle.GetChild(j).gameObject.SetActive(false);
                }
            }
            _generatedUnderwaterPipes = new List<Transform>[_boards.Length];
            _generatedAbovewaterPipes = new List<Transform>[_boards.Length];
            for (int i = 0; i < _generatedUnderwaterPipes.Length; i++)
            {
                _generatedUnderwaterPipes[i] = new List<Transform>();
                _generatedAbovewaterPipes[i] = new List<Transform>();
            }
        }
        
        /// <summary>
        /// True when no board has a false flag, which includes the case of no boards at all.
        /// </summary>
        public override bool CheckWin()
        {
            return !Array.Exists(_state.IsBoardWon, x => x == false);
        }

        /// <summary>
        /// A board counts as won only if it has exactly as many pairs as configured and each one is
        /// correct. With 3 configured pairs and 3 drawn pairs of which one is wrong, the loop stops
        /// at that pair with false. A board with no configured pairs and no drawn ones also stays
        /// false, because the loop never runs.
        /// </summary>
        private bool IsCurrentBoardWon(int boardIndex)
        {
            var isCurrentBoardWon= false;
            if (_state.Boards[boardIndex].Count == _boards[boardIndex].Pairs.Length)
            {
                var currentBoard = _state.Boards[boardIndex];
                for (int i = 0; i < currentBoard.Count; i++)
                {
                    if (IsPairCorrect(boardIndex, currentBoard[i][0], currentBoard[i][1]))
                    {
                        isCurrentBoardWon = true;
                    }
                    else
                    {
                        isCurrentBoardWon = false;
                        break;
                    }
                }
            }
            
            // Updates the arrow, the flag and the report only when the result changes.
            if (_state.IsBoardWon[boardIndex] != isCurrentBoardWon)
            {
                _boards[boardIndex].ConnectedArrow.interactable = !isCurrentBoardWon;
                _state.IsBoardWon[boardIndex] = isCurrentBoardWon;
                OnStateUpdate?.Invoke(_state);
            }
            
            return isCurrentBoardWon;
        }

        /// <summary>
        /// Replaces the state with the solved answer, marks every board won, reports it and
        /// rebuilds the visuals. Because CheckWin is then true, UpdateState starts no water tween
        /// or saving coroutine.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            StopAndKillTracking();
            _state.Boards = new List<List<int[]>>();
            _state.IsBoardWon = new bool[_boards.Length];
            for (int i = 0; i < _boards.Length; i++)
            {
                _state.IsBoardWon[i] = true;
                _state.Boards.Add(new List<int[]>());
                for (int j = 0; j < _boards[i].Pairs.Length; j++)
                {
                    // Only the first two indexes of each configured pair are stored.
                    _state.Boards[i].Add(new[]{_boards[i].Pairs[j].PairIndexes[0], _boards[i].Pairs[j].PairIndexes[1]});
                }
            }
            OnStateUpdate?.Invoke(_state);

            UpdateForSkipReset();
            UpdateState(_state);
            // When underwater, completion is raised by Dive's final callback after surfacing; the
            // 2.5 s wait matches the total length of its three legs.
            if (_isUnderwaterNow)
            {
                _isUnderwaterNow = false;
                Dive(false);
                yield return new WaitForSeconds(2.5f);
            }
            else if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        // - Button callbacks
        
        public void OnArrowClick(int boardIndex)
        {
            LockController.Instance.Lock(this);
            
            _isUnderwaterNow = true;
            
            // _currentBoard starts at 0, so the first dive to board 0 still enters this branch and
            // activates that board's pipe parent.
            if (_currentBoard != boardIndex || _currentBoard == 0)
            {
                _underwaterGeneratedPipesParents[_currentBoard].gameObject.SetActive(false);
                _currentBoard = boardIndex;
                SetCurrentBoardStateUnderWater();
            }
            Dive(true);
        }

        /// <summary>
        /// Stops the fader coroutine and surfaces. The oxygen tween is killed after the first leg
        /// of the surfacing motion.
        /// </summary>
        public void OnArrowUpClick()
        {
            LockController.Instance.Lock(this);
            
            _isUnderwaterNow = false;
            StopCoroutine(_oxygenFaderCoroutine);
            Dive(false);
        }

        /// <summary>
        /// Moves the stage in three tagged legs. Going down visits -384, 384 and 344; going up
        /// visits 384, -384 and -344. The lock is released only at the end.
        /// </summary>
        private void Dive(bool goDown)
        {
            var direction = goDown ? -1 : 1;
            if (goDown)
            {
                _oxygenBar.fillAmount = 1;
            }
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(goDown ? _diveAudio : _goUpAudio, false);
            
            transform.DOLocalMoveY(384 * direction, .5f).SetId("dive")
                .OnComplete(()=>
                {
                    if (!goDown)
                    {
                        DOTween.Kill("oxygen");
                    }
                    transform.DOLocalMoveY(-384 *direction, 1.5f).SetId("dive")
                        .OnComplete(() =>
                        {
                            transform.DOLocalMoveY(-344 *direction, .5f).SetId("dive")
                                .OnComplete(() =>
                                {
                                    // After a dive, the oxygen drain starts and failure follows
                                    // when it finishes. After surfacing, the fader clears, and if
                                    // all boards are won the water and saving stop and the stage
                                    // completes.
                                    _goUpButton.interactable = goDown;
                                    LockController.Instance.UnLock(this);
                                    
                                    if (goDown)
                                    {
                                        _oxygenBar.DOFillAmount(.01f, _oxygenTime).SetId("oxygen")
                                            .OnComplete(() =>
                                            {                                                
                                                OnStageFailed?.Invoke();
                                            });
                                        _oxygenFaderCoroutine = StartCoroutine(OxygenCoroutineForFader());
                                    }
                                    else
                                    {
                                        _fader.DOFade(0, 1);
                                        if (CheckWin())
                                        {
                                            DOTween.Kill("water");
                                            StopCoroutine(_waterStateSavingCoroutine);
                                            OnStageCompleted?.Invoke();
                                        }
                                    }
                                });
                        });
                });
        }

        /// <summary>
        /// The first click selects and highlights a circle. A second click on the same or a
        /// non-neighbouring circle cancels the selection. A second click on a neighbour toggles the
        /// pipe between the two circles.
        /// </summary>
        public void OnCircleClick(int circleIndex)
        {
            LockController.Instance.Lock(this);
            
            if (_currentCircle == -1)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clkCircleAudio, false);
                
                var focusObject = _underwaterCircles[circleIndex].GetComponent<PointerEnterHandler>();
                focusObject.FocusObject.GetComponent<Image>().color = new Color(1,1,1,1);
                focusObject.FocusObject.SetActive(true);
                // The focus object is detached from the handler while the circle is selected;
                // SetFocusObject reattaches it.
                focusObject.FocusObject = null;
                _currentCircle = circleIndex;
                LockController.Instance.UnLock(this);
            }
            else
            {
                // If the same circle was clicked, the || stops before IsCircleOutOfReach runs.
                // That branch draws nothing, so _pipeDegree is only needed, and only set, on the
                // path below.
                if (_currentCircle == circleIndex || !IsCircleOutOfReach(_currentCircle, circleIndex))
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clkCircleAudio, false);
                    SetFocusObject(_underwaterCircles[_currentCircle]);
                    _currentCircle = -1;
                    LockController.Instance.UnLock(this);
                }
                else
                {
                    SetFocusObject(_underwaterCircles[_currentCircle]);
                    // The lock stays held here and is released in the pipe tween's completion
                    // callback.
                    var pipeIndex = TryGetIndexOfExistingPipe(_currentCircle, circleIndex);
                    if (pipeIndex != -1)
                    {
                        RemoveExistingPipe(pipeIndex,_currentCircle, circleIndex);
                    }
                    else
                    {
                        DrawNewPipe(_currentCircle, circleIndex);
                    }
                    _currentCircle = -1;
                }
            }
        }

        /// <summary>
        /// Hides the circle's first child as its focus highlight, makes it transparent and hands it
        /// back to the PointerEnterHandler.
        /// </summary>
        private void SetFocusObject(Transform item)
        {
            var focusObject = item.GetChild(0).gameObject;
            focusObject.GetComponent<Image>().color = new Color(1,1,1,0);
            item.GetComponent<PointerEnterHandler>().FocusObject = focusObject;
            focusObject.SetActive(false);
        }

        /// <summary>
        /// Finds the pair on the current board that holds both circles in either order, so clicking
        /// 5 then 4 finds a pipe drawn from 4 to 5. Returns -1 if there is none.
        /// </summary>
        private int TryGetIndexOfExistingPipe(int circle1, int circle2)
        {
            var boardState = _state.Boards[_currentBoard];
            for (int j = 0; j < boardState.Count; j++)
            {
                if (Array.Exists(boardState[j], x => x == circle1))
                {
                    if (Array.Exists(boardState[j], x => x == circle2))
                    {
                        return j;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Shrinks the pipe to zero width while moving it onto circle2, then removes the pair and
        /// both pipes at the same index.
        /// </summary>
        private void RemoveExistingPipe(int pipeIndex, int circle1, int circle2)
        {
            var pipe = _generatedUnderwaterPipes[_currentBoard][pipeIndex];
            var pipeRectTransform = pipe.GetComponent<RectTransform>();
            var movePosition = _underwaterCircles[circle2].position;
            var sizeDelta = new Vector2(0, pipeRectTransform.sizeDelta.y);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_drawLineAudio, false);
            
            pipe.DOMove(movePosition, PIPE_DRAW_TIME);
            pipeRectTransform.DOSizeDelta(sizeDelta, PIPE_DRAW_TIME)
                .OnComplete(() =>
                {
                    // Entries are removed at the index found before the tween; the lock held since
                    // the click keeps other changes out until this runs.
                    _state.Boards[_currentBoard].RemoveAt(pipeIndex);
                    _generatedUnderwaterPipes[_currentBoard].RemoveAt(pipeIndex);
                    IsCurrentBoardWon(_currentBoard);
                    OnStateUpdate?.Invoke(_state);

                    Destroy(pipe.gameObject);
                    Destroy(_generatedAbovewaterPipes[_currentBoard][pipeIndex].gameObject);
                    _generatedAbovewaterPipes[_currentBoard].RemoveAt(pipeIndex);
                    
                    UpdateAboveCirclesState(_currentBoard);
                    LockController.Instance.UnLock(this);
                });
        }

        /// <summary>
        /// Creates the pipe at circle1 and tweens its centre to the midpoint and its width to the
        /// circle distance. After that it stores the pair, checks the board and adds the
        /// above-water copy.
        /// </summary>
        private void DrawNewPipe(int circle1,int circle2)
        {
            var generatedPipe = Instantiate(_underwaterPipePrefab, 
                _underwaterGeneratedPipesParents[_currentBoard]).transform;
            generatedPipe.GetComponent<Image>().sprite = _boards[_currentBoard].UnderwaterPipeSprite;
            
            var pipeRectTransform = generatedPipe.GetComponent<RectTransform>();
            // The underwater pipe joins its list now, but the pair and the above-water pipe are
            // added only on completion; the lock keeps anything else from reading the lists in
            // between.
            _generatedUnderwaterPipes[_currentBoard].Add(generatedPipe);
                
            generatedPipe.position = _underwaterCircles[circle1].position;
            generatedPipe.eulerAngles = new Vector3(0, 0, _pipeDegree);

            var moveTo = Vector3.Lerp(_underwaterCircles[circle1].position, _underwaterCircles[circle2].position, .5f);
            var sizeDelta = new Vector2(Vector3.Distance(_underwaterCircles[circle1].position, 
                _underwaterCircles[circle2].position), pipeRectTransform.sizeDelta.y);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_drawLineAudio, false);
            
            generatedPipe.DOMove(moveTo, PIPE_DRAW_TIME);
            pipeRectTransform.DOSizeDelta(sizeDelta, PIPE_DRAW_TIME)
                .OnComplete(() =>
                {
                    _state.Boards[_currentBoard].Add(new[]{circle1, circle2});
                    IsCurrentBoardWon(_currentBoard);
                    OnStateUpdate?.Invoke(_state);

                    CreatePipeAbove(_currentBoard, circle1, circle2);

                    LockController.Instance.UnLock(this);
                });
        }

        // - Private methods

        private void SetCurrentBoardStateUnderWater()
        {
            // Clears any selection, shows this board's pipes, and gives every shared underwater
            // circle a focus object with this board's focus sprite.
            _currentCircle = -1;
            _underwaterGeneratedPipesParents[_currentBoard].gameObject.SetActive(true);
            for (int i = 0; i < _underwaterCircles.Length; i++)
            {
                var generatedCircle = _underwaterCircles[i];
                var circleComponent = generatedCircle.GetComponent<PointerEnterHandler>();
                if (circleComponent.FocusObject == null)
                {
                    SetFocusObject(_underwaterCircles[i]);
                }
                
                circleComponent.FocusObject.GetComponent<Image>().sprite = _boards[_currentBoard].UnderwaterFocusSprite;
            }
        }

        /// <summary>
        /// Returns true for neighbouring circles and sets _pipeDegree: 0 for the same row, 90 for
        /// the same column and 45 or -45 for diagonals, judged by index distance across adjacent
        /// rows. With 3 columns, circles 1 and 5 differ by 4 = 3 + 1, which gives -45, and circles
        /// 2 and 4 differ by 2 = 3 - 1, which gives 45. Any other pair returns false and leaves
        /// _pipeDegree unchanged.
        /// </summary>
        private bool IsCircleOutOfReach(int circleIndex1, int circleIndex2)
        {
            // if 2 circles are in the same row
            if (circleIndex1/_columnsCounter == circleIndex2/_columnsCounter &&
                Math.Abs(circleIndex2 - circleIndex1) == 1)
            {
                _pipeDegree = 0;
                return true;
            }

            // if 2 circles are in different rows and neighboured
            if (Math.Abs(circleIndex1/_columnsCounter - circleIndex2/_columnsCounter) == 1)
            {
                // same column
                if (Math.Abs(circleIndex2 - circleIndex1) == _columnsCounter)
                {
                    _pipeDegree = 90;
                    return true;
                }

                // prev column
                if (Math.Abs(circleIndex2 - circleIndex1)-_columnsCounter == -1)
                {
                    _pipeDegree = 45f;
                    return true;
                }

                // next column
                if (Math.Abs(circleIndex2 - circleIndex1)-_columnsCounter == 1)
                {
                    _pipeDegree = -45f;
                    return true;
                }
            }
            return false;
        }
    }
}
