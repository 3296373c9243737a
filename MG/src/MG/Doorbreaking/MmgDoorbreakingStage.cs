/*
 * Runs a puzzle stage made of rotating objects, drag objects, lamps and begin and end sign
 * objects. Clicking a rotating object turns it by _angleStep and sends home any drag object docked
 * on it. Sign-object collisions then report links. Each link lights its rotating object and
 * enables the colliders of the next one, or of the end sign object, so the chain is checked in
 * order from the begin sign object. Drag connections light every lamp whose listed drag objects
 * are all connected, and the stage is won once every drag object is connected. Progress lives in
 * State, which UpdateState reapplies and OnStateUpdate publishes after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Doorbreaking
{
    public class MmgDoorbreakingStage : AMgStageController<MmgDoorbreakingStage.State>
    {
        private const float TWEEN_TIME = 0.5f;

        /// <summary>
        /// Degrees added per click; -120 gives three positions per turn.
        /// </summary>
        [SerializeField] private int _angleStep = -120;
        [SerializeField] private MmgDoorbreakingWire[] _wires;
        [SerializeField] private MmgDoorbreakingDragObject[] _dragObjects;
        [SerializeField] private Lamp[] _lamps;
        /// <summary>
        /// Sorting order given to a dragged object's canvas; its wire gets one less.
        /// </summary>
        [SerializeField] private int _dragLayer = 100;
        [SerializeField] private RotatingObjectsInfo[] _rotatingObjectsInfo;
        [SerializeField] private MmgDoorbreakingSignObject _beginSignObject;
        [SerializeField] private MmgDoorbreakingSignObject _endSignObject;
        [SerializeField] private Image _endGreenLamp;
        [SerializeField] private Image _endRedLamp;
        [SerializeField] private GameObject _connectionVfx;
        
        [SerializeField, Header("Sounds")] private AudioClip _rotationSound;
        [SerializeField] private AudioClip _connectionVfxSound;
        [SerializeField] private AudioClip _wireStartDragSound;
        [SerializeField] private AudioClip _wireConnectionSound;

        /// <summary>
        /// Link ids reported so far, where a link id is the higher owner id of the two touching
        /// signs.
        /// </summary>
        private List<int> _connectedRotatingObjects;
        private GameObject[] _connectionVfxObjects;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = delegate { };
        
        public int DragLayer => _dragLayer;

        public override void Init()
        {
            foreach (var lamp in _lamps)
            {
                // Lamps start red: the green image is transparent and the red one is opaque.
                lamp.GreenLamp.color = new Color(1, 1, 1, 0);
                lamp.RedLamp.color = new Color(1, 1, 1, 1);
            }

            _endGreenLamp.color = new Color(1, 1, 1, 0);
            _endRedLamp.color = new Color(1, 1, 1, 1);
            
            for (var i = 0; i < _dragObjects.Length; i++)
            {
                _dragObjects[i].Init(this, i, _wireStartDragSound, _wireConnectionSound);
            }
            
            // Effect slots: one per rotating-object link, one for the finish link at index
            // _rotatingObjectsInfo.Length, and one per drag object counted down from the end. With
            // 3 rotating objects and 2 drag objects: links 0-2, finish 3, drag object 0 at 5, drag
            // object 1 at 4.
            _connectionVfxObjects = new GameObject[_rotatingObjectsInfo.Length + 1 + _dragObjects.Length];

            for (var i = 0; i < _rotatingObjectsInfo.Length; i++)
            {
                _rotatingObjectsInfo[i].Init(this, i);
            }
            
            _beginSignObject.Init(this);
            // The end sign object is flagged finish, so links to it go to
            // NotifyAboutFinalConnection.
            _endSignObject.Init(this, null, -1, true);
            _connectedRotatingObjects = new List<int>();
        }

        public override IMgStageState GetDefaultState()
        {
            var newState = new State
            {
                Angles = new int[_rotatingObjectsInfo.Length],
                DragObjectsConnections = new int[_dragObjects.Length],
                IsWon = false
            };

            for (var i = 0; i < newState.DragObjectsConnections.Length; i++)
            {
                // -1 marks a drag object at its start position.
                newState.DragObjectsConnections[i] = -1;
            }

            for (var i = 0; i < newState.Angles.Length; i++)
            {
                newState.Angles[i] = _rotatingObjectsInfo[i].StartAngle;
            }

            return newState;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (var i = 0; i < _state.Angles.Length; i++)
            {
                // Angles are set directly, not tweened, when a saved state is applied.
                _rotatingObjectsInfo[i].RotatingObject.transform.localEulerAngles = new Vector3(0, 0, _state.Angles[i]);
            }

            // A won state leaves rotating and drag objects without raycasts, so nothing can be
            // moved.
            SetRaycast(!CheckWin());

            for (var i = 0; i < _dragObjects.Length; i++)
            {
                _dragObjects[i].SetPositionAndAngle(_state.DragObjectsConnections[i]);
            }
            
            // Only the begin sign object and rotating object 0 start with colliders; later ones
            // are enabled as links are reported.
            _beginSignObject.SwitchCollider(true);
            _rotatingObjectsInfo[0].SwitchColliders(true);
        }

        private void SetRaycast(bool newValue)
        {
            for (var i = 0; i < _rotatingObjectsInfo.Length; i++)
            {
                _rotatingObjectsInfo[i].RotatingObject.SetRaycast(newValue);
            }

            for (var i = 0; i < _dragObjects.Length; i++)
            {
                _dragObjects[i].SetRaycast(newValue);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Rotating object 0 is turned last and alone carries onComplete; all tweens share
                // TWEEN_TIME, so it fires as the others end.
                for (var i = 1; i < _rotatingObjectsInfo.Length; i++)
                {
                    Rotate(_rotatingObjectsInfo[i].RotatingObject, _rotatingObjectsInfo[i].StartAngle);
                }
                
                Rotate(_rotatingObjectsInfo[0].RotatingObject, _rotatingObjectsInfo[0].StartAngle, () => onComplete?.Invoke());
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            return _state.IsWon;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The win angles are written and published before the tweens start; after one tween
            // length the drag objects are docked at their skip slots.
            for (var i = 0; i < _state.Angles.Length; i++)
            {
                _state.Angles[i] = _rotatingObjectsInfo[i].WinAngle;
            }
            OnStateUpdate?.Invoke(_state);
            
            for (var i = 0; i < _rotatingObjectsInfo.Length; i++)
            {
                Rotate(_rotatingObjectsInfo[i].RotatingObject, _rotatingObjectsInfo[i].WinAngle);
            }
            
            yield return new WaitForSeconds(TWEEN_TIME);

            for (var i = 0; i < _dragObjects.Length; i++)
            {
                _dragObjects[i].SetWinPositionAndAngle();
            }
        }

        public void OnObjectClick(MmgDoorbreakingRotatingObject clickedObject)
        {
            // The modulo keeps angles within one turn. With step -120 from 0: -120, -240, then
            // -360 % 360 = 0.
            _state.Angles[clickedObject.Id] = (_state.Angles[clickedObject.Id] + _angleStep) % 360;
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotationSound);
            Rotate(clickedObject, _state.Angles[clickedObject.Id], AfterRotation);
        }

        private void Rotate(MmgDoorbreakingRotatingObject clickedObject, float newAngle, Action onComplete = null)
        {
            // Each Rotate locks once and unlocks once when its tween completes.
            LockController.Instance.Lock(this);

            // A drag object docked on this rotating object is sent home and its slot cleared
            // before turning, and the lamps are rechecked.
            var index = Array.IndexOf(_state.DragObjectsConnections, clickedObject.Id);
            if (index != -1)
            {
                _dragObjects[index].ReturnToStartPosition();
                SaveDragPosition(index, -1);
                CheckLamps();
            }
            
            clickedObject.transform.DOLocalRotate(new Vector3(0, 0, newAngle), TWEEN_TIME).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            });
        }

        private void AfterRotation()
        {
            OnStateUpdate?.Invoke(_state);
            // IsWon is set true by CheckAllConnections.
            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        public void NotifyAboutNewConnection(int objectId, Transform obj1, Transform obj2)
        {
            // The null check skips reports that arrive before Init has created the list.
            if (_connectedRotatingObjects != null)
            {
                if (!_connectedRotatingObjects.Contains(objectId))
                {
                    _connectedRotatingObjects.Add(objectId);
                    _rotatingObjectsInfo[objectId].RotatingObjectAdd.color = new Color(1, 1, 1, 1);

                    ShowConnectionVfx(objectId, obj1, obj2);
                }

                // Link k enables the colliders of rotating object k+1, and the last link enables
                // the end sign object.
                if (objectId < _rotatingObjectsInfo.Length - 1)
                {
                    _rotatingObjectsInfo[objectId + 1].SwitchColliders(true);
                }
                else if (objectId == _rotatingObjectsInfo.Length - 1)
                {
                    _endSignObject.SwitchCollider(true);
                }
            }
            
        }

        private void ShowConnectionVfx(int index, Transform obj1, Transform obj2)
        {
            if (_connectionVfxObjects[index] != null)
            {
                _connectionVfxObjects[index].transform.position = Vector2.Lerp(obj1.position, obj2.position, 0.5f);
            }
            else
            {
                // The effect object is created on first use per slot and reused afterwards.
                _connectionVfxObjects[index] = Instantiate(_connectionVfx, transform);
            }
            _connectionVfxObjects[index].transform.position = Vector2.Lerp(obj1.position, obj2.position, 0.5f);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_connectionVfxSound);
            _connectionVfxObjects[index].SetActive(true);
        }

        private void HideConnectionVfx(int index)
        {
            // A broken piece link takes the later links and the finish link with it; a wire slot
            // hides only its own effect.
            var last = index < _rotatingObjectsInfo.Length ? _rotatingObjectsInfo.Length : index;
            // With 3 rotating objects, index 1 hides slots 1, 2 and 3, while index 4 hides only
            // slot 4.
            for (var i = index; i <= last; i++)
            {
                if (_connectionVfxObjects[i] != null)
                {
                    _connectionVfxObjects[i].SetActive(false);
                }
            }
        }

        public void NotifyAboutDisconnection(int objectId)
        {
            if (_connectedRotatingObjects != null)
            {
                // Dropping link k drops every later link too. With 3 rotating objects, k = 1
                // removes links 1 and 2, dims both highlights and turns off the colliders of
                // rotating object 2.
                _connectedRotatingObjects.RemoveAll(o => o == objectId || o > objectId);
                _rotatingObjectsInfo[objectId].RotatingObjectAdd.color = new Color(1, 1, 1, 0);
                for (var i = objectId + 1; i < _rotatingObjectsInfo.Length; i++)
                {
                    _rotatingObjectsInfo[i].SwitchColliders(false);
                    _rotatingObjectsInfo[i].RotatingObjectAdd.color = new Color(1, 1, 1, 0);
                }

                HideConnectionVfx(objectId);
                
                // Breaking the last link closes the end sign object as well.
                if (objectId == _rotatingObjectsInfo.Length - 1)
                {
                    _endSignObject.SwitchCollider(false);
                }
            }
        }

        public void NotifyAboutFinalConnection(bool newState, Transform obj1, Transform obj2)
        {
            if (newState)
            {
                ShowConnectionVfx(_rotatingObjectsInfo.Length, obj1, obj2);
            }
            else
            {
                HideConnectionVfx(_rotatingObjectsInfo.Length);
            }
            SwitchLamp(newState, _endGreenLamp, _endRedLamp);
        }

        private void SwitchLamp(bool isGreen, Image greenLamp, Image redLamp)
        {
            // Killing tweens on both images first means a quick toggle leaves no older fade
            // finishing after the new one.
            DOTween.Kill(greenLamp);
            DOTween.Kill(redLamp);
            
            greenLamp.DOFade(isGreen ? 1 : 0, 0.25f);
            redLamp.DOFade(isGreen ? 0 : 1, 0.25f);
        }

        public void SaveDragPosition(int dragObjId, int rotatingObjId)
        {
            // Every slot change is published at once; rotatingObjId -1 means at start.
            _state.DragObjectsConnections[dragObjId] = rotatingObjId;
            OnStateUpdate?.Invoke(_state);
        }

        public void NotifyAboutNewDragConnection(int dragObjId, Transform obj1, Transform obj2)
        {
            // Drag-object effects count down from the array end, after the link and finish slots.
            ShowConnectionVfx(_connectionVfxObjects.Length - 1 - dragObjId, obj1, obj2);
            CheckAllConnections();
            CheckLamps();
        }

        public void NotifyAboutDragDisconnection(int dragObjId)
        {
            HideConnectionVfx(_connectionVfxObjects.Length - 1 - dragObjId);
            CheckLamps();
        }

        private void CheckLamps()
        {
            foreach (var lamp in _lamps)
            {
                // A lamp turns green once every drag object it lists is connected, and red as soon
                // as one is not. It fades only when that changes, and a lamp with an empty list
                // goes green on the first check.
                if (lamp.IsSwitchedOn && Array.Exists(lamp.ConnectedDragObjectsIndexes,
                        x => _dragObjects[x].Connected == false))
                {
                    SwitchLamp(false, lamp.GreenLamp, lamp.RedLamp);
                    lamp.IsSwitchedOn = false;
                }
                else if (!lamp.IsSwitchedOn && !Array.Exists(lamp.ConnectedDragObjectsIndexes,
                             x => _dragObjects[x].Connected == false))
                {
                    SwitchLamp(true, lamp.GreenLamp, lamp.RedLamp);
                    lamp.IsSwitchedOn = true;
                }
            }
        }

        private void CheckAllConnections()
        {
            // Once won, further drag connections raise no second completion.
            if (_state.IsWon)
            {
                return;
            }
            
            foreach (var dragObject in _dragObjects)
            {
                if (dragObject.Connected == false)
                {
                    return;
                }
            }

            _state.IsWon = true;
            OnStateUpdate?.Invoke(_state);
            SetRaycast(false);
            OnStageCompleted?.Invoke();
        }

        public bool IsRotationObjectOccupied(int rotationObjectId)
        {
            // Any drag object saved on that rotating object occupies it; a dragged object has
            // already cleared its own entry.
            return Array.Exists(_state.DragObjectsConnections, c => c == rotationObjectId);
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// Angles is indexed by rotating-object id; DragObjectsConnections is indexed by
            /// drag-object id and holds a rotating-object id or -1.
            /// </summary>
            public int[] Angles;
            public int[] DragObjectsConnections;
            public bool IsWon;
        }
        
        [Serializable]
        public class Lamp
        {
            public Image GreenLamp;
            public Image RedLamp;
            /// <summary>
            /// Indexes into the stage's drag-object array.
            /// </summary>
            public int[] ConnectedDragObjectsIndexes;
            /// <summary>
            /// Tracks the shown colour so CheckLamps fades only on a change.
            /// </summary>
            [HideInInspector] public bool IsSwitchedOn;
        }

        [Serializable]
        public class RotatingObjectsInfo
        {
            public MmgDoorbreakingRotatingObject RotatingObject;
            public Image RotatingObjectAdd;
            public int StartAngle;
            public int WinAngle;
            public MmgDoorbreakingSignObject[] SignObjects;
            
            public void Init(MmgDoorbreakingStage mgManager, int id)
            {
                RotatingObject.Init(mgManager, id);
                RotatingObjectAdd.color = new Color(1,1,1,0);
                for (var i = 0; i < SignObjects.Length; i++)
                {
                    // Each sign object gets the rotating object and its id, which then serves as
                    // the sign's link id.
                    SignObjects[i].Init(mgManager, RotatingObject, id);
                }
            }

            public void SwitchColliders(bool newState)
            {
                for (var i = 0; i < SignObjects.Length; i++)
                {
                    SignObjects[i].SwitchCollider(newState);
                }
            }
        }
        
    }
}
