/*
 * Runs a grid puzzle in which draggable dots must be placed so that their relative positions match
 * the current stage's symbol, and a progress bar shows the best partial match. Start builds the
 * cell grid, then either restores the saved dot cells and stage or scatters the dots at random,
 * and lays out the scene through LoadGame. Each drop reported through GetClosestCell updates the
 * dot-to-cell state, saves it and scores it. A full match advances the stage and plays that
 * stage's win steps, while repeated misses trigger an attack animation. Skip and reset animate all
 * dots through one shared arrival counter while the manager holds the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MG.Defense
{
    public class MgDefense : MgManager
    {
        /// <summary>
        /// Holds each dot's cell index (State) and the number of finished stages (Stage); SaveState
        /// serializes this object, and Start may replace it with the saved copy.
        /// </summary>
        private MgDefenseStateController _stateController = null;

        [SerializeField] private AudioClip _startDragDotAudio;
        [SerializeField] private AudioClip _dropDotAudio;
        
        [SerializeField] private Transform _topLeftCorner;
        [SerializeField] private Transform _bottomRightCorner;
        /// <summary>
        /// Grid size. A cell index is row * _columnsCounter + column, with row 0 at the top, and
        /// CompareCoordinates decodes indexes the same way.
        /// </summary>
        [SerializeField] private int _rowsCounter;
        [SerializeField] private int _columnsCounter;
        [SerializeField] private List<Transform> _dots;
        [SerializeField] private List<SpriteRenderer> _symbols;
        [SerializeField] private List<SpriteRenderer> _symbolsLights;
        [SerializeField] private List<MgDefenseLineController> _lines;

        [SerializeField] private RectMask2D _progressBar;

        /// <summary>
        /// _stagesWinActions, _symbols and _symbolsLights are indexed by stage, so each needs at
        /// least as many entries as _winPositions.Combinations.
        /// </summary>
        [SerializeField] private List<StageWinSteps> _stagesWinActions;
        [SerializeField] private List<ActionStep> _resetSteps;
        
        [SerializeField]
        private WinPositions _winPositions;
        
        [SerializeField] private SkeletonAnimation _mainStaticAnim;
        [SerializeField] private string _attackAnimName;
        [SerializeField] private string _attackTrigger;
        private Animator _animator;
        private string _mainStaticAnimName;

        /// <summary>
        /// Total number of stages, taken from the count of win combinations; Stage equal to this
        /// value means the puzzle is solved.
        /// </summary>
        private int _stagesCounter = 0;

        private float _xDistance;
        private float _yDistance;
        private float _xStartCoordinate;
        private float _yStartCoordinate;
        private List<Vector2> _cells;
        
        /// <summary>
        /// Counts dots that have finished an AutoMoveOneDot move; Skip and Reset set it to zero and
        /// wait until it reaches the dot count.
        /// </summary>
        private int _movedDotsCounter = 0;

        /// <summary>
        /// Running tally of matched pairwise relations. CheckDotPosition adds to it, and
        /// IsRightSymbol moves it into _numberOfRightPositionsForDots after each walk.
        /// </summary>
        private int _numberOfRightPositionsForCurrentDot;
        private List<int> _numberOfRightPositionsForDots;
        /// <summary>
        /// Highest tally one walk can reach: n dots, each checked against n - 1 others. For
        /// example, 4 dots give 4 * 3 = 12.
        /// </summary>
        private int _numberOfDotsCombinationsForSymbol;
        
        /// <summary>
        /// Right padding of the mask as read at Start, used as the 0% value; a padding of 0 shows
        /// the bar full.
        /// </summary>
        private float _progressBarPadding;

        private Coroutine _currentProgressBarCoroutine;

        /// <summary>
        /// Misses left before the next attack. Because UpdateState post-decrements it, the first
        /// attack comes on the sixth missed move and each later one on every eleventh.
        /// </summary>
        private int _attackCountdown = 5;
        
        public AudioClip StartDragDotAudio
        {
            get => _startDragDotAudio;
            private set => _startDragDotAudio = value;
        }
        
        public AudioClip DropDotAudio
        {
            get => _dropDotAudio;
            private set => _dropDotAudio = value;
        }

        private void Start()
        {
            StartGame();
            
            // Read before SetDefaultState or CheckWin starts a bar animation, so it captures the
            // padding set in the scene.
            _progressBarPadding = _progressBar.padding.z;
            _numberOfDotsCombinationsForSymbol = _dots.Count * (_dots.Count - 1);
            _stateController = new MgDefenseStateController();
            _stagesCounter = _winPositions.Combinations.Count;
            
            if (_mainStaticAnim)
                _mainStaticAnimName = _mainStaticAnim.AnimationName;
            _animator = GetComponent<Animator>();
            
            _stateController.State = new int[_dots.Count];
            
            // Cells must exist before SetDefaultState picks random indexes and before LoadGame
            // places the dots.
            FillCellsArray();

            // Outside story mode nothing is loaded or saved, so every session starts from a new
            // random layout.
            if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
            {
                _stateController = JsonConvert.DeserializeObject<MgDefenseStateController>(SaverAdapter.GetString(_mgName));    
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
                SaveState();
            }

            LoadGame();
            // For a solved save this ends the game at once; otherwise it refreshes the progress
            // bar for the restored layout.
            CheckWin();
        }
        
        protected override void SetDefaultState()
        {
            _stateController.State = new int[_dots.Count];
            _stateController.Stage = 0;
            // Each dot gets a random cell index not already present in State, and the retry loop
            // can only end if the grid has more cells than dots. The closing IsRightSymbol call
            // makes the bar match the new layout.
            for (var i = 0; i < _stateController.State.Length; i++)
            {
                var newCellNumber = Random.Range(0, _cells.Count);
                while (Array.Exists(_stateController.State, n => n == newCellNumber))
                {
                    newCellNumber = Random.Range(0, _cells.Count);
                }

                _stateController.State[i] = newCellNumber;
            }
            
            IsRightSymbol();
        }

        /// <summary>
        /// Rebuilds the scene from state without animation. Dots snap to their cells and lines
        /// redraw once. Finished stages get their win steps applied through Executor.Load and keep
        /// a visible symbol. Only the current stage's symbol and light are shown.
        /// </summary>
        protected override void LoadGame()
        {
            for (var i = 0; i < _dots.Count; i++)
            {
                _dots[i].position = _cells[_stateController.State[i]];
            }

            foreach (var line in _lines)
            {
                line.UpdateLine(false);
            }

            for (var i = 0; i < _stagesCounter; i++)
            {
                var opacity = i < _stateController.Stage ? 1 : 0;
                
                if (i < _stateController.Stage)
                {
                    Executor.Load(_stagesWinActions[i].Steps);
                }
                
                _symbols[i].color = new Color(1, 1, 1, opacity);
                _symbolsLights[i].color = new Color(1, 1, 1, 0);
            }

            // Skipped once every stage is done, because there is no symbol beyond the last index.
            if (_stateController.Stage < _stagesCounter)
            {
                _symbols[_stateController.Stage].color = new Color(1, 1, 1, 1);
                _symbolsLights[_stateController.Stage].color = new Color(1, 1, 1, 1);
            }
        }

        protected override void SaveState()
        {
            if (!PlayerInfo.Instance.IsStoryMode)
                return;

            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }

        /// <summary>
        /// Marks every stage as done and saves before any animation, so the stored state is already
        /// final; Skip then replays the remaining stages from the one the player was on.
        /// </summary>
        public override void SkipMg()
        {
            LockController.Instance.Lock(this);
            var currentStage = _stateController.Stage;
            _stateController.Stage = _stagesCounter;
            SaveState();
            
            StartCoroutine(Skip(currentStage));
        }

        private IEnumerator Skip(int stage)
        {
            if (_currentProgressBarCoroutine != null)
            {
                StopCoroutine(_currentProgressBarCoroutine);
            }

            // Animates the padding to 0, which is a full bar.
            _currentProgressBarCoroutine = StartCoroutine(MoveProgressBar(0f));

            foreach (var line in _lines)
            {
                line.UpdateLine(true);
            }

            for (var i = stage; i < _stagesCounter; i++)
            {
                // Set back to zero for each stage because the wait below counts arrivals for this
                // stage's batch only.
                _movedDotsCounter = 0;

                for (var j = 0; j < _dots.Count; j++)
                {
                    // SkipCellIndexes[i][j] is the target cell of dot j in stage i.
                    StartCoroutine(AutoMoveOneDot(_dots[j], _cells[_winPositions.SkipCellIndexes[i][j]]));
                }

                yield return new WaitWhile(() => _movedDotsCounter < _dots.Count);

                StartCoroutine(TurnSymbolOn(_symbolsLights[i], false));
                
                yield return Executor.Execute(_stagesWinActions[i].Steps, null, () =>
                {
                    // After the last stage there is no next symbol to reveal.
                    if (i >= _stagesCounter - 1)
                        return;

                    StartCoroutine(TurnSymbolOn(_symbols[i + 1], true));
                    StartCoroutine(TurnSymbolOn(_symbolsLights[i + 1], true));
                });   
            }

            foreach (var line in _lines)
            {
                line.UpdateLine(false);
            }
            
            yield return new WaitForSeconds(1);
            
            LockController.Instance.UnLock(this);
            Win();
        }

        /// <summary>
        /// Moves the dots to new random cells at stage 0 and saves at once. Reset then animates the
        /// dots there, runs the reset steps and calls LoadGame to put the symbols back.
        /// </summary>
        public override void ResetMg()
        {
            LockController.Instance.Lock(this);
            var currentStage = _stateController.Stage;
            SetDefaultState();
            SaveState();
            
            StartCoroutine(Reset(currentStage));
        }

        private IEnumerator Reset(int stage)
        {
            foreach (var line in _lines)
            {
                line.UpdateLine(true);
            }

            _movedDotsCounter = 0;
            
            for (var i = 0; i < _dots.Count; i++)
            {
                StartCoroutine(AutoMoveOneDot(_dots[i], _cells[_stateController.State[i]]));
            }
            
            yield return new WaitWhile(() => _movedDotsCounter < _dots.Count);

            Executor.Execute(_resetSteps);

            foreach (var line in _lines)
            {
                line.UpdateLine(false);
            }

            _movedDotsCounter = 0;
            
            // Stage is now 0, so LoadGame hides every symbol except the stage-0 symbol and its
            // light.
            LoadGame();
            
            LockController.Instance.UnLock(this);
        }
        
        /// <summary>
        /// Records a dot's new cell, saves, then scores the layout. On a full match it locks input,
        /// fades the stage light, and advances and saves Stage before the win steps run. Their
        /// completion callback reveals the next symbol, unlocks and calls CheckWin, which ends the
        /// game after the last stage. Moves that don't complete the symbol count down toward an
        /// attack.
        /// </summary>
        private void UpdateState(int dotIndex, int cellIndex)
        {
            _stateController.State[dotIndex] = cellIndex;
            SaveState();

            if (IsRightSymbol())
            {
                LockController.Instance.Lock(this);
                StartCoroutine(TurnSymbolOn(_symbolsLights[_stateController.Stage], false));

                _stateController.Stage++;
                SaveState();
                
                // Stage has already been incremented, so Stage - 1 is the stage just won.
                Executor.Execute(_stagesWinActions[_stateController.Stage - 1].Steps, null, () =>
                {
                    if (_stateController.Stage < _stagesCounter)
                    {
                        StartCoroutine(TurnSymbolOn(_symbols[_stateController.Stage], true));
                        StartCoroutine(TurnSymbolOn(_symbolsLights[_stateController.Stage], true));
                    }
                    
                    LockController.Instance.UnLock(this);
                    CheckWin();
                });
            }
            else
            {
                if (_attackCountdown-- == 0)
                {
                    _attackCountdown = 10;
                    WeGetAttacked();
                }
            }
        }

        /// <summary>
        /// IsRightSymbol reads Combinations[Stage], which has no entry once Stage reaches
        /// _stagesCounter, so scoring runs only while a stage remains.
        /// </summary>
        protected override void CheckWin()
        {
            if (_stateController.Stage == _stagesCounter)
            {
                Win();
            }
            else
            {
                IsRightSymbol();
            }
        }

        protected override void Win()
        {
            EndGame();
        }

        /// <summary>
        /// Computes cell centers. Width and height are split into equal steps and the start is
        /// pulled back half a step, so cell (row i, column j) lies (j + 1) steps right of that
        /// start and (i + 1) steps below it. With x from 0 to 4 and 4 columns the step is 1, and
        /// centers fall at 0.5, 1.5, 2.5 and 3.5. Cells are added row by row from the top.
        /// </summary>
        private void FillCellsArray()
        {
            _xStartCoordinate = _topLeftCorner.position.x;
            _yStartCoordinate = _topLeftCorner.position.y;

            _xDistance = (_bottomRightCorner.position.x - _xStartCoordinate) / _columnsCounter;
            _yDistance = (_topLeftCorner.position.y - _bottomRightCorner.position.y) / _rowsCounter;

            _xStartCoordinate -= _xDistance / 2;
            _yStartCoordinate += _yDistance / 2;

            _cells = new List<Vector2>();

            for (var i = 0; i < _rowsCounter; i++)
            {
                for (var j = 0; j < _columnsCounter; j++)
                {
                    _cells.Add(new Vector2(
                        _xDistance * (j + 1) + _xStartCoordinate,
                        _yStartCoordinate - _yDistance * (i + 1)
                    ));
                }
            }
        }

        /// <summary>
        /// Returns the nearest cell that is free or already held by this dot, and records the move
        /// if the cell changed. The dot's current cell is the starting candidate, and it is kept
        /// when no closer cell is found.
        /// </summary>
        public Vector2 GetClosestCell(Transform dot)
        {
            var pointAboveCells = dot.position;
            // The transform must be one of _dots; its list index is its slot in State.
            var dotIndex = _dots.IndexOf(dot);

            var cellIndex = _stateController.State[dotIndex];
            var closestCell = _cells[cellIndex];
            var closestDistance = Vector2.Distance(pointAboveCells, closestCell);
            
            for (var i = 0; i < _cells.Count; i++)
            {
                var currentDistance = Vector2.Distance(pointAboveCells, _cells[i]);
                
                if (currentDistance < closestDistance)
                {
                    // A closer cell is taken only if it is this dot's own cell or no dot holds it,
                    // so dots never share a cell.
                    if (_stateController.State[dotIndex] == i || !Array.Exists(_stateController.State, n => n == i))
                    {
                        closestCell = _cells[i];
                        closestDistance = currentDistance;

                        cellIndex = i;
                    }
                }
            }

            // Only a real change of cell reaches UpdateState, so dropping a dot back on its own
            // cell neither scores the layout nor counts as a miss.
            if (cellIndex != _stateController.State[dotIndex])
            {
                UpdateState(dotIndex, cellIndex);
            }

            return closestCell;
        }

        /// <summary>
        /// Switches the colliders that receive pointer presses; the dot controller turns them all
        /// off when a drag starts and back on after the drop.
        /// </summary>
        public void EnableDots(bool toEnable)
        {
            foreach (var dot in _dots)
            {
                dot.GetComponent<BoxCollider2D>().enabled = toEnable;
            }
        }

        public bool IsMouseInsideGrid()
        {
            var currentPos = DragDropHelpMethods.GetPointerPosition();
            var topLeftPos = (Vector2)_topLeftCorner.position;
            var bottomRightPos = (Vector2)_bottomRightCorner.position;

            // Comparisons are strict, so a pointer exactly on the border counts as outside. The
            // top-left corner must lie left of and above the bottom-right corner.
            if (currentPos.x > topLeftPos.x &&
                currentPos.x < bottomRightPos.x &&
                currentPos.y < topLeftPos.y &&
                currentPos.y > bottomRightPos.y)
            {
                return true;
            }

            return false;
        }

        private IEnumerator AutoMoveOneDot(Transform dot, Vector2 destination)
        {
            // Speed is the starting distance per second, so each dot arrives in about one second
            // whatever its distance.
            var distance = Vector2.Distance(dot.position, destination);
            while (!DragDropHelpMethods.AreVectorsEqual(dot.position, destination))
            {
                dot.position = Vector2.MoveTowards(dot.position, destination, distance * Time.deltaTime);
                yield return null;
            }

            dot.position = destination;
            // Signals arrival to the WaitWhile in Skip or Reset.
            _movedDotsCounter++;
        }

        /// <summary>
        /// Plays the Spine attack animation once from its start. When it completes, the skeleton
        /// goes back to the animation name captured in Start, looping. The Animator trigger is
        /// reset before it is set.
        /// </summary>
        private void WeGetAttacked()
        {
            if (_mainStaticAnim)
            {
                TrackEntry trackEntry = _mainStaticAnim.AnimationState.SetAnimation(0, _attackAnimName, false);
                trackEntry.TrackTime = 0;
                trackEntry.Complete += AfterWeGotAttacked;
            }

            if (!string.IsNullOrEmpty(_attackTrigger))
            {
                _animator.ResetTrigger(_attackTrigger);
                _animator.SetTrigger(_attackTrigger);
            }
        }

        private void AfterWeGotAttacked(TrackEntry trackEntry)
        {
            TrackEntry trackEntry2 = _mainStaticAnim.AnimationState.SetAnimation(0, _mainStaticAnimName, true);
            trackEntry2.TrackTime = 0;
        }
        
        /// <summary>
        /// Changes alpha by 3 per second for about a third of a second, then forces white with
        /// alpha exactly 1 or 0, which also clears any tint. The fade runs for a fixed time, so a
        /// symbol already at its target alpha still goes through the loop.
        /// </summary>
        private IEnumerator TurnSymbolOn(SpriteRenderer symbol, bool toTurnOn)
        {
            var progress = 0f;
            var direction = toTurnOn ? 1 : -1;

            while (progress < 1)
            {
                var tempColor = symbol.color;
                tempColor.a += (3 * direction) * Time.deltaTime;
                symbol.color = tempColor;

                progress += 3f * Time.deltaTime;
                yield return null;
            }

            var opacity = toTurnOn ? 1 : 0;
            symbol.color = new Color(1, 1, 1, opacity);
        }

        /// <summary>
        /// Scores the layout against Combinations[Stage] in a way that does not depend on which dot
        /// takes the first role or which way the dot list is walked. For each start dot i it walks
        /// all n dots forward (k = 1), and step counter uses row counter of the combination. If the
        /// last forward step fails, it repeats the walk backward (k = -1). Each walk's tally goes
        /// into _numberOfRightPositionsForDots, and CalculateSuccessMeter uses the best one.
        /// </summary>
        private bool IsRightSymbol()
        {
            _numberOfRightPositionsForDots = new List<int>();
            _numberOfRightPositionsForCurrentDot = 0;
            for (var i = 0; i < _dots.Count; i++)
            {
                var j = i;
                var k = 1;
                var counter = 0;
                
                while (counter < _dots.Count)
                {
                    var result = CheckDotPosition(j, k, counter);
                    
                    // Only the result of the last forward step decides whether a backward walk
                    // follows; when that step matches, the forward tally is the only one kept for
                    // this start dot.
                    if (!result && k > 0 && counter == _dots.Count - 1)
                    {
                        j = i;
                        counter = 0;
                        k = -k;
                        
                        _numberOfRightPositionsForDots.Add(_numberOfRightPositionsForCurrentDot);
                        _numberOfRightPositionsForCurrentDot = 0;
                    }
                    else
                    {
                        // Moves to the next dot in direction k, wrapping at both ends of the list.
                        j += k;
                        if (j == _dots.Count)
                        {
                            j = 0;
                        }
                        else if (j < 0)
                        {
                            j = _dots.Count - 1;
                        }

                        counter++;
                    }
                }
                
                _numberOfRightPositionsForDots.Add(_numberOfRightPositionsForCurrentDot);
                _numberOfRightPositionsForCurrentDot = 0;
                
                // A perfect tally means the symbol is formed, so the remaining start dots are not
                // checked.
                if (_numberOfRightPositionsForDots.IndexOf(_numberOfDotsCombinationsForSymbol) != -1)
                {
                    return CalculateSuccessMeter();
                }
            }
            
            return CalculateSuccessMeter();
        }
        
        /// <summary>
        /// Compares dot index with each of the other n - 1 dots, visited in direction isClockwise
        /// from its neighbor with wraparound; the j-th visited dot is checked against
        /// Combinations[Stage][counter][j]. Each matching relation adds one to the shared tally,
        /// and the result is true only if all n - 1 match. With 3 dots, index 1 and direction 1,
        /// the visits are dot 2, then dot 0.
        /// </summary>
        private bool CheckDotPosition(int index, int isClockwise, int counter)
        {
            var isRightSymbol = true;

            var stage = _stateController.Stage;

            var i = index + isClockwise;
            if (i == _dots.Count)
            {
                i = 0;
            }
            else if (i < 0)
            {
                i = _dots.Count - 1;
            }

            for (var j = 0; i != index; j++)
            {
                if (!CompareCoordinates(index, i, _winPositions.Combinations[stage][counter][j]))
                {
                    isRightSymbol = false;
                }
                else
                {
                    _numberOfRightPositionsForCurrentDot++;
                }

                i += isClockwise;
                if (i == _dots.Count)
                {
                    i = 0;
                }
                else if (i < 0)
                {
                    i = _dots.Count - 1;
                }
            }

            return isRightSymbol;
        }

        /// <summary>
        /// Turns the best tally into a fraction of the maximum and animates the bar toward padding
        /// * (1 - fraction). For example, 9 of 12 gives 0.75 and a target of a quarter of the empty
        /// padding. A running bar animation is stopped first so that only one drives the padding.
        /// The exact comparison with 1 holds only when the best tally equals the maximum.
        /// </summary>
        private bool CalculateSuccessMeter()
        {
            var currentBestCombination = _numberOfRightPositionsForDots[0];
            
            for (var i = 0; i < _numberOfRightPositionsForDots.Count; i++)
            {
                if (_numberOfRightPositionsForDots[i] > currentBestCombination)
                {
                    currentBestCombination = _numberOfRightPositionsForDots[i];
                }
            }
            
            var percentage = (float)currentBestCombination / (float)_numberOfDotsCombinationsForSymbol;

            if (_currentProgressBarCoroutine != null)
            {
                StopCoroutine(_currentProgressBarCoroutine);
            }
            
            _currentProgressBarCoroutine = StartCoroutine(MoveProgressBar(_progressBarPadding * (1f - percentage)));

            return percentage == 1;
        }

        /// <summary>
        /// Moves the right padding toward newValue at 100 units per second in whichever direction
        /// is needed, stops once it reaches or passes the target, then snaps to it. The final
        /// assignment also sets the other three sides to 0. Clearing the handle tells later callers
        /// there is nothing left to stop.
        /// </summary>
        private IEnumerator MoveProgressBar(float newValue)
        {
            var direction = _progressBar.padding.z - newValue >= 0 ? -1 : 1;
            var speed = 100 * direction;
            
            while (_progressBar.padding.z > newValue && direction == -1 || 
                   _progressBar.padding.z < newValue && direction == 1)
            {
                _progressBar.padding += new Vector4(0, 0, speed * Time.deltaTime);
                yield return null;
            }

            _progressBar.padding = new Vector4(0, 0, newValue, 0);
            _currentProgressBarCoroutine = null;
        }

        /// <summary>
        /// Decodes both cells into column and row; cell 7 in a 5-column grid is column 2, row 1.
        /// enums[0] tests columns, where LEFT means dot1 has the smaller column. enums[1] tests
        /// rows, where UP means dot1 has the smaller row and so sits higher. ALMOSTOREQUAL allows a
        /// difference of at most 1. Both tests must hold, and a value not listed for its slot
        /// fails.
        /// </summary>
        private bool CompareCoordinates(int cellDot1, int cellDot2, List<DOTPOSITION> enums)
        {
            var dot1Column = _stateController.State[cellDot1] % _columnsCounter;
            var dot1Row = _stateController.State[cellDot1] / _columnsCounter;
            
            var dot2Column = _stateController.State[cellDot2] % _columnsCounter;
            var dot2Row = _stateController.State[cellDot2] / _columnsCounter;

            if (enums[0] == DOTPOSITION.LEFT && dot1Column < dot2Column ||
                enums[0] == DOTPOSITION.RIGHT && dot1Column > dot2Column ||
                enums[0] == DOTPOSITION.EQUAL && dot1Column == dot2Column ||
                enums[0] == DOTPOSITION.ALMOSTOREQUAL && Mathf.Abs(dot1Column - dot2Column) < 2)
            {
                if (enums[1] == DOTPOSITION.UP && dot1Row < dot2Row ||
                    enums[1] == DOTPOSITION.DOWN && dot1Row > dot2Row ||
                    enums[1] == DOTPOSITION.EQUAL && dot1Row == dot2Row ||
                    enums[1] == DOTPOSITION.ALMOSTOREQUAL && Mathf.Abs(dot1Row - dot2Row) < 2)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
