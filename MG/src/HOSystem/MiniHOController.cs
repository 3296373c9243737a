/*
 * Runs a small hidden-object sequence made of MiniHOStageBase stages and stores its progress as
 * bits. On Awake it gives itself to each stage, registers scene zones and maps every stage save ID
 * to a bit index. It then loads the packed ints and replays already-won stages. TryLoad makes it
 * the current HO once its prerequisites are done and its win event is not, then loads the first
 * unfinished stage. When a stage is won and its disappear animations end, win actions run and the
 * next stage loads, finishing with HOManager.Win; it also answers hint queries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class MiniHOController : HOControllerBase, IHintable
    {
        /// <summary>
        /// Serialized by reference so the list can hold different stage subclasses.
        /// </summary>
        [SerializeReferenceButton]
        [SerializeReference]
        public List<MiniHOStageBase> Stages;
        
        /// <summary>
        /// Objects whose names must be recorded as done under this object's save destination before
        /// the mini HO becomes active.
        /// </summary>
        public List<GameObject> EventsBeforeStartMiniHO = new List<GameObject>();
        public List<HOZoneComponent> childZonesOfScene = new List<HOZoneComponent>();
        /// <summary>
        /// Number of found-object animations still running in the current stage.
        /// </summary>
        protected int disappearObjectCount;

        public Transform miniPanelRoot;
        
        /// <summary>
        /// Caches filled lazily by GetName and the first IsHintable call.
        /// </summary>
        protected ZoneControllerBase _hintableRoot;
        protected string _hintableRootName;
        protected bool _isHintableInited;
        protected string _hintableName;

        private void Awake()
        {
            // _hOName must be set before Init, because StateLoad builds save keys from it.
            _hOName = name;
            Init();
        }

        private void Init()
        {
            // Stages get the controller first because their event methods go through it. The bit
            // map and saved values are then in place before CompletePreviousTasks asks each stage
            // IsWin.
            foreach (MiniHOStageBase stage in Stages)
            {
                stage.Init(this);
            }
            
            childZonesOfScene = HOManager.AddAndInitAndReturnWithounParentHOZonesMiniHO(gameObject);
            
            StateInit();
            StateLoad();
            
            foreach (MiniHOStageBase stage in Stages)
            {
                stage.CompletePreviousTasks(false);
            }
            
        }

        public void TryLoad()
        {
            if(IsMiniHOActive() && HOManager.CurrentHO != this)
            {
                Load();
            }
        }

        /// <summary>
        /// Walks the stages from the first. Won stages replay their completion without panel
        /// changes, and the first unwon one is loaded and replayed with panel changes. Example:
        /// three stages with the first two won leave _currentStage at 2. If all are won,
        /// HOManager.Win runs unless the win event is already recorded, and _currentStage ends at
        /// Stages.Count.
        /// </summary>
        private void Load()
        {
            HOManager.CurrentHO = this;

            AudioSystem.Instance.PlayEffectSound(CommonSounds.start_mmg);

            disappearObjectCount = 0;

            _currentStage = 0;
            while (_currentStage < Stages.Count)
            {
                if (!Stages[_currentStage].IsWin())
                {
                    Stages[_currentStage].LoadStage();
                    Stages[_currentStage].CompletePreviousTasks(true);
                    
                    return;
                }
                else
                {
                    Stages[_currentStage].CompletePreviousTasks(false);

                    if (_currentStage == Stages.Count - 1)
                    {
                        if(!PlayerInfo.Instance.IsEventDone(HOName, WinObject.name))
                        {
                            HOManager.Win();                            
                        }
                    }
                }
                _currentStage++;
            }
        }

        public override void UpdateInputs()
        {
            // _currentStage can equal Stages.Count once everything is won, hence the range check.
            if (_currentStage >= 0 && _currentStage < Stages.Count)
            {
                Stages[_currentStage].UpdateInputs();
            }
        }

        public override void TaskFound(GameObject spriteName)
        {
            // Raised before the stage gets the callback, so the decrement in functionEnd matches
            // it. Example: two objects found close together give a count of 2, and only the second
            // callback can advance.
            disappearObjectCount++;

            Action functionEnd = () =>
            {
                disappearObjectCount--;
                if (disappearObjectCount == 0 && Stages[_currentStage].IsWin())
                {
                    LockController.Instance.UnLock(this);
                    GoToNextStage();                    
                }
            };

            Stages[_currentStage].TaskFound(spriteName, functionEnd);
            // A won stage with animations still running takes the lock; the callback that brings
            // the count to zero releases it and advances.
            if (disappearObjectCount != 0 && Stages[_currentStage].IsWin())
            {
                LockController.Instance.Lock(this);
            }
        }
        
        public override void MarkExecute(string markName)
        {
            if (_currentStage >= 0 && _currentStage < Stages.Count)
            {
                Stages[_currentStage].MarkExecute(markName);
            }
        }

        /// <summary>
        /// Runs the current stage's win sequence, then moves on; passing the last stage calls
        /// HOManager.Win.
        /// </summary>
        private void GoToNextStage()
        {
            Action functionEnd = () =>
            {
                _currentStage++;
                if (_currentStage < Stages.Count)
                {
                    Stages[_currentStage].LoadStage();
                }
                else
                {
                    HOManager.Win();
                }
            };

            Stages[_currentStage].WinStage(functionEnd);
        }

        public override void Win()
        {
            base.Win();
        }

        public override void PressWinOkButton()
        {
            base.PressWinOkButton();
            // Close then clears CurrentHO and closes the current stage.
            Close();
        }

        public override void UpdateLockedTaskIndication()
        {
            if (_currentStage >= 0 && _currentStage < Stages.Count)
            {
                Stages[_currentStage].UpdateLockedTaskIndication();
            }
        }     

        public void TryClose()
        {
            // Closes only when this is the current HO and still active.
            if (HOManager.CurrentHO == this && IsMiniHOActive())
            {
                Close();
            }
        }

        private void Close()
        {
            HOManager.CurrentHO = null;

            if (_currentStage < Stages.Count)
            {
                Stages[_currentStage].Close();
            }
        }

        /// <summary>
        /// Active when every prerequisite object is recorded as done under this object's save
        /// destination and the WinObject event is not. An empty prerequisite list leaves only the
        /// win check.
        /// </summary>
        public bool IsMiniHOActive()
        {
            string destinationName = PlayerInfo.Instance.GetEventObjectSaveDestination(gameObject);
            
            bool isAllPrevMiniHOsPassed = true;
            foreach (GameObject mgObject in EventsBeforeStartMiniHO)
            {
                if(!PlayerInfo.Instance.IsEventDone(destinationName, mgObject.name))
                {
                    isAllPrevMiniHOsPassed = false;
                    break;
                }
            }
            
            if(isAllPrevMiniHOsPassed)
            {
                bool isMiniMGPassed = PlayerInfo.Instance.IsEventDone(destinationName, WinObject.name) ?
                    true : false;

                return !isMiniMGPassed;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns null once the current stage is won or the index is past the last stage.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            if (_currentStage >= 0 && _currentStage < Stages.Count)
            {
                if(!Stages[_currentStage].IsWin())
                {
                    return Stages[_currentStage].GetHintInfo();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Gives every stage save ID a consecutive bit index in stage order and sizes the array at
        /// 32 bits per int. 40 IDs give (39/32)+1 = 2 ints and 32 give 1. Zero IDs give (-1/32)+1 =
        /// 1, because integer division truncates toward zero. A repeated ID throws from
        /// Dictionary.Add.
        /// </summary>
        protected override void StateInit()
        {
            _saveIDBitNumbers = new Dictionary<string, int>();
            int id = 0;
            
            foreach (MiniHOStageBase stage in Stages)
            {
                List<string> IDListForSaveInBit = stage.GetIDListForSaveInBit();
                
                foreach (string saveID in IDListForSaveInBit)
                {
                    _saveIDBitNumbers.Add(saveID, id);

                    id++;
                }
            }

            _saveInt = new int[((_saveIDBitNumbers.Count - 1) / 32) + 1];
        }

        protected override void StateLoad()
        {
            for (int i = 0; i < _saveInt.Length; i++)
            {
                // Int i is read from key "<_hOName>_i".
                _saveInt[i] = SaverAdapter.GetInt(_hOName + "_" + i.ToString());                
            }
        }
        protected override void StateSave()
        {
            for (int i = 0; i < _saveInt.Length; i++)
            {
                SaverAdapter.SetInt(_hOName + "_" + i.ToString(), _saveInt[i]);
            }

            // Every int is written first, then all are flushed together.
            SaverAdapter.Save();
        }
        
        /// <summary>
        /// Example: bit index 37 is int 1, bit 5. An unknown event name throws
        /// KeyNotFoundException.
        /// </summary>
        public override bool IsEventDone(string eventName)
        {
            int id = _saveIDBitNumbers[eventName];
            
            return BitOperations.Contains(_saveInt[id / 32], Bits.GetBit(id % 32));
        }
        
        /// <summary>
        /// Sets the bit and saves at once; SetEventUndone clears it the same way.
        /// </summary>
        public override void SetEventDone(string eventName)
        {
            int id = _saveIDBitNumbers[eventName];
            _saveInt[id / 32] = BitOperations.Add(_saveInt[id / 32], Bits.GetBit(id % 32));

            StateSave();
        }

        public override void SetEventUndone(string eventName)
        {
            int id = _saveIDBitNumbers[eventName];
            _saveInt[id / 32] = BitOperations.Remove(_saveInt[id / 32], Bits.GetBit(id % 32));

            StateSave();
        }
        
        private void OnDisable()
        {
            // TryClose runs only while an InterfaceController instance exists.
            if (InterfaceController.Instance != null)
            {
                TryClose();
            }
        }
        
        /// <summary>
        /// All four counter queries return -1 whatever the argument.
        /// </summary>
        public override int GetTotalValueForCounter(bool isForOnlyCurrentStage)
        {
            return -1;
        }
        public override int GetCurrentValueForCounter(bool isForOnlyCurrentStage)
        {
            return -1;
        }
        public override int GetTotalCorrectClicksCount()
        {
            return -1;
        }
        public override int GetCurrentCorrectClicksCount()
        {
            return -1;
        }
        
        //HO zones////////////////////
        
        public HOZoneComponent GetTopZoneForGameObject(List<GameObject> gameObjects)
        {
            // Returns the first zone, in childZonesOfScene order, that holds the objects itself or
            // in a child zone, or null if none does.
            foreach (HOZoneComponent zone in childZonesOfScene)
            {
                if (zone.IsGameObjectsInThisZoneAndChildZones(gameObjects))
                {
                    return zone;
                }
            }
        
            return null;
        }
        
        //Hintable////////////////////////
        
        public string GetName()
        {
            // The game object's name is cached on the first call.
            if (_hintableName == null)
            {
                _hintableName = gameObject.name;
            }
            return _hintableName;
        }
        
        public virtual bool IsHintable()
        {
            // Looks up once the nearest ZoneControllerBase above this object, including inactive
            // ones. Without one, the root name falls back to this object's name.
            if (!_isHintableInited)
            {
                _isHintableInited = true;
                _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
                _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.gameObject.name;
            }

            // When the root, or this object if there is no root, is active in the hierarchy, the
            // result depends only on this object being active and IsMiniHOActive.
            if (_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy
                || _hintableRoot == null && gameObject.activeInHierarchy)
            {
                return gameObject.activeSelf && IsMiniHOActive();
            }
            var zzController = _hintableRoot as ZZController;
            // An inactive ZZController root whose Gate is hidden is not hintable. Neither is an
            // InvZoneController root whose complete object is missing from the inventory. Other
            // roots fall through to the same final check.
            if (zzController != null && !zzController.Gate.activeInHierarchy
                || _hintableRoot is InvZoneController && Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) == null)
            {
                return false;
            }

            return gameObject.activeSelf && IsMiniHOActive();
        }
        
        /// <summary>
        /// Depends on IsHintable having filled the root cache; until then the root is null, so this
        /// logs and returns null. A ZZController root points the hint at its Gate, and any other
        /// root at the inventory object named after it.
        /// </summary>
        public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
        {
            isResetHint = false;
            if (_hintableRoot == null)
            {
                Debug.LogWarning(GetType().Name + ": " + _hintableRootName + " has no root and is inactive in hierarchy");
                return null;
            }
            var zzController = _hintableRoot as ZZController;
            if (zzController != null)
            {
                return new List<GameObject> {zzController.Gate};
            }
            return new List<GameObject> {Inventory.Instance.FindObjectInInventory(_hintableRootName)};
        }
        
        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public virtual List<string> GetObjectsBlockedByThis()
        {
            return new List<string>();
        }
    }
}
