/*
 * Runs the first ritual stage, where task objects are grouped into symbols that must be cleared in
 * array order. Only the current symbol's objects count as finds; any other object reaching
 * TaskFound costs one heart. Misses are saved per hidden-object scene, so health survives reloads.
 * Clearing a symbol hides its objects, plays the attack actions and removes an enemy heart.
 * CompletePreviousTasks rebuilds the symbol index and the found count from saved events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HOSystem.HoRitual {
    /// <summary>
    /// One symbol's tasks. The position in _tasksBySymbol is the order in which symbols are played
    /// and the index used for the item panel group.
    /// </summary>
    [Serializable]
    public class TasksBySymbol {
        public HOTask[] Tasks;
    }
    
    public class HoRitualStage1Controller: HOStageBase {
        [SerializeField]
        private List<ActionStep> _receiveDamageActionList;

        [SerializeField]
        private List<ActionStep> _attackActionList;

        [SerializeField]
        private List<ActionStep> _failActionSteps;
        
        [SerializeField]
        private HoRitualHealthView _playerHealthView;
        
        [SerializeField]
        private HoRitualHealthView _enemyHealthView;

        [SerializeField]
        private HoRitualStage1ItemTaskPanel _taskPanel;
        
        [SerializeField]
        private TasksBySymbol[] _tasksBySymbol;

        /// <summary>
        /// Decoy objects that belong to no symbol. UpdateInputs keeps them clickable, and WinStage
        /// deactivates them.
        /// </summary>
        [SerializeField]
        private GameObject[] _misleadingTasks;

        [SerializeField]
        private int _playerMaxHealth;

        private int _currentHealth;
        private int _currentSymbol;
        /// <summary>
        /// Number of objects found in the current symbol. TaskFound compares it with the number of
        /// tasks in that symbol, and it is reset to 0 whenever the symbol advances.
        /// </summary>
        private int _currentSubsymbolsFound;

        /// <summary>
        /// Stores the number of misses, not the remaining health, so health is rebuilt as max minus
        /// misses.
        /// </summary>
        private string MissClicksStateKey => _hOController.HOName + "_misses";

        public override void Init(HOController hOController) {
            base.Init(hOController);
            // Every "<object>Light" highlight starts hidden; ShowHighlightOnTaskObject reveals
            // them as objects are found.
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {                       
                        HOManager.SetVisibleGameObjectByName(taskObject.name + "Light", false);
                    }
                }
            }
        }
        
        public override void LoadStage() {
            base.LoadStage();
            
            InterfaceController.Instance.HidePanelRequest();
            _taskPanel.SetVisible(true);
            _playerHealthView.SetVisible(true);
            _enemyHealthView.SetVisible(true);
            
            UpdateInputs();
            
            // Example: with a maximum of 5 and 2 saved misses, the player starts with 3 hearts.
            // With no saved key, the value read is used as given.
            _currentHealth = _playerMaxHealth - SaverAdapter.GetInt(MissClicksStateKey);
            _playerHealthView.SetValue(_currentHealth);
            // The enemy always starts at 6 hearts here; CompletePreviousTasks and AttackEnemy then
            // lower it per symbol cleared.
            _enemyHealthView.SetValue(6);
        }
        
        public override void UpdateInputs() {
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        // Found objects lose input, so they cannot be clicked again after a
                        // reload.
                        bool enable = !IsEventDone(taskObject.name);
                        HOManager.SetInputGameObject(taskObject, enable);
                    }
                }
            }

            foreach (GameObject task in _misleadingTasks) {
                HOManager.SetInputGameObject(task, true);
            }
        }

        /// <summary>
        /// These four counter methods return fixed values, so the generic counters read 0 of 1 no
        /// matter how far the stage has got.
        /// </summary>
        public override int GetTotalValueForCounter() {
            return 1;
        }

        public override int GetCurrentValueForCounter() {
            return 0;
        }

        public override int GetTotalCorrectClicksCount() {
            return 1;
        }

        public override int GetCurrentCorrectClicksCount() {
            return 0;
        }

        /// <summary>
        /// Walks the symbols in order to restore saved progress. Each symbol's panel is shown
        /// without animation, and its done objects are marked collected and highlighted. The loop
        /// stops at the first symbol with any undone object, leaving _currentSymbol on it and
        /// _currentSubsymbolsFound at its done count. Example: with three symbols, the first two
        /// fully done and the third with 1 object done, the result is _currentSymbol 2, found 1 and
        /// enemy health 4.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel) {
            base.CompletePreviousTasks(isWithChangesInPanel);
            _currentSymbol = 0;
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                _taskPanel.SetTasks(_currentSymbol, false);
                // The count is reset for every symbol, so after the break it holds only the
                // unfinished symbol's finds.
                _currentSubsymbolsFound = 0;
                bool allDone = true;
                List<GameObject> doneObjects = new List<GameObject>();
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        if (!IsEventDone(taskObject.name)) {
                            allDone = false;
                            continue;
                        }
                        doneObjects.Add(taskObject);
                        _taskPanel.CompleteTask(task.TaskName, false);
                        ShowHighlightOnTaskObject(taskObject, false);
                        _currentSubsymbolsFound++;
                    }
                }

                if (!allDone) {
                    break;
                }
                
                // Only fully done symbols reach this point. Their objects and lights are removed,
                // and any extra hide effects are reloaded instead of being replayed.
                foreach (GameObject taskObject in doneObjects) {
                    HOManager.SetVisibleGameObject(taskObject, false);
                    HOManager.SetVisibleGameObjectByName(taskObject.name + "Light", false);
                    bool hasHiddenEffects = taskObject.TryGetComponent(out OnHOSpriteFoundClickEvent hideEffect);
                    if (hasHiddenEffects) {
                        hideEffect.LoadAdditionalHideEffects();
                    }

                }
                _currentSymbol++;
                _enemyHealthView.SetValue(6 - _currentSymbol);
            }
        }

        public override void TaskFound(GameObject taskGameObject, Action onComplete) {
            // The lookup searches only the current symbol. An object from a later symbol, or a
            // decoy, gives no task name and is treated as a miss.
            string taskName = _tasksBySymbol[_currentSymbol].Tasks.FirstOrDefault(task => task.ListTaskGameObjects.Contains(taskGameObject))?.TaskName;
            if (string.IsNullOrEmpty(taskName)) {
                ReceiveDamage();
                onComplete?.Invoke();
                return;
            }
            if (IsEventDone(taskGameObject.name)) {
                return;
            }
            SetEventDone(taskGameObject.name);
            _hOController.CheckFastItemFoundHOAchievements();
            _currentSubsymbolsFound++;
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            TasksBySymbol symbol = _tasksBySymbol[_currentSymbol];
            // Once the count reaches the symbol's task count, the whole symbol is cleared at once.
            if (symbol.Tasks.Length == _currentSubsymbolsFound) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        HOManager.HideSpriteWithFx(taskObject);
                        HOManager.SetVisibleGameObject(taskObject, false);
                    }
                }
                AttackEnemy();
                _currentSymbol++;
                _currentSubsymbolsFound = 0;
                // After the last symbol there is no panel group to switch to, so the panel is left
                // as it is.
                if (_currentSymbol != _tasksBySymbol.Length) {
                    _taskPanel.SetTasks(_currentSymbol);
                }
            } else {
                // A partial find only ticks the panel slot and lights the object; the objects stay
                // visible until the symbol is complete.
                _taskPanel.CompleteTask(taskName);
                ShowHighlightOnTaskObject(taskGameObject);
            }
            onComplete();
        }

        private void ShowHighlightOnTaskObject(GameObject taskGameObject, bool needAnim = true)
        {
            // The highlight is found by the naming convention "<object>Light". GameObject.Find
            // returns only active objects, and when nothing is found the highlight is skipped.
            GameObject lightGameObject = GameObject.Find(taskGameObject.name + "Light");
            if (lightGameObject != null)
            {
                HOManager.SetVisibleGameObject(lightGameObject, true);
                var spriteRenderer = lightGameObject.GetComponent<SpriteRenderer>();
                if (needAnim) {
                    // The alpha animates from 0 to 1 over 0.2 seconds; the restore path sets full
                    // white at once instead.
                    ProgramAnimationsManager.AnimateSpriteAlpha(spriteRenderer, 0, 1f, 0.2f);
                } else {
                    spriteRenderer.color = Color.white;
                }
            }
        }

        /// <summary>
        /// The stage is won only when every object of every symbol has its event done.
        /// </summary>
        public override bool IsWin() {
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        if (!IsEventDone(taskObject.name)) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hint candidates come from the current symbol's uncollected panel slots. Each undone
        /// object becomes a one-item list, and one list is picked at random. When no candidates
        /// remain, the method returns null.
        /// </summary>
        public override List<GameObject> GetHintInfo() {
            List<List<GameObject>> hintVariantsList = new List<List<GameObject>>();
            foreach (string taskName in _taskPanel.GetAvailableTasks()) {
                HOTask task = Array.Find(_tasksBySymbol[_currentSymbol].Tasks, x => x.TaskName == taskName);
                foreach (GameObject taskObject in task.ListTaskGameObjects) {
                    if (IsEventDone(taskObject.name))
                        continue;
                
                    hintVariantsList.Add(new List<GameObject>() { taskObject });
                }
            }

            if (hintVariantsList.Count == 0) {
                return null;
            }
            return hintVariantsList[UnityEngine.Random.Range(0, hintVariantsList.Count)];
        }

        /// <summary>
        /// Returns "&lt;StageName&gt;_&lt;object name&gt;" for every task object, in symbol, task
        /// and object order.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> result = new List<string>();
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        result.Add(StageName + "_" + taskObject.name);
                    }
                }
            }
            return result;
        }
        
        private void AttackEnemy() {
            // Input stays locked while the attack actions play. The enemy heart is removed only
            // when they finish, and only then is input released.
            LockController.Instance.Lock(this);
            Executor.Execute(_attackActionList, _hOController.gameObject, () => {
                _enemyHealthView.Decrease();
                LockController.Instance.UnLock(this);
            });
        }

        private void ReceiveDamage() {
            Executor.Execute(_receiveDamageActionList, _hOController.gameObject, () => {
                // The damage is applied only after the damage actions finish. The guard stops
                // health going below zero when misses pile up during the animation.
                if (_currentHealth <= 0) {
                    return;
                }
                _currentHealth--;
                // Example: with a maximum of 5 and health falling to 2, the saved misses become 3,
                // and they are saved at once.
                SaverAdapter.SetInt(MissClicksStateKey, _playerMaxHealth - _currentHealth);
                SaverAdapter.Save();
                _playerHealthView.Decrease();
                // The last heart triggers the controller's failure handling and the fail action
                // steps. Input stays locked until those steps end.
                if (_currentHealth <= 0) {
                    LockController.Instance.Lock(this);
                    ((HoControllerCustomRitual)_hOController).OnStageFailed();
                    Executor.Execute(_failActionSteps, _hOController.gameObject, () => {
                        LockController.Instance.UnLock(this);
                    });
                }
            });
        }
        
        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
            
            // Only the player health view and the task panel are hidden here; the enemy health
            // view is left as it is.
            _playerHealthView.SetVisible(false);
            _taskPanel.SetVisible(false);
            foreach (TasksBySymbol symbol in _tasksBySymbol) {
                foreach (HOTask task in symbol.Tasks) {
                    foreach (GameObject taskObject in task.ListTaskGameObjects) {
                        taskObject.SetActive(false);
                    }
                }
            }
            foreach (GameObject task in _misleadingTasks) {
                task.SetActive(false);
            }
        }
    }
}
