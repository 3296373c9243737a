/*
 * Runs a 6×6 board game in which the player and a computer opponent take turns claiming cells;
 * each cell holds 0 for empty, 1 for the player and 2 for the enemy. A move takes one of the
 * mover's pieces and an empty cell either one ring away, which adds a new piece, or two rings
 * away, which moves the piece there, and every occupied neighbour of the destination then switches
 * to the mover. Player clicks go through OnCellClick, and the opponent answers through
 * MakeEnemyStep after a short highlight animation. Both rewrite the shared _state before
 * AnimUpdateCells redraws icons, highlights, clickability and scores. MoveState records whose turn
 * it is (1 player, 2 enemy), and GetResultGame decides the outcome after each move.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using DG.Tweening;
using System;
using TMPro;

namespace MG.Battlewithtrickster
{
    public class MmgBattlewithtricksterStage: AMgStageController<MmgBattlewithtricksterStage.State>
    {
        /// <summary>
        /// Board dimensions used by every loop over _cells; they must match the row and column
        /// counts of _defaultState and _winState, because _state rows are copied from those arrays
        /// and indexed with these bounds.
        /// </summary>
        [SerializeField] int _fieldWidth = 6;
        [SerializeField] int _fieldHeight = 6;

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private GameObject _cellRoot;
        [SerializeField] private GameObject _playerIcon;
        [SerializeField] private GameObject _enemyIcon;
        [SerializeField] private GameObject _selectedIcon;
        [SerializeField] private GameObject _select1;
        [SerializeField] private GameObject _select2;
        [SerializeField] private GameObject _selectEnemy;

        /// <summary>
        /// View objects per board cell, indexed [row, column] like _state.CellsState; built once in
        /// Init and only restyled afterwards.
        /// </summary>
        private Cell[,] _cells;

        [SerializeField] private TextMeshProUGUI _playerScoreText;
        [SerializeField] private TextMeshProUGUI _enemyScoreText;

        /// <summary>
        /// Steps run through Executor after the board has faded out during a reset; when the list
        /// is empty the fade's callback fires directly.
        /// </summary>
        [SerializeField] List<ActionStep> OnResetActionSteps;

        /// <summary>
        /// Starting board copied by GetDefaultState: the enemy (2) starts in the top-left corner
        /// and the player (1) in the bottom-right.
        /// </summary>
        [SerializeField] private IntArray[] _defaultState = new IntArray[]
        {
            new IntArray(new int[]{ 2, 0, 0, 0, 0, 0}),
            new IntArray(new int[]{ 0, 0, 0, 0, 0, 0}),
            new IntArray(new int[]{ 0, 0, 0, 0, 0, 0}),
            new IntArray(new int[]{ 0, 0, 0, 0, 0, 0}),
            new IntArray(new int[]{ 0, 0, 0, 0, 0, 0}),
            new IntArray(new int[]{ 0, 0, 0, 0, 0, 1})
        };

        /// <summary>
        /// Board written by Skip; with every cell 1 the board is full and the player holds all 36
        /// cells, so GetResultGame reports a win.
        /// </summary>
        [SerializeField] private IntArray[] _winState = new IntArray[]
        {
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1}),
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1}),
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1}),
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1}),
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1}),
            new IntArray(new int[]{ 1, 1, 1, 1, 1, 1})
        };

        [Header("Sounds")]
        [SerializeField] private AudioClip _playerSelectItemSound;
        [SerializeField] private AudioClip _playerSelectCellSound;
        [SerializeField] private AudioClip _enemySearchCellSounds;
        [SerializeField] private AudioClip _enemyMakeStepSounds;
        [SerializeField] private AudioClip _playerItemDestroySound;
        [SerializeField] private AudioClip _enemyItemDestroySound;

        /// <summary>
        /// Row and column of the player's currently selected piece; both are -1 when nothing is
        /// selected, and they are always set or cleared together.
        /// </summary>
        private int _selectedIconIdI = -1;
        private int _selectedIconIdJ = -1;

        /// <summary>
        /// Offsets of the 8 cells one ring away (Chebyshev distance 1); a move to one of these adds
        /// a piece, and they are also the cells that flip after any move.
        /// </summary>
        private IntArray[] _neighboringCells1 = new IntArray[]
        {
            new IntArray(new int[]{ -1, -1 }),
            new IntArray(new int[]{ -1,  0 }),
            new IntArray(new int[]{ -1,  1 }),
            new IntArray(new int[]{  0, -1 }),
            new IntArray(new int[]{  0,  1 }),
            new IntArray(new int[]{  1, -1 }),
            new IntArray(new int[]{  1,  0 }),
            new IntArray(new int[]{  1,  1 })
        };

        /// <summary>
        /// Offsets of the 16 cells exactly two rings away (Chebyshev distance 2); a move to one of
        /// these relocates the piece instead of adding one.
        /// </summary>
        private IntArray[] _neighboringCells2 = new IntArray[]
        {
            new IntArray(new int[]{ -2, -2 }),
            new IntArray(new int[]{ -2, -1}),
            new IntArray(new int[]{ -2, 0}),
            new IntArray(new int[]{ -2, 1}),
            new IntArray(new int[]{ -2, 2}),
            new IntArray(new int[]{ -1, -2}),
            new IntArray(new int[]{ -1,  2}),
            new IntArray(new int[]{  0, -2}),
            new IntArray(new int[]{  0,  2}),
            new IntArray(new int[]{  1, -2}),
            new IntArray(new int[]{  1,  2}),
            new IntArray(new int[]{  2, -2 }),
            new IntArray(new int[]{  2, -1}),
            new IntArray(new int[]{  2,  0}),
            new IntArray(new int[]{  2,  1}),
            new IntArray(new int[]{  2,  2})
        };

        /// <summary>
        /// Spacing between instantiated cells in local units, and the duration of the icon colour
        /// tweens and of the input lock that waits for them.
        /// </summary>
        [SerializeField] private float _cellSize = 64;
        [SerializeField] private float _animTime = 0.2f;

        public override event Action OnStageFailed = () => { };
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            // A saved or default state where the enemy is to move (the default sets MoveState to
            // 2) makes the opponent act as soon as the stage begins.
            if (_state.MoveState == 2)
                MakeEnemyStep();
        }

        public override bool CheckWin()
        {
            // Only a finished game with the player ahead counts; a game still in progress returns
            // false.
            return GetResultGame() == gameResult.winGame;
        }

        enum gameResult
        {
            continueGame, loseGame, winGame
        }

        gameResult GetResultGame()
        {
            int playerCount = 0;
            int enemyCount = 0;

            for (int i = 0; i < _state.CellsState.Length; i++)
                for (int j = 0; j < _state.CellsState[i].intArray.Length; j++)
                {
                    if (_state.CellsState[i].intArray[j] == 1)
                        playerCount++;

                    else if (_state.CellsState[i].intArray[j] == 2)
                        enemyCount++;
                }

            // The game ends when the board is full or when the side whose turn it is has no empty
            // cell within two rings of any of its pieces. The larger count decides, and a tie
            // counts as a loss: 20 against 16 wins, 18 against 18 loses.
            if (playerCount + enemyCount == _fieldHeight * _fieldWidth || (_state.MoveState == 1 && GetAvailableStepsForSearchAnim(1).Count == 0) || (_state.MoveState == 2 && GetAvailableStepsForSearchAnim(2).Count == 0))
            {
                if (playerCount > enemyCount)
                    return gameResult.winGame;
                else
                    return gameResult.loseGame;
            }

            // Otherwise a side wiped off the board ends the game early, checked for the player
            // first.
            if (playerCount == 0)
                return gameResult.loseGame;

            else if (enemyCount == 0)
                return gameResult.winGame;

            return gameResult.continueGame;
        }

        /// <summary>
        /// Fires the failed or completed event when the game is over and returns false so callers
        /// stop; true means play continues.
        /// </summary>
        bool CheckGame()
        {
            gameResult result = GetResultGame();

            if (result == gameResult.loseGame)
            {
                OnStageFailed?.Invoke();
                return false;
            }
            else if (result == gameResult.winGame)
            {
                OnStageCompleted?.Invoke();
                return false;
            }

            return true;
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            // Copies each row into fresh arrays so moves played on the returned state never write
            // into the serialized _defaultState.
            state.CellsState = new IntArray[_defaultState.Length];

            for (int i = 0; i < _defaultState.Length; i++)
            {
                state.CellsState[i] = new IntArray(new int[_defaultState[i].intArray.Length]);

                for (int j = 0; j < _defaultState[i].intArray.Length; j++)
                    state.CellsState[i].intArray[j] = _defaultState[i].intArray[j];
            }

            // The enemy moves first from a fresh state.
            state.MoveState = 2;

            return state;
        }

        public override void Init()
        {
            // Clones the cell template and each icon template once per board position and keeps
            // their Image components in _cells.
            _cells = new Cell[_fieldHeight, _fieldWidth];

            for (int i = 0; i < _fieldHeight; i++)
                for (int j = 0; j < _fieldWidth; j++)
                {
                    GameObject mainCell = Instantiate(_cellRoot, _cellRoot.transform.parent);
                    // Columns run right and rows run down from the template's position; with
                    // _cellSize 64, cell (2, 3) sits at +192 x and -128 y.
                    mainCell.transform.localPosition = _cellRoot.transform.localPosition + new Vector3(_cellSize * j, - _cellSize * i, 0);

                    // Copies the loop variables, because a C# for loop shares one i and one j
                    // across iterations, and without the copies every click handler would see the
                    // final values.
                    int qi = i, qj = j;
                    mainCell.GetComponent<PointerEventsHandler>().OnMouseClick += (f) => { OnCellClick(qi, qj); };

                    GameObject playerIcon = Instantiate(_playerIcon, mainCell.transform);
                    playerIcon.transform.localPosition = Vector3.zero;

                    GameObject enemyIcon = Instantiate(_enemyIcon, mainCell.transform);
                    enemyIcon.transform.localPosition = Vector3.zero;

                    GameObject selectedIcon = Instantiate(_selectedIcon, mainCell.transform);
                    selectedIcon.transform.localPosition = Vector3.zero;

                    GameObject select1 = Instantiate(_select1, mainCell.transform);
                    select1.transform.localPosition = Vector3.zero;

                    GameObject select2 = Instantiate(_select2, mainCell.transform);
                    select2.transform.localPosition = Vector3.zero;

                    GameObject selectEnemy = Instantiate(_selectEnemy, mainCell.transform);
                    selectEnemy.transform.localPosition = Vector3.zero;

                    _cells[i, j] = new Cell();
                    _cells[i, j].Root = mainCell;
                    _cells[i, j].RootImage = mainCell.GetComponent<Image>();
                    _cells[i, j].PlayerIcon = playerIcon.GetComponent<Image>();
                    _cells[i, j].EnemyIcon = enemyIcon.GetComponent<Image>();
                    _cells[i, j].SelectedIcon = selectedIcon.GetComponent<Image>();
                    _cells[i, j].Select1 = select1.GetComponent<Image>();
                    _cells[i, j].Select2 = select2.GetComponent<Image>();
                    _cells[i, j].SelectEnemy = selectEnemy.GetComponent<Image>();
                }

            // The templates are hidden only after cloning, so the clones come out active while the
            // originals stay out of sight.
            _cellRoot.SetActive(false);
            _playerIcon.SetActive(false);
            _enemyIcon.SetActive(false);
            _selectedIcon.SetActive(false);
            _select1.SetActive(false);
            _select2.SetActive(false);
            _selectEnemy.SetActive(false);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                // Coming back into view drops any half-made selection and redraws the board
                // instantly before the fade-in starts.
                _selectedIconIdI = -1;
                _selectedIconIdJ = -1;

                AnimUpdateCells(false, null);
            }

            // Fades the whole board over 0.5 seconds; the work that depends on visibility waits
            // for the tween's completion.
            _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f)
                .OnComplete(() =>
                {
                    if (isVisible)
                    {
                        onComplete?.Invoke();

                        // The caller's callback runs before the enemy's turn starts, so a restored
                        // state where the enemy is to move resumes right after the fade-in.
                        if (_state.MoveState == 2)
                            MakeEnemyStep();
                    }
                    else
                    {
                        if (OnResetActionSteps.Count > 0)
                        {
                            Executor.Execute(OnResetActionSteps, null, () =>
                            {
                                // After the reset steps, the stage takes the LockController lock
                                // for itself before reporting completion.
                                LockController.Instance.Lock(this);
                                onComplete?.Invoke();
                            });
                        }
                        else
                            onComplete?.Invoke();
                    }
                });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Overwrites the board with _winState cell by cell, row by row, keeping the existing
            // row arrays.
            for (int i = 0; i < _state.CellsState.Length; i++)
            {
                for (int j = 0; j < _state.CellsState[i].intArray.Length; j++)
                    _state.CellsState[i].intArray[j] = _winState[i].intArray[j];
            }

            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);

            bool isWaitAnim = true;

            // The coroutine waits on a flag that the animated redraw clears when its timer ends,
            // so the completion event fires only after the tween.
            AnimUpdateCells(true, () => { isWaitAnim = false; });

            yield return new WaitWhile(() => { return isWaitAnim; });

            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            // Replaces the whole state and redraws instantly, with no lock and no callback.
            _state = state;

            AnimUpdateCells(false, null);
        }

        /// <summary>
        /// Serializable game state: CellsState holds one IntArray per board row with 0, 1 or 2 per
        /// cell, and MoveState is 1 when the player is to move and 2 when the enemy is.
        /// </summary>
        public class State : IMgStageState
        {
            public IntArray[] CellsState;
            public int MoveState;
        }

        /// <summary>
        /// Wraps a row so the 2D board and the offset tables can be Unity-serialized, since nested
        /// arrays cannot be serialized directly; the constructor replaces the default six-element
        /// array with the one passed in.
        /// </summary>
        [Serializable]
        public class IntArray
        {
            public int[] intArray = new int[6];

            public IntArray(int[] array)
            {
                intArray = array;
            }
        }

        /// <summary>
        /// View references for one board cell: RootImage's raycastTarget controls whether the cell
        /// accepts clicks, the player and enemy icons are shown through their alpha, and the Select
        /// images are highlight overlays.
        /// </summary>
        public class Cell
        {
            public GameObject Root;
            public Image RootImage;
            public Image PlayerIcon;
            public Image EnemyIcon;

            public Image SelectedIcon;
            public Image Select1;
            public Image Select2;

            public Image SelectEnemy;
        }

        void OnCellClick(int n, int m)
        {
            // The lambda below reads this flag when it runs, not when it is created; only a
            // completed move sets it, so selecting or deselecting never triggers a game check or
            // an enemy turn.
            bool isPlayerMakeStep = false;

            Action action = () =>
            {
                if(isPlayerMakeStep && CheckGame())
                    MakeEnemyStep();
            };

            // With nothing selected, only a click on one of the player's own pieces does anything;
            // it selects that piece.
            if (_selectedIconIdI == -1 && _selectedIconIdJ == -1)
            {
                if (_state.CellsState[n].intArray[m] == 1)
                {
                    _selectedIconIdI = n;
                    _selectedIconIdJ = m;

                    AnimUpdateCells(false, action);

                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerSelectItemSound, false);
                }
            }
            else if (_selectedIconIdI == n && _selectedIconIdJ == m)
            {
                // Clicking the selected piece again clears the selection.
                _selectedIconIdI = -1;
                _selectedIconIdJ = -1;

                AnimUpdateCells(false, action);

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerSelectItemSound, false);
            }
            else if(_state.CellsState[n].intArray[m] == 0)
            {
                // With a piece selected, UpdateCellsInput leaves only the selected cell and empty
                // cells within two rings clickable. The distance therefore decides between a clone
                // at radius 1 and a jump at radius 2.
                int radius = GetNeighboringCellRadius(_selectedIconIdI, _selectedIconIdJ, n, m);

                if (radius == 1)
                {
                    // Clone: the origin keeps its piece, the target gains one, and adjacent enemy
                    // pieces flip to the player.
                    _state.CellsState[n].intArray[m] = 1;
                    ChangeNeighboringCellByStep(n, m, 1);

                    _selectedIconIdI = -1;
                    _selectedIconIdJ = -1;

                    _state.MoveState = 2;
                    // The turn passes to the enemy before the animated redraw; its callback then
                    // checks the game and, if play continues, starts MakeEnemyStep.
                    isPlayerMakeStep = true;

                    OnStateUpdate?.Invoke(_state);
                    AnimUpdateCells(true, action);
                }
                else if (radius == 2)
                {
                    // Jump: the origin is emptied before the target is filled, so the piece count
                    // does not grow.
                    _state.CellsState[_selectedIconIdI].intArray[_selectedIconIdJ] = 0;

                    _state.CellsState[n].intArray[m] = 1;
                    ChangeNeighboringCellByStep(n, m, 1);

                    _selectedIconIdI = -1;
                    _selectedIconIdJ = -1;

                    _state.MoveState = 2;
                    isPlayerMakeStep = true;

                    OnStateUpdate?.Invoke(_state);
                    AnimUpdateCells(true, action);
                }

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerSelectCellSound, false);
            }

            // Every click, including plain selection changes, is reported to listeners.
            OnStateUpdate?.Invoke(_state);
        }

        void AnimUpdateCells(bool isWithAnimation, Action onComplete)
        {
            // An animated redraw locks input until the colour tweens finish, and the timer at the
            // end releases the lock.
            if (isWithAnimation)
                LockController.Instance.Lock(this);

            for (int i = 0; i < _fieldHeight; i++)
                for (int j = 0; j < _fieldWidth; j++)
                {
                    Color playerColor = _cells[i, j].PlayerIcon.color;
                    // Each cell's player and enemy icons are always present; only their alpha
                    // changes, so at most one of them is visible.
                    playerColor.a = _state.CellsState[i].intArray[j] == 1 ? 1 : 0;

                    Color enemyColor = _cells[i, j].EnemyIcon.color;
                    enemyColor.a = _state.CellsState[i].intArray[j] == 2 ? 1 : 0;

                    if (isWithAnimation)
                    {
                        _cells[i, j].PlayerIcon.DOColor(playerColor, _animTime);
                        _cells[i, j].EnemyIcon.DOColor(enemyColor, _animTime);
                    }
                    else
                    {
                        _cells[i, j].PlayerIcon.color = playerColor;
                        _cells[i, j].EnemyIcon.color = enemyColor;
                    }

                    // Every highlight is cleared first; only the current selection's highlights
                    // are switched back on below.
                    _cells[i, j].SelectedIcon.gameObject.SetActive(false);
                    _cells[i, j].Select1.gameObject.SetActive(false);
                    _cells[i, j].Select2.gameObject.SetActive(false);

                    _cells[i, j].SelectEnemy.gameObject.SetActive(false);
                }

            // Select1 marks empty cells reachable by a clone and Select2 those reachable by a
            // jump, clipped to the board.
            if(_selectedIconIdI != -1 && _selectedIconIdJ != -1)
            {
                _cells[_selectedIconIdI, _selectedIconIdJ].SelectedIcon.gameObject.SetActive(true);

                foreach(IntArray cell in _neighboringCells1)
                {
                    int i = cell.intArray[0] + _selectedIconIdI;
                    int j = cell.intArray[1] + _selectedIconIdJ;

                    if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] == 0)
                        _cells[i, j].Select1.gameObject.SetActive(true);
                }

                foreach (IntArray cell in _neighboringCells2)
                {
                    int i = cell.intArray[0] + _selectedIconIdI;
                    int j = cell.intArray[1] + _selectedIconIdJ;

                    if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] == 0)
                        _cells[i, j].Select2.gameObject.SetActive(true);
                }
            }

            if (isWithAnimation)
            {
                // With animation the callback waits _animTime. Without it, the callback runs at
                // once, before the click targets and scores below are refreshed.
                ProgramAnimationsManager.StartTimer(_animTime, () =>
                {
                    LockController.Instance.UnLock(this);
                    onComplete?.Invoke();
                });
            }
            else
                onComplete?.Invoke();

            UpdateCellsInput();
            UpdateScoreTexts();
        }

        void UpdateCellsInput()
        {
            // With no selection, only the player's own pieces can be clicked; empty cells and
            // enemy pieces ignore input.
            if(_selectedIconIdI == -1  && _selectedIconIdJ == -1)
            {
                for (int i = 0; i < _fieldHeight; i++)
                    for (int j = 0; j < _fieldWidth; j++)
                    {
                        if (_state.CellsState[i].intArray[j] == 1)
                            _cells[i, j].RootImage.raycastTarget = true;
                        else
                            _cells[i, j].RootImage.raycastTarget = false;
                    }
            }
            else
            {
                for (int i = 0; i < _fieldHeight; i++)
                    for (int j = 0; j < _fieldWidth; j++)
                    {
                        _cells[i, j].RootImage.raycastTarget = false;
                    }

                // With a selection, only the selected piece (to deselect it) and the empty cells
                // it can reach accept clicks.
                _cells[_selectedIconIdI, _selectedIconIdJ].RootImage.raycastTarget = true;

                foreach (IntArray cell in _neighboringCells1)
                {
                    int i = cell.intArray[0] + _selectedIconIdI;
                    int j = cell.intArray[1] + _selectedIconIdJ;

                    if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] == 0)
                    {
                        _cells[i, j].RootImage.raycastTarget = true;
                    }
                }

                foreach (IntArray cell in _neighboringCells2)
                {
                    int i = cell.intArray[0] + _selectedIconIdI;
                    int j = cell.intArray[1] + _selectedIconIdJ;

                    if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] == 0)
                    {
                        _cells[i, j].RootImage.raycastTarget = true;
                    }
                }
            }
        }

        void UpdateScoreTexts()
        {
            int playerCount = 0;
            int enemyCount = 0;

            for (int i = 0; i < _fieldHeight; i++)
                for (int j = 0; j < _fieldWidth; j++)
                {
                    if (_state.CellsState[i].intArray[j] == 1)
                        playerCount++;

                    else if (_state.CellsState[i].intArray[j] == 2)
                        enemyCount++;
                }

            _playerScoreText.text = playerCount.ToString();
            _enemyScoreText.text = enemyCount.ToString();
        }

        /// <summary>
        /// Returns 1 if the second cell is one ring from the first, 2 if it is two rings away, and
        /// 0 for the same cell or anything farther; for example, (0,0) to (2,1) gives 2. Board
        /// bounds are not checked here.
        /// </summary>
        int GetNeighboringCellRadius(int firstI, int firstJ, int secondI, int secondJ)
        {
            foreach (IntArray cell in _neighboringCells1)
            {
                int i = cell.intArray[0] + firstI;
                int j = cell.intArray[1] + firstJ;

                if (i == secondI && j == secondJ)
                    return 1;
            }

            foreach (IntArray cell in _neighboringCells2)
            {
                int i = cell.intArray[0] + firstI;
                int j = cell.intArray[1] + firstJ;

                if (i == secondI && j == secondJ)
                    return 2;
            }

            return 0;
        }

        /// <summary>
        /// Flips every occupied in-bounds neighbour of (n, m) that is not already value, then plays
        /// one sound if anything flipped: the enemy-destroy sound when the player captured, and the
        /// player-destroy sound when the enemy did.
        /// </summary>
        void ChangeNeighboringCellByStep(int n, int m, int value)
        {
            bool isSuccess = false;

            foreach (IntArray cell in _neighboringCells1)
            {
                int i = cell.intArray[0] + n;
                int j = cell.intArray[1] + m;

                if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] != 0 && _state.CellsState[i].intArray[j] != value)
                {
                    _state.CellsState[i].intArray[j] = value;
                    isSuccess = true;
                }
            }

            if (isSuccess)
            {
                if(value == 1)
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemyItemDestroySound, false);
                else if(value == 2)
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerItemDestroySound, false);
            }
        }

        /// <summary>
        /// Counts the pieces that a move to (n, m) would flip for value, with the same conditions
        /// as ChangeNeighboringCellByStep, without changing the board.
        /// </summary>
        int GetChangedNeighboringCellsCountByStep(int n, int m, int value)
        {
            int count = 0;

            foreach (IntArray cell in _neighboringCells1)
            {
                int i = cell.intArray[0] + n;
                int j = cell.intArray[1] + m;

                if (i >= 0 && i < _fieldHeight && j >= 0 && j < _fieldWidth && _state.CellsState[i].intArray[j] != 0 && _state.CellsState[i].intArray[j] != value)
                    count++;
            }

            return count;
        }

        void MakeEnemyStep()
        {
            // Picks the move first so the search animation can end on its target; the board
            // changes only after the animation.
            int[] nextStep = GetBestStep(2);

            if (nextStep != null)
            {
                Action animCallback = () =>
                {
                    // The board changes, the turn passes back to the player, and listeners are
                    // told before the animated redraw, whose callback checks whether the enemy's
                    // move ended the game.
                    MakeStep(nextStep[0], nextStep[1], nextStep[2], nextStep[3], 2);

                    _state.MoveState = 1;
                    OnStateUpdate?.Invoke(_state);

                    Action action = () =>
                    {
                        CheckGame();
                    };

                    AnimUpdateCells(true, action);
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemyMakeStepSounds, false);
                };

                AnimEnemySearchStep(nextStep[2], nextStep[3], animCallback);
            }
            else
            {
                Debug.LogWarning("No available steps for enemy!");
            }
        }

        void AnimEnemySearchStep(int bestStepI, int bestStepJ, Action onComplete)
        {
            // Input stays locked for the whole search animation and is released just before
            // onComplete runs.
            LockController.Instance.Lock(this);
            List<IntArray> availableSteps = GetAvailableStepsForSearchAnim(2);

            Action action = () =>
              {
                  LockController.Instance.UnLock(this);
                  onComplete?.Invoke();
              };

            RecoursiveShowAvaulableSteps(availableSteps, bestStepI, bestStepJ, 0, action);
        }

        void RecoursiveShowAvaulableSteps(List<IntArray> availableSteps, int bestStepI, int bestStepJ, int n, Action onComplete)
        {
            // Shows at most the first four shuffled candidate cells, each for 0.2 seconds while
            // hiding the previous one, then settles on the chosen target for 0.4 seconds. With ten
            // candidates that is 0.8 + 0.4 = 1.2 seconds; with two it is 0.4 + 0.4.
            if(n < 4 && availableSteps.Count > n)
            {
                if (n > 0)
                    _cells[availableSteps[n - 1].intArray[0], availableSteps[n - 1].intArray[1]].SelectEnemy.gameObject.SetActive(false);

                _cells[availableSteps[n].intArray[0], availableSteps[n].intArray[1]].SelectEnemy.gameObject.SetActive(true);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemySearchCellSounds, false);

                ProgramAnimationsManager.StartTimer(0.2f,
                    () => { RecoursiveShowAvaulableSteps(availableSteps, bestStepI, bestStepJ, n + 1, onComplete); });
            }
            else
            {
                // The last candidate shown is at n - 1, whether the loop stopped at four or ran
                // out of candidates.
                if (n > 0)
                    _cells[availableSteps[n - 1].intArray[0], availableSteps[n - 1].intArray[1]].SelectEnemy.gameObject.SetActive(false);

                _cells[bestStepI, bestStepJ].SelectEnemy.gameObject.SetActive(true);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemySearchCellSounds, false);

                ProgramAnimationsManager.StartTimer(0.4f, onComplete);
            }
        }

        /// <summary>
        /// Applies a move for either side with the same clone/jump rule as the player's clicks; a
        /// pair of cells at distance 0 or beyond two rings leaves the board unchanged.
        /// </summary>
        void MakeStep(int firstI, int firstJ, int secondI, int secondJ, int value)
        {
            int radius = GetNeighboringCellRadius(firstI, firstJ, secondI, secondJ);

            if (radius == 1)
            {
                _state.CellsState[secondI].intArray[secondJ] = value;
                ChangeNeighboringCellByStep(secondI, secondJ, value);
            }
            else if(radius == 2)
            {
                _state.CellsState[firstI].intArray[firstJ] = 0;
                _state.CellsState[secondI].intArray[secondJ] = value;
                ChangeNeighboringCellByStep(secondI, secondJ, value);
            }
        }

        //array = new int[] { firstI, firstJ, secondI, secondJ }
        int[] GetBestStep(int value)
        {
            // The -999 sentinel marks that no legal move was found, and in that case null is
            // returned.
            int maxWeight = -999;
            int firstBestI = -1;
            int firstBestJ = -1;
            int secondBestI = -1;
            int secondBestJ = -1;

            for (int i = 0; i < _fieldHeight; i++)
                for (int j = 0; j < _fieldWidth; j++)
                {
                    if(_state.CellsState[i].intArray[j] == value)
                    {
                        foreach (IntArray cell in _neighboringCells1)
                        {
                            int curI = cell.intArray[0] + i;
                            int curJ = cell.intArray[1] + j;

                            if (curI >= 0 && curI < _fieldHeight && curJ >= 0 && curJ < _fieldWidth && _state.CellsState[curI].intArray[curJ] == 0)
                            {
                                // A clone scores two per flipped piece plus one, and a jump scores
                                // two per flipped piece. Equal captures therefore favour a clone,
                                // while one extra capture favours a jump: 2·k+2 beats 2·k+1.
                                int curWeight = GetChangedNeighboringCellsCountByStep(curI, curJ, 2) * 2 + 1;

                                // Strict comparison keeps the first best move in row-major scan
                                // order and offset-table order when weights tie.
                                if (curWeight > maxWeight)
                                {
                                    maxWeight = curWeight;
                                    firstBestI = i;
                                    firstBestJ = j;
                                    secondBestI = curI;
                                    secondBestJ = curJ;
                                }
                            }
                        }

                        foreach (IntArray cell in _neighboringCells2)
                        {
                            int curI = cell.intArray[0] + i;
                            int curJ = cell.intArray[1] + j;

                            if (curI >= 0 && curI < _fieldHeight && curJ >= 0 && curJ < _fieldWidth && _state.CellsState[curI].intArray[curJ] == 0)
                            {
                                int curWeight = GetChangedNeighboringCellsCountByStep(curI, curJ, 2) * 2;

                                if (curWeight > maxWeight)
                                {
                                    maxWeight = curWeight;
                                    firstBestI = i;
                                    firstBestJ = j;
                                    secondBestI = curI;
                                    secondBestJ = curJ;
                                }
                            }
                        }
                    }
                }

            if (maxWeight != -999)
            {
                return new int[] { firstBestI, firstBestJ, secondBestI, secondBestJ };
            }

            return null;
        }

        /// <summary>
        /// Lists every empty in-bounds cell within two rings of any piece of value; a cell
        /// reachable from several pieces appears once per piece. Callers use the list's count to
        /// detect a side with no moves and its order for the search highlight.
        /// </summary>
        List<IntArray> GetAvailableStepsForSearchAnim(int value)
        {
            List<IntArray> availableSteps = new List<IntArray>();

            for (int i = 0; i < _fieldHeight; i++)
                for (int j = 0; j < _fieldWidth; j++)
                {
                    if (_state.CellsState[i].intArray[j] == value)
                    {
                        foreach (IntArray cell in _neighboringCells1)
                        {
                            int curI = cell.intArray[0] + i;
                            int curJ = cell.intArray[1] + j;

                            if (curI >= 0 && curI < _fieldHeight && curJ >= 0 && curJ < _fieldWidth && _state.CellsState[curI].intArray[curJ] == 0)
                            {
                                IntArray availableSez = new IntArray(new int[] { curI, curJ});
                                availableSteps.Add(availableSez);
                            }
                        }

                        foreach (IntArray cell in _neighboringCells2)
                        {
                            int curI = cell.intArray[0] + i;
                            int curJ = cell.intArray[1] + j;

                            if (curI >= 0 && curI < _fieldHeight && curJ >= 0 && curJ < _fieldWidth && _state.CellsState[curI].intArray[curJ] == 0)
                            {
                                IntArray availableSez = new IntArray(new int[] { curI, curJ});
                                availableSteps.Add(availableSez);
                            }
                        }
                    }
                }

            //Shuffle
            for (int i = 0; i < availableSteps.Count; i++)
            {
                // Swaps each entry with a randomly chosen one so the highlighted candidates vary
                // between turns.
                int randIndex = UnityEngine.Random.Range(0, availableSteps.Count - 1);
                IntArray temp = availableSteps[i];
                availableSteps[i] = availableSteps[randIndex];
                availableSteps[randIndex] = temp;
            }

            return availableSteps;
        }
    }
}
