/*
 * Runs a chase on a six-neighbour grid. The player blocks cells by clicking them, and after each
 * block the figurine steps toward the nearest win or lose cell found by a breadth-first search
 * over empty cells. The map is a flat row-major array with _columns cells per row, and odd and
 * even rows use different neighbour offsets. The stage completes when the figurine enters a win
 * cell. It fails when the figurine enters a lose cell, when no such cell is reachable, or when the
 * figurine's own cell is clicked. State records the blocked cells in click order plus the
 * figurine's index, and UpdateState replays them.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using MG.Base;

namespace MG.Snakecatch
{
    public class SnakecatchController : AMgStageController<SnakecatchController.State>
    {
        [SerializeField] private Transform _cellsRoot;

        [SerializeField] private int _columns;
        [SerializeField] private int _rows;
        [SerializeField] private List<ActiveCellController> _winCells = new List<ActiveCellController>();
        [SerializeField] private List<CellController> _loseCells = new List<CellController>();

        [SerializeField] private CellController[] _map;
        [SerializeField] private string _loseAnimationName;

        private CellController[] _layersArray;

        private int _figurineStartPositon;
        private Animator _animator;

        private int[] _moveVariantsOdd;
        private int[] _moveVariantsEven;

        [SerializeField]
        private AudioClip _loseSound;

        [SerializeField]
        private bool setLayersAutomatically;

        public class State : IMgStageState
        {
            public List<int> BlocedCellIndexes;
            public int FigurineIndex;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
		{
            _animator = GetComponent<Animator>();
            // Neighbour offsets by row parity, as on an offset hex grid. Odd rows reach up at -c-1
            // and -c, and even rows at -c and -c+1. With 5 columns, index 7 (row 1, odd)
            // neighbours 6, 8, 1, 2, 11 and 12.
            _moveVariantsOdd = new int[]
                                { -1, 1,
                                  -_columns -1, -_columns,
                                  _columns - 1, _columns };

            _moveVariantsEven = new int[]
                                    {-1, 1,
                                  -_columns, -_columns + 1,
                                  _columns, _columns + 1 };

            for(int i = 0; i < _map.Length; i++)
			{
                if (setLayersAutomatically)
                {
                    // Adds the cell's map index to its sprites' sorting orders, so cells later in
                    // the map draw over earlier ones.
                    _map[i].SetLayer(i);
                }
               

                if (_map[i] is ActiveCellController)
                {
                    var cell = _map[i] as ActiveCellController;
                    
                    cell.Init();
                    // Each active cell's click is routed to BlockCell.
                    cell.OnClick += BlockCell;
                    if (cell.Type == cellType.figurine)
                    {
                        // If several cells are authored as figurine, the last one in the map sets
                        // the start.
                        _figurineStartPositon = i;
                    }
                }
            }

            _state = GetDefaultState() as State;
        }

        public override IMgStageState GetDefaultState()
        {
            return new State() { BlocedCellIndexes = new List<int>(), FigurineIndex = _figurineStartPositon };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Rewrites the win and lose cells' types, because a figurine entering a cell replaces
            // its type with figurine.
            foreach (var item in _winCells)
            {
                item.Type = cellType.win;
            }
            foreach (var item in _loseCells)
            {
                item.Type = cellType.lose;
            }
            onComplete?.Invoke();
        }
        
        public override void EndStage(Action onComplete)
        {
            onComplete?.Invoke();
        }
		
        public override bool CheckWin()
        {
            // Won when any win cell currently holds the figurine.
            return _winCells.Find(x => x.Type == cellType.figurine) != null;
        }

        /// <summary>
        /// Moves the figurine straight to the middle entry of _winCells (index Count / 2, so 2 of
        /// 5), publishes the state and completes without waiting for animations.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            ((_map[_state.FigurineIndex]) as ActiveCellController).ExitFigurine();
            _winCells[_winCells.Count / 2].EnterFigurine();
            _state.FigurineIndex = Array.FindIndex(_map, x => x == _winCells[_winCells.Count / 2]);
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
            yield return null;
        }
		
        public override void UpdateState(State state)
        {
            // Input stays locked while the replay plays; only the last block's callback unlocks
            // it.
            LockController.Instance.Lock(this);
			
            // Returns every active cell to its starting type before the saved state is replayed.
            for (int i = 0; i < _map.Length; i++)
            {
                if (_map[i] is ActiveCellController)
                {
                    (_map[i] as ActiveCellController).Reset();
                }
            }

            _state = state;
            ((_map[_state.FigurineIndex]) as ActiveCellController).EnterFigurine();
            // All blocks but the last are replayed without waiting, and only the last block's
            // completion runs the win and lose checks. With no blocks, count is -1 and the checks
            // run at once.
            int count = _state.BlocedCellIndexes.Count - 1;
            for(int i = 0; i < count; i++)
			{
                ((_map[_state.BlocedCellIndexes[i]]) as ActiveCellController).BlockCell();
                // The type is set to blocked here, because BlockCell itself only disables input
                // and animates.
                _map[_state.BlocedCellIndexes[i]].Type = cellType.blocked;
            }

            if(count > -1)
			{
                ((_map[_state.BlocedCellIndexes[count]]) as ActiveCellController).BlockCell(() => 
                {
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        for (int i = 0; i < _map.Length; i++)
                        {
                            if (_map[i] is ActiveCellController)
                            {
                                (_map[i] as ActiveCellController).SetInput(false);
                            }
                        }
                        OnStageCompleted?.Invoke();
                    }

                    if (CheckLose())
                        Lose();
                });
                _map[_state.BlocedCellIndexes[count]].Type = cellType.blocked;
            }
			else
			{
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    for (int i = 0; i < _map.Length; i++)
                    {
                        if (_map[i] is ActiveCellController)
                        {
                            (_map[i] as ActiveCellController).SetInput(false);
                        }
                    }
                    OnStageCompleted?.Invoke();
                }

                if (CheckLose())
                    Lose();
            }
        }
        /// <summary>
        /// Breadth-first search from the figurine, in which priorityMap holds each cell's step
        /// distance and _map.Length means unreached. Each round takes the cells at the current
        /// distance and labels their unreached empty, win or lose neighbours with the next
        /// distance. A win or lose neighbour of the figurine is returned at once. A farther one is
        /// handed to GetIndexOfFirstStep, which traces it back to the first step. Returns -1 when
        /// no win or lose cell is reachable.
        /// </summary>
        private int GetBestMove()
        {
            List<int> priorityMap = new List<int>();
            for(int i = 0; i < _map.Length; i++)
            {
                priorityMap.Add(_map.Length);
            }
            
            int currentCost = 0;
            priorityMap[_state.FigurineIndex] = currentCost;

            while(currentCost < _map.Length)
            {
                var indexes = Enumerable.Range(0, priorityMap.Count).Where(i => priorityMap[i] == currentCost).ToList();
                ++currentCost;

                for(int i = 0; i < indexes.Count; i++)
                {
                    int index = indexes[i];
                    var moveVariants = index / _columns % 2 == 0 ? _moveVariantsEven : _moveVariantsOdd;
                    foreach (var variant in moveVariants)
                    {
                        if(currentCost == 1)
                        {
                            if (_map[index + variant].Type == cellType.lose || _map[index + variant].Type == cellType.win)
                                return index + variant;
                        }
                        if (priorityMap[index + variant] == _map.Length && (_map[index + variant].Type == cellType.win || _map[index + variant].Type == cellType.lose || _map[index + variant].Type == cellType.empty))
                        {
                            priorityMap[index + variant] = currentCost;
                        }
                        if (_map[index + variant].Type == cellType.lose || _map[index + variant].Type == cellType.win)
                            return GetIndexOfFirstStep(priorityMap, index + variant);
                    }
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Walks back from the target by stepping each time to the neighbour with the lowest
        /// distance label, and returns the first cell labelled 1, which is the figurine's next
        /// move. For a target labelled 3, the walk steps to a neighbour labelled 2 and returns that
        /// cell's neighbour labelled 1. Ties go to the earliest offset in the table, because
        /// Array.IndexOf returns the first minimum.
        /// </summary>
        private int GetIndexOfFirstStep(List<int> priorityMap, int targetIndex)
		{
            int[] priotities = new int[]{priorityMap.Count, priorityMap.Count, priorityMap.Count, priorityMap.Count, priorityMap.Count, priorityMap.Count };
            int current = targetIndex;
            int iterations = 0;
            while (true)
            {
                var moveVariants = current / _columns % 2 == 0 ? _moveVariantsEven : _moveVariantsOdd;
                for (int i = 0; i < _moveVariantsEven.Length; i++)
                {
                    int variant = current + moveVariants[i];
                    if(variant > -1 && variant < priorityMap.Count)
                        priotities[i] = priorityMap[variant];
                }
                int index = Array.IndexOf(priotities, priotities.Min());

                if (priorityMap[current + moveVariants[index]] == 1)
                {
                    return current + moveVariants[index];
                }

                current += moveVariants[index];
                iterations++;
            }
		}

        /// <summary>
        /// Clicking the figurine's cell fails the stage. Any other click marks the cell blocked,
        /// appends its map index to the state and lets the figurine answer with one move, whose
        /// completion releases the lock.
        /// </summary>
        private void BlockCell(ActiveCellController obj)
        {
            LockController.Instance.Lock(this);
            if (obj.Type == cellType.figurine)
            {
                Lose();
                LockController.Instance.UnLock(this);
            }
            else
            {
                obj.Type = cellType.blocked;
                _state.BlocedCellIndexes.Add(Array.FindIndex(_map, x => x == obj));
                FigurineMakeMove();
            }
        }

        private void FigurineMakeMove()
        {
            ((_map[_state.FigurineIndex]) as ActiveCellController).ExitFigurine(() =>
            {
                int bestMove = GetBestMove();
                if (bestMove < 0)
                {
                    Lose();
                    return;
                }

                // Finds the first map entry holding the chosen cell, which is bestMove itself
                // unless the same cell also sits earlier in _map.
                _state.FigurineIndex = Array.FindIndex(_map, x => x == _map[bestMove]);
                (_map[_state.FigurineIndex] as ActiveCellController).EnterFigurine(() =>
                {
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }

                    if (CheckLose())
                        Lose();

                    // The new state is published and input unlocked only after the enter animation
                    // ends.
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                });
            });
        }

        private bool CheckLose()
        {
            return _loseCells.Find(x => x.Type == cellType.figurine) != null;
        }
        private void Lose()
        {
            // With an Animator, the lose sound and clip play, and OnStageFailed fires after the
            // clip's length; without one, it fires at once.
            if(_animator != null)
			{
                var clip = Array.Find(_animator.runtimeAnimatorController.animationClips, x => x.name == _loseAnimationName);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_loseSound);

                _animator.Play(_loseAnimationName, 0, 0);
                StartCoroutine(ExecuteAfterTime(clip.length, OnStageFailed));
            }
			else
			{
                OnStageFailed?.Invoke();
            }
        }

        private IEnumerator ExecuteAfterTime(float time, Action onEnd)
        {
            yield return new WaitForSeconds(time);
            onEnd?.Invoke();
        }
    }
}
