/*
 * Moves this object over a grid of preset positions, each addressed by a column id and a row id
 * within that column, and leaves clickable only the arrows whose step leads to an existing cell.
 * Start subscribes every arrow. A click adds that arrow's step to the current ids and calls
 * SetPosition, which tweens at constant speed while holding the LockController and reports the new
 * ids through OnPositionChanged when the move ends. Init must run before any arrow click, because
 * OnArrowClick and SetArrows read the ids it stores.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Intosecondstory
{
    public class MgIntosecondstoryCosmosController : MonoBehaviour
    {
        [System.Serializable]
        public class PositionColumn
        {
            public Vector3[] Positions;
        }

        /// <summary>
        /// The grid is jagged: columns may hold different numbers of positions, so the row bound is
        /// checked per column.
        /// </summary>
        [SerializeField] private PositionColumn[] _positionColums;

        /// <summary>
        /// World units per second. Move time is distance divided by this, so 600 units at 300 gives
        /// a 2 second move.
        /// </summary>
        [SerializeField] private float _speed = 300;

        [SerializeField] private MgIntosecondstoryArrow[] _arrows;

        public System.Action<int[]> OnPositionChanged;

        private Vector3 _currentPosition;

        /// <summary>
        /// The current {column, row} pair. It stays null until the first SetPosition, and it holds
        /// the caller's array, not a copy.
        /// </summary>
        private int[] _currentPositionIds;

        public void Start()
        {
            for (int i = 0; i < _arrows.Length; i++)
            {
                _arrows[i].OnClick += OnArrowClick;
            }
        }

        public void Init(int[] ids)
        {
            SetPosition(ids,true);
        }

        public void SetPosition(int[] ids, bool isInitialization, System.Action onComplete = null)
        {
            Vector3 newPosition = _positionColums[ids[0]].Positions[ids[1]];
            // Initialization snaps into place with no tween and no OnPositionChanged, and
            // onComplete runs at once.
            if (isInitialization)
            {
                transform.position = newPosition;
                _currentPosition = newPosition;
                _currentPositionIds = ids;
                onComplete?.Invoke();
            }
            else
            {
                float timeToMove = (_currentPosition - newPosition).magnitude / _speed;
                // The destination is stored before the tween starts, so SetArrows below and any
                // click during the move already use the new cell.
                _currentPosition = newPosition;
                _currentPositionIds = ids;
                LockController.Instance.Lock(this);
                transform.DOMove(newPosition, timeToMove).OnComplete(() =>
                {
                    OnPositionChanged?.Invoke(ids);
                    LockController.Instance.UnLock(this);
                    onComplete?.Invoke();
                });
            }

            // Runs in both branches before any tween ends, so arrows switch as soon as a move
            // begins.
            SetArrows();
        }

        private void SetArrows()
        {
            for (int i = 0; i < _arrows.Length; i++)
            {
                MgIntosecondstoryArrow arrow = _arrows[i];
                int[] currentArrowDir = new int[2];
                arrow.ArrowDirection.CopyTo(currentArrowDir, 0);

                // The candidate cell is the current ids plus the arrow step. For example, at {1,2}
                // an arrow {0,-1} points to {1,1}.
                currentArrowDir[0] += _currentPositionIds[0];
                currentArrowDir[1] += _currentPositionIds[1];
                
                // The column is checked first so the row bound is read only from a column that
                // exists. An arrow pointing off the grid stops receiving raycasts, which is why
                // OnArrowClick does no bounds check.
                if (currentArrowDir[0] < 0 || currentArrowDir[0] >= _positionColums.Length || currentArrowDir[1] < 0 || currentArrowDir[1] >= _positionColums[currentArrowDir[0]].Positions.Length)
                {
                    arrow.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                }
                else
                {
                    arrow.GetComponent<UnityEngine.UI.Image>().raycastTarget = true;
                }
            }
        }

        private void OnArrowClick(MgIntosecondstoryArrow arrow)
        {
            int[] newPositionIds = new int[2];
            newPositionIds[0] = _currentPositionIds[0] + arrow.ArrowDirection[0];
            newPositionIds[1] = _currentPositionIds[1] + arrow.ArrowDirection[1];
            SetPosition(newPositionIds, false);
        }
    }
}
