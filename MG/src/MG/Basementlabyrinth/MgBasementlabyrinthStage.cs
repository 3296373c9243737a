/*
 * Grid labyrinth where a character steps cell by cell between board corners, collects keys that
 * open door cells, and avoids enemies moving on looping Spine animations. Init turns the board's
 * corner transforms and the size of its boolean passability scheme into a table of cell-center
 * positions. State holds the character's column and row, which keys are found, and each enemy's
 * animation time, so UpdateState can restore the character, keys, doors and enemies. A reset fades
 * the characters out and replays the reset steps of found keys one at a time. Skip plays the
 * remaining key steps and places the character on the finish cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine;
using MG.Base;
using Spine.Unity;


namespace MG.Basementlabyrinth
{
    [RequireComponent(typeof(MgBasementlabyrinthScheme))]
    public class MgBasementlabyrinthStage : AMgStageController<MgBasementlabyrinthStage.State>
    {
        /// <summary>
        /// Scheme is indexed [column, row]; true means the cell can be entered. Door cells are
        /// opened by writing true into it.
        /// </summary>
        private MgBasementlabyrinthScheme _board;
        [SerializeField] private MgBasementlabyrinthCharacter _character;
        private CanvasGroup _characterCanvas;
        [SerializeField] private KeyDoor[] _keysAndDoors;
        [SerializeField] private CanvasGroup _enemiesParentCanvasGroup;
        [SerializeField] private Enemy[] _enemies;
       
        [SerializeField] private float _characterSpeed = .5f;
       
        public class State : IMgStageState
        {
            /// <summary>
            /// Two entries, column then row, both indexing Scheme and _coordinates.
            /// </summary>
            public int[] CharPos;
            /// <summary>
            /// One entry per key: 0 means not found (key visible, door closed), 1 means found (key
            /// hidden, door open).
            /// </summary>
            public int[] KeysState;
            /// <summary>
            /// Enemy track times, saved by OnDisable and restored by StartMovingEnemies, so enemies
            /// resume where they were.
            /// </summary>
            public float[] EnemiesAnimTime;
        }

        private float _cellHeight;
        private float _cellWidth;
        /// <summary>
        /// Local-space center of each cell, indexed [column, row]. Row 0 is the top row.
        /// </summary>
        private Vector2[,] _coordinates;
        private Spine.TrackEntry[] _enemiesTrackEntries;
        /// <summary>
        /// While set, enemy collisions do not fail the stage. It is raised when the reset fade-out
        /// starts and cleared once the fade-in completes.
        /// </summary>
        private bool _isResetInProgress;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;


        public override void Init()
        {
            _character.Init(_keysAndDoors, _enemies, this);
            _characterCanvas = _character.GetComponent<CanvasGroup>();
            
            _board = GetComponent<MgBasementlabyrinthScheme>();

            // For example, with corners at y 200 and -200, x -200 and 200, and a 4 by 4 scheme,
            // each cell is 100 by 100 units, cell [0, 0] is centered at (-150, 150) and cell [2,
            // 1] at (50, 50).
            _cellHeight = (_board.TopLeftCorner.localPosition.y - _board.BottomLeftCorner.localPosition.y) / _board.Scheme.GetLength(1);
            _cellWidth = (_board.TopRightCorner.localPosition.x - _board.TopLeftCorner.localPosition.x) / _board.Scheme.GetLength(0);
            _coordinates = new Vector2[_board.Scheme.GetLength(0), _board.Scheme.GetLength(1)];

            for (int i = 0; i < _coordinates.GetLength(0); i++)
            {
                for (int j = 0; j < _coordinates.GetLength(1); j++)
                {
                    if (i == 0 && j == 0)
                    {
                        _coordinates[0, 0] = new Vector2(_board.TopLeftCorner.localPosition.x + _cellWidth / 2,
                            _board.TopLeftCorner.localPosition.y - _cellHeight / 2);
                    }
                    else
                    {
                        _coordinates[i, j] = new Vector2(_coordinates[0, 0].x + _cellWidth * i,
                            _coordinates[0, 0].y - _cellHeight * j);
                    }
                }
            }

            _enemiesTrackEntries = new Spine.TrackEntry[_enemies.Length];
        }
        
        private void StartMovingEnemies()
        {
            // Each enemy's loop is restarted on track 0 and then jumped to its saved time. The
            // entries are kept so OnDisable can read the times back.
            for(int i = 0; i < _state.EnemiesAnimTime.Length; i++)
            {
                var entry = _enemies[i].SpineAnimator.AnimationState.SetAnimation(0, _enemies[i].ClipName, true);
                _enemiesTrackEntries[i] = entry;
                entry.TrackTime = _state.EnemiesAnimTime[i];
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                CharPos = new [] { _board.Start.Column, _board.Start.Row },
                KeysState = new int[_keysAndDoors.Length],
                EnemiesAnimTime = new float[_enemies.Length]
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // The character is placed directly, with no tween, on the saved cell.
            _character.transform.localPosition = _coordinates[_state.CharPos[0], _state.CharPos[1]];
            
            for (int i = 0; i < _state.KeysState.Length; i++)
            {
                _keysAndDoors[i].Key.gameObject.SetActive(_state.KeysState[i] == 0);
                
                //load
                if(_state.KeysState[i] == 1)
                {
                    Executor.Load(_keysAndDoors[i].StepsOnKeyFound);
                }
                else
                {
                    Executor.Load(_keysAndDoors[i].StepsOnReset);
                }
                // The door cell's passability is rebuilt from the key state, so a found key
                // reopens its door after loading.
                _board.Scheme[_keysAndDoors[i].CellBlockedByDoor.Column, _keysAndDoors[i].CellBlockedByDoor.Row] = Convert.ToBoolean(_state.KeysState[i]);
            }

            StartMovingEnemies();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Set before the fade so an enemy touching the character during the reset does not
                // raise a second failure.
                _isResetInProgress = true;
                
                _enemiesParentCanvasGroup.DOFade(0,_characterSpeed);
                _characterCanvas.DOFade(0, _characterSpeed).OnComplete(() =>
                {
                    StartCoroutine(ResetKeysAndDoorsRoutine(onComplete));
                });
            }
            else
            {
                _enemiesParentCanvasGroup.DOFade(1, _characterSpeed);
                _characterCanvas.DOFade(1, _characterSpeed).OnComplete(() =>
                {
                    onComplete?.Invoke();
                    _isResetInProgress = false;
                });;
            }
        }
        
        /// <summary>
        /// Walks the keys from last to first and waits for each found key's reset steps to finish
        /// before moving on, so they play one after another. The routine does not change KeysState
        /// or Scheme itself.
        /// </summary>
        private IEnumerator ResetKeysAndDoorsRoutine(Action onComplete)
        {
            bool isReadyForTheNextStep = false;

            for (int i = _state.KeysState.Length - 1; i > -1; --i)
            {
                isReadyForTheNextStep = false;
                
                if (_state.KeysState[i] == 1)
                {
                    Executor.Execute(_keysAndDoors[i].StepsOnReset, null, () =>
                    {
                        _keysAndDoors[i].Key.gameObject.SetActive(true);
                        isReadyForTheNextStep = true;
                    });
                }
                else
                {
                    isReadyForTheNextStep = true;
                }
                
                yield return new WaitWhile(()=> !isReadyForTheNextStep);
            }
            
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.CharPos[0] == _board.Finish.Column && _state.CharPos[1] == _board.Finish.Row;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The finish cell and every key are written into the state and published before any
            // animation plays, so the skip is kept even if the animations are cut short.
            _state.CharPos[0] = _board.Finish.Column;
            _state.CharPos[1] = _board.Finish.Row;
            int[] tmpState = new int[_state.KeysState.Length];

            for (int i = 0; i < _state.KeysState.Length; i++)
            {
                tmpState[i] = _state.KeysState[i];
                _state.KeysState[i] = 1;
            }

            OnStateUpdate?.Invoke(_state);
            bool isReadyForTheNextStep = false;
            _characterCanvas.DOFade(0, _characterSpeed);

            yield return new WaitForSeconds(_characterSpeed);

            // tmpState holds the key states from before the skip. Only keys that were still
            // unfound have their key hidden and their found-steps played, one at a time.
            for (int i = 0; i < tmpState.Length; i++)
            {
                isReadyForTheNextStep = false;
                if (tmpState[i] == 0)
                {
                    _keysAndDoors[i].Key.gameObject.SetActive(false);
                    Executor.Execute(_keysAndDoors[i].StepsOnKeyFound, null, () =>
                    {
                        isReadyForTheNextStep = true;
                    });
                }
                else
                {
                    isReadyForTheNextStep = true;
                }

                yield return new WaitWhile(() => !isReadyForTheNextStep);
            }

            _character.transform.localPosition = _coordinates[_state.CharPos[0], _state.CharPos[1]];
            
            yield return new WaitWhile(() => !isReadyForTheNextStep);
            
            // The character reappears on the finish cell. CheckWin now holds because CharPos was
            // set to the finish above.
            _characterCanvas.DOFade(1, _characterSpeed).OnComplete(() =>
            {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }

        /// <summary>
        /// The vertical directions change the row and the horizontal ones change the column; UP
        /// decreases the row because row 0 is the top. For example, from (2, 1), LEFT targets (1,
        /// 1). A target outside the grid or with Scheme false leaves the character in place and
        /// unlocks input at once.
        /// </summary>
        public void OnArrowClick(string direction)
        {
            LockController.Instance.Lock(this);
            int[] newPos = new int[2];
            switch(direction)
            {
                case "UP":
                    newPos = new[] { _state.CharPos[0], _state.CharPos[1] - 1 };
                    break;
                case "DOWN":
                    newPos = new[] { _state.CharPos[0], _state.CharPos[1] + 1 };
                    break;
                case "LEFT":
                    newPos = new[] { _state.CharPos[0] - 1, _state.CharPos[1] };
                    break;
                case "RIGHT":
                    newPos = new[] { _state.CharPos[0] + 1, _state.CharPos[1] };
                    break;
            }
            if(newPos[0] < 0 || newPos[0] > _board.Scheme.GetLength(0) - 1 || newPos[1] < 0 || newPos[1] > _board.Scheme.GetLength(1) - 1 || !_board.Scheme[newPos[0], newPos[1]])
            {
                LockController.Instance.UnLock(this);
                return;
            }
            // The state is updated before the move tween, but it is published and checked for a
            // win only when the tween ends. Input stays locked until then.
            _state.CharPos[0] = newPos[0];
            _state.CharPos[1] = newPos[1];
            
            _character.transform.DOLocalMove(_coordinates[newPos[0], newPos[1]], _characterSpeed).OnComplete(() =>
            {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);

                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }

        public void OnCollisionWithEnemy()
        {
            if (!_isResetInProgress)
            {
                OnStageFailed?.Invoke();
            }
        }

        public void OnKeyFound(int keyIndex)
        {
            // The key hides at once, but its door cell becomes passable and the state is published
            // only after the found-steps finish.
            _keysAndDoors[keyIndex].Key.gameObject.SetActive(false);
            Executor.Execute(_keysAndDoors[keyIndex].StepsOnKeyFound, null, () =>
            {
                _board.Scheme[_keysAndDoors[keyIndex].CellBlockedByDoor.Column, _keysAndDoors[keyIndex].CellBlockedByDoor.Row] = true;
                _state.KeysState[keyIndex] = 1;
                OnStateUpdate?.Invoke(_state);
            });
        }

        private void OnDisable()
        {
            // Copies each enemy's current track time into the state and publishes it, so the next
            // UpdateState resumes the enemies where they were. This reads the entries filled by
            // StartMovingEnemies.
            for (int i = 0; i < _state.EnemiesAnimTime.Length; i++)
            {
                _state.EnemiesAnimTime[i] = _enemiesTrackEntries[i].TrackTime;
            }

            OnStateUpdate?.Invoke(_state);
        }
    }
}
