/*
 * A hex-hopping puzzle stage. Clicking an occupied hex selects its piece, and clicking a
 * highlighted empty neighbour whose sprite index matches moves the piece there. The hex left
 * behind takes the piece's left-behind sprite. Each move raises MovesCounter and fills the red
 * indicator, and reaching the allowed count runs Fail, which resets to the default layout behind
 * red and black fades. State is the source of truth: UpdateState rebuilds the whole board from it,
 * and OnStateUpdate publishes it after every move. The stage is won when each piece sits on its
 * own target hex. Init must run before GetDefaultState or UpdateState.
 */
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Fightwithkelpie
{
    public class MgFightwithkelpieStage : AMgStageController<MgFightwithkelpieStage.State>
    {
        /// <summary>
        /// Seconds used for fades, scale tweens and piece moves.
        /// </summary>
        private const float TWEEN_DURATION = 0.3f;

        [SerializeField] private Image _redIndicator;
        [SerializeField] private int _numberOfMovesAllowed;
        [SerializeField] private Sprite[] _changingSprites;
        [SerializeField] private MgFightwithkelpieMovingObject[] _movingObjects;
        [SerializeField] private MgFightwithkelpieHex[] _hexes;
        [SerializeField] private Image _redFilter;
        [SerializeField] private Image _blackFilter;

        [Header("Sounds")]
        [SerializeField] private AudioClip _onSelectAudio;
        [SerializeField] private AudioClip _onMoveAudio;
        [SerializeField] private AudioClip _onResetAudio;

        private float _progressBarStep;
        private Transform _movingObjectsParent;
        private MgFightwithkelpieHex _currentlySelectedHex;

        /// <summary>
        /// Per hex, in the same order as _hexes.
        /// </summary>
        private int[] _defaultSpriteIndexes;
        /// <summary>
        /// Per moving object: the index in _hexes of its default hex.
        /// </summary>
        private int[] _defaultObjectsPositions;
        /// <summary>
        /// Per moving object: the index in _hexes of its target hex, matched position by position
        /// in CheckWin.
        /// </summary>
        private int[] _winHexIndexes;

        private CanvasGroup _canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            // Example: 5 allowed moves gives a step of 0.2, so the indicator is full on the fifth
            // move.
            _progressBarStep = 1f / _numberOfMovesAllowed;
            _movingObjectsParent = _movingObjects[0].transform.parent;

            _defaultSpriteIndexes = new int[_hexes.Length];
            _defaultObjectsPositions = new int[_movingObjects.Length];
            for (int i = 0; i < _hexes.Length; i++)
            {
                _hexes[i].Init();

                _defaultSpriteIndexes[i] = _hexes[i].CurrentSpriteIndex;
            }
            _winHexIndexes = new int[_movingObjects.Length];
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                // DefaultHex and TargetHex must be elements of _hexes. Otherwise IndexOf gives -1,
                // and that value later indexes _hexes.
                _defaultObjectsPositions[i] = Array.IndexOf(_hexes, _movingObjects[i].DefaultHex);
                _winHexIndexes[i] = Array.IndexOf(_hexes, _movingObjects[i].TargetHex);
            }
        }
        public override IMgStageState GetDefaultState()
        {
            State state = new();

            // ToArray copies the arrays, so moves write to the state's own arrays and never to the
            // stored defaults.
            state.SpriteIndexes = _defaultSpriteIndexes.ToArray();
            state.ObjectsPositions = _defaultObjectsPositions.ToArray();
            state.MovesCounter = 0;

            // Also drops any selection, so a reset never continues from a stale hex.
            _currentlySelectedHex = null;
            return state;
        }
        public override void UpdateState(State state)
        {
            _state = state;
            // Set directly without a tween, because this is a full rebuild.
            _redIndicator.fillAmount = _progressBarStep * _state.MovesCounter;

            // Every hex is first repainted at full alpha and emptied. Then each piece is placed,
            // and OccupyHex hides the sprite under it.
            for (int i = 0; i < _hexes.Length; i++)
            {
                _hexes[i].ChangeSprite(_changingSprites[_state.SpriteIndexes[i]], _state.SpriteIndexes[i], 1);
                _hexes[i].DeoccupyHex();
            }
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                int hexIndex = _state.ObjectsPositions[i];
                _hexes[hexIndex].OccupyHex(_movingObjects[i]);
            }
        }
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == true)
            {
                // Restores the scale that Skip shrinks and that selection raises to 1.15.
                for (int i = 0; i < _movingObjects.Length; i++)
                {
                    _movingObjects[i].transform.localScale = new Vector3(1, 1, 1);
                }

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onResetAudio);
            }

            // onComplete runs only after the fade finishes.
            _canvasGroup.DOFade(isVisible == false ? 0 : 1, TWEEN_DURATION).OnComplete(() => { onComplete?.Invoke(); });
        }
        public override void EndStage(Action onComplete)
        {
            for (int i = 0; i < _hexes.Length; i++)
            {
                // Disables every hex button and highlight so no move can start once the stage
                // ends.
                _hexes[i].SwitchRaycast(false);
            }

            base.EndStage(onComplete);
        }
        public override bool CheckWin()
        {
            // This check comes before the position check. A move that reaches the limit therefore
            // fails, even if it puts every piece on its target.
            if (_state.MovesCounter == _numberOfMovesAllowed)
            {
                StartCoroutine(Fail());
                return false;
            }

            // Stuck check: if no piece's hex has a neighbour with a matching index and the layout
            // is not the winning one, OnStageFailed is raised. The method still goes on and
            // returns false.
            bool isAnyMoveAvailable = false;
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                if (_hexes[_state.ObjectsPositions[i]].IsAnyMoveAvailable() == true) isAnyMoveAvailable = true;
            }
            if (isAnyMoveAvailable == false && _state.ObjectsPositions.SequenceEqual(_winHexIndexes) == false)
            {
                OnStageFailed?.Invoke();
            }

            // Each piece must be on its own target. Swapped pieces do not count as a win.
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                if (_state.ObjectsPositions[i] != _winHexIndexes[i]) return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the target positions into the state and publishes it. It then shrinks the pieces,
        /// rebuilds the board, grows them back and, after 1.2 seconds, reports completion if
        /// CheckWin passes.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.ObjectsPositions.Length; i++)
            {
                _state.ObjectsPositions[i] = _winHexIndexes[i];
            }
            OnStateUpdate?.Invoke(_state);

            foreach (MgFightwithkelpieMovingObject movingObject in _movingObjects)
            {
                movingObject.transform.DOScale(0, TWEEN_DURATION);
            }
            yield return new WaitForSeconds(TWEEN_DURATION);

            UpdateState(_state);

            foreach (MgFightwithkelpieMovingObject movingObject in _movingObjects)
            {
                movingObject.transform.DOScale(1, TWEEN_DURATION);
            }
            yield return new WaitForSeconds(1.2f);
            if (CheckWin()) OnStageCompleted?.Invoke();
        }
        public void OnHexClick(MgFightwithkelpieHex clickedHex)
        {
            // The lock is released on every path: at once for a repeat click, when the scale tween
            // ends for a selection, and when the move tween ends for a move.
            LockController.Instance.Lock(this);

            if (clickedHex == _currentlySelectedHex)
            {
                LockController.Instance.UnLock(this);
                return;
            }

            if (clickedHex.IsOccupied == true)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onSelectAudio);


                // Switching selection hides the old piece's highlights and shrinks it back first.
                if (_currentlySelectedHex != null)
                {
                    _currentlySelectedHex.TurnOnAdjacentHexes(false, false);
                    _currentlySelectedHex.OccupyingObject.transform.DOScale(1, TWEEN_DURATION);
                }
                _currentlySelectedHex = clickedHex;

                _currentlySelectedHex.OccupyingObject.transform.DOScale(1.15f, TWEEN_DURATION).OnComplete(() => {

                    // Highlights appear only after the grow tween, while input is still locked.
                    clickedHex.TurnOnAdjacentHexes(true);

                    LockController.Instance.UnLock(this);
                });
            }
            else
            {
                // The move is counted before any animation, and the state is changed right after.
                MoveProgressBar();

                // Highlights are hidden before the source hex's index changes, so the same
                // neighbours are matched as when they were shown.
                _currentlySelectedHex.TurnOnAdjacentHexes(false);

                int leftBehindSpriteIndex = _currentlySelectedHex.OccupyingObject.IndexOfSpriteLeftBehind;
                int currentHexIndex = Array.IndexOf(_hexes, _currentlySelectedHex);
                int newHexIndex = Array.IndexOf(_hexes, clickedHex);
                
                // Example: a piece with left-behind index 2 leaving hex 4 sets SpriteIndexes[4] to
                // 2.
                _state.SpriteIndexes[currentHexIndex] = leftBehindSpriteIndex;
                _state.ObjectsPositions[Array.IndexOf(_movingObjects, _currentlySelectedHex.OccupyingObject)] = newHexIndex;
                // The new sprite starts at alpha 0 and fades in as the piece leaves, while the
                // destination's sprite fades out.
                _currentlySelectedHex.ChangeSprite(_changingSprites[leftBehindSpriteIndex], leftBehindSpriteIndex, 0);
                _currentlySelectedHex.ChangeChildImageAlpha(1, TWEEN_DURATION);
                clickedHex.ChangeChildImageAlpha(0, TWEEN_DURATION);

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onMoveAudio);

                _currentlySelectedHex.OccupyingObject.transform.DOMove(clickedHex.transform.position, TWEEN_DURATION, false).OnComplete(() =>
                {
                    // OccupyHex reparents the piece and gives the destination the piece's index.
                    // The old hex is then emptied, and the selection follows the piece so the next
                    // click continues from it.
                    clickedHex.OccupyHex(_currentlySelectedHex.OccupyingObject);
                    _currentlySelectedHex.DeoccupyHex();

                    clickedHex.TurnOnAdjacentHexes(true);
                    _currentlySelectedHex = clickedHex;

                    OnStateUpdate?.Invoke(_state);

                    // Unlocked before CheckWin, so Fail can take the lock again straight away.
                    LockController.Instance.UnLock(this);

                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            }
        }

        private void MoveProgressBar()
        {
            _state.MovesCounter++;
            _redIndicator.DOFillAmount(_progressBarStep * _state.MovesCounter, TWEEN_DURATION);
        }
        /// <summary>
        /// Resets and publishes the default state at once. It then shows the red filter for 0.6 s
        /// plus a 1.5 s hold and fades in black for 0.6 s. After that it rebuilds the board, fades
        /// black out for 0.3 s and unlocks, about 3 s in all.
        /// </summary>
        private IEnumerator Fail()
        {
            LockController.Instance.Lock(this);

            // GetDefaultState also clears the current selection.
            _state = GetDefaultState() as State;
            OnStateUpdate?.Invoke(_state);

            _redFilter.DOFade(1, .6f);
            yield return new WaitForSeconds(0.6f + 1.5f);

            _blackFilter.DOFade(1, .6f);
            yield return new WaitForSeconds(0.6f);

            // The red filter is cleared while the screen is black, so its reset is not seen.
            _redFilter.color = new Color(1, 1, 1, 0);
            UpdateState(_state);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onResetAudio);
            _blackFilter.DOFade(0, TWEEN_DURATION);
            yield return new WaitForSeconds(TWEEN_DURATION);

            LockController.Instance.UnLock(this);
        }

        /// <summary>
        /// SpriteIndexes follows _hexes order, ObjectsPositions holds a _hexes index for each
        /// moving object, and MovesCounter counts moves up to _numberOfMovesAllowed.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] SpriteIndexes;
            public int[] ObjectsPositions;
            public int MovesCounter;
        }
    }
}
