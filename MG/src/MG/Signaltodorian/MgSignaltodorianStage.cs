/*
 * Runs a rotation puzzle in which objects sit on numbered slots. Clicking a control rotates three
 * objects among the centre slot and two neighbouring ring slots. State.Positions maps each object
 * to a slot index into _coordinates, with the ring objects by index and the centre object last.
 * Light rays on the objects report contact with the board collider, and the stage is won when
 * every ray touches it at once. A click locks input until the move tweens finish. Skip jumps to
 * the preset PositionForSkip layout behind a fade out and in.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Signaltodorian
{
    public class MgSignaltodorianStage : AMgStageController<MgSignaltodorianStage.State>
    {
        /// <summary>
        /// Serialized pairing of a CanvasGroup-faded object with the light rays it carries;
        /// PositionForSkip is the slot index the object takes when the stage is skipped.
        /// </summary>
        [Serializable]
        public class MovingObject
        {
            public CanvasGroup Object;
            public MgSignaltodorianLightRay[] LightRays;

            public int PositionForSkip;

            private Transform _objTransform;
            private int _id;

            public Transform ObjTransform => _objTransform;
            public int Id => _id;

            /// <summary>
            /// The id is the object's index in State.Positions; the centre object gets the index
            /// just after the last ring object.
            /// </summary>
            public void Init(MgSignaltodorianStage mgManager, Collider2D boardCollider, int id)
            {
                _id = id;
                _objTransform = Object.transform;
                foreach (var lightRay in LightRays)
                {
                    lightRay.Init(mgManager, boardCollider);
                }
            }

            public void SwitchColliders(bool newValue)
            {
                foreach (var lightRay in LightRays)
                {
                    lightRay.SwitchCollider(newValue);
                }
            }
        }

        /// <summary>
        /// Positions[i] holds the slot index of object i, with the centre object in the last entry;
        /// IsWon is set either by a full ray count or by Skip.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] Positions;
            public bool IsWon; 
        }

        private const float TWEEN_TIME = 0.5f;

        [SerializeField]
        private Collider2D _boardCollider;
        [SerializeField]
        private MovingObject[] _movingObjects;
        [SerializeField] 
        private MovingObject _movingObjectInCenter;
        [SerializeField]
        private MgSignaltodorianClickObject[] _clickObjects;

        /// <summary>
        /// Slot positions captured from each object's starting local position: slot i is where ring
        /// object i began, and the last slot is the centre object's start.
        /// </summary>
        private Vector2[] _coordinates;

        private int _totalNumberOfRays;
        private int _numberOfActiveRays;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            // The board collider starts disabled so rays can't light or be counted while objects
            // still sit at their scene positions; UpdateState enables it after placing them.
            _boardCollider.enabled = false;
            _numberOfActiveRays = 0;
            _totalNumberOfRays = 0;
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                _movingObjects[i].Init(this, _boardCollider, i);
                // Sums the rays of every object, centre included, to get the count needed for a
                // win.
                _totalNumberOfRays += _movingObjects[i].LightRays.Length;
            }
            _movingObjectInCenter.Init(this, _boardCollider, _movingObjects.Length);
            _totalNumberOfRays += _movingObjectInCenter.LightRays.Length;

            for (int i = 0; i < _clickObjects.Length; i++)
            {
                _clickObjects[i].Init(this, i);
            }

            _coordinates = new Vector2[_movingObjects.Length + 1];
            _coordinates[_coordinates.Length - 1] = _movingObjectInCenter.ObjTransform.localPosition;
            for(int i = 0; i < _coordinates.Length - 1; i++)
            {
                _coordinates[i] = _movingObjects[i].ObjTransform.localPosition;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State defaultState = new State() { Positions = new int[_movingObjects.Length + 1] };
            // Identity layout, with every object on the slot it started on; with three ring
            // objects Positions is {0, 1, 2, 3}.
            defaultState.Positions[defaultState.Positions.Length - 1] = defaultState.Positions.Length - 1;
            
            for (int i = 0; i < defaultState.Positions.Length - 1; i++)
            {
                defaultState.Positions[i] = i;
            }

            return defaultState;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // Click controls accept raycasts only while the stage isn't won.
            SetRaycast(!CheckWin());
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                _movingObjects[i].ObjTransform.localPosition = _coordinates[_state.Positions[i]];
            }
            _movingObjectInCenter.ObjTransform.localPosition = _coordinates[_state.Positions[_state.Positions.Length - 1]];
            // Enabled only after the objects are placed, so ray contacts are counted against the
            // restored layout.
            _boardCollider.enabled = true;
        }

        private void SetRaycast(bool newValue)
        {
            foreach (var clickObjecte in _clickObjects)
            {
                clickObjecte.SetRaycast(newValue);
            }
        }

        private void AnimateMovingObjectsAlpha(float newValue, Action onComplete = null)
        {
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                _movingObjects[i].Object.DOFade(newValue, TWEEN_TIME);
            }
            // Only the centre object's tween reports completion; all tweens share TWEEN_TIME, so
            // they finish together.
            _movingObjectInCenter.Object.DOFade(newValue, TWEEN_TIME).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Hiding turns ray colliders off before the fade, and showing turns them back on only
            // after the fade-in ends, so ray colliders are off throughout each fade.
            if (!isVisible)
            {
                SwitchAllRaysColliders(false);
                AnimateMovingObjectsAlpha(0, () =>
                {
                    onComplete?.Invoke();
                });
            }
            else
            {
                AnimateMovingObjectsAlpha(1, () =>
                {
                    SwitchAllRaysColliders(true);
                    onComplete?.Invoke();
                });
            }
        }
        private void SwitchAllRaysColliders(bool newValue)
        {
            for (int i = 0; i < _movingObjects.Length; i++)
            {
                _movingObjects[i].SwitchColliders(newValue);
            }

            _movingObjectInCenter.SwitchColliders(newValue);
        }

        public override bool CheckWin()
        {
            return _state.IsWon;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // IsWon is set first, so ray contacts made by the new layout can't complete the stage
            // a second time through NotifyAboutLightRayActivation.
            _state.IsWon = true;
            for(int i = 0; i < _state.Positions.Length - 1; i++)
            {
                _state.Positions[i] = _movingObjects[i].PositionForSkip;
            }
            _state.Positions[_state.Positions.Length - 1] = _movingObjectInCenter.PositionForSkip;

            OnStateUpdate?.Invoke(_state);
            // Fades out for TWEEN_TIME, moves the objects while they are hidden, then fades back
            // in before completing.
            SetVisibleForReset(false, null);
            yield return new WaitForSeconds(TWEEN_TIME);
            UpdateState(_state);
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(TWEEN_TIME);
            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        public void OnObjectClick(int clickedObjectId)
        {
            // Input stays locked while the objects move; MoveObject unlocks in each tween's
            // completion.
            LockController.Instance.Lock(this);
            // Three slots take part: the centre slot, the clicked control's slot k, and slot k+1,
            // which wraps to 0 past the last control.
            var positionIndexes = new[] {
                _movingObjects.Length,
                clickedObjectId,
                clickedObjectId + 1 < _clickObjects.Length ? clickedObjectId + 1 : 0 };
            var movingObjectsIds = GetMovingObjectsIds(positionIndexes);
            int lastPositionIndex = _state.Positions[movingObjectsIds[0]];
            // Rotates the three objects: the one in the centre goes to k, the one at k goes to
            // k+1, and the one at k+1 goes to the centre. With four controls and a click on 3, the
            // slots are centre, 3 and 0, so centre goes to 3, 3 goes to 0 and 0 goes to the
            // centre. lastPositionIndex keeps the centre slot because that entry is overwritten
            // first.
            for (int i = 0; i < 3; i++)
            {
                _state.Positions[movingObjectsIds[i]] = i == 2 ? lastPositionIndex : _state.Positions[movingObjectsIds[i + 1]];
                MoveObject(movingObjectsIds[i], i == 2 ? positionIndexes[0] : positionIndexes[i + 1]);
            }
        }

        /// <summary>
        /// Inverts Positions for the given slots: result[j] is the id of the object currently on
        /// positionIndexes[j].
        /// </summary>
        private int[] GetMovingObjectsIds(int[] positionIndexes)
        {
            int[] movingObjectsIds = new int[3];

            for (int i = 0; i < _state.Positions.Length; i++)
            {
                int index = Array.IndexOf(positionIndexes, _state.Positions[i]);
                if (index != -1)
                {
                    movingObjectsIds[index] = i;
                }
            }

            return movingObjectsIds;
        }

        private void MoveObject(int objectsId, int newPositionIndex)
        {
            // Ids past the ring range refer to the centre object.
            MovingObject objectToMove = objectsId < _movingObjects.Length
                ? _movingObjects[objectsId]
                : _movingObjectInCenter;

            // The moving object's ray colliders stay off during the slide and come back on only
            // once it has arrived.
            objectToMove.SwitchColliders(false);
            objectToMove.ObjTransform.DOLocalMove(_coordinates[newPositionIndex], TWEEN_TIME).OnComplete(() =>
            {
                // State is published once per moved object, after that object's tween ends.
                OnStateUpdate?.Invoke(_state);
                objectToMove.SwitchColliders(true);
                LockController.Instance.UnLock(this);
            });
        }

        public void NotifyAboutLightRayActivation(bool isActivated)
        {
            // A win needs every ray of every object touching the board at the same time; with two
            // objects of two rays each and a centre with one ray, all five must be active.
            _numberOfActiveRays = isActivated ? _numberOfActiveRays + 1 : _numberOfActiveRays - 1;
            if (!_state.IsWon && _numberOfActiveRays == _totalNumberOfRays)
            {
                _state.IsWon = true;
                OnStateUpdate?.Invoke(_state);
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }
    }
}
