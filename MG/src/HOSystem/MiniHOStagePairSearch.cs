/*
 * Runs a pairing stage of a mini hidden-object scene, where the player clicks two objects and the
 * stage checks whether both belong to the same pair task. Init hides every light and turns off
 * object input, and LoadStage shows the task panel, writes the remaining count and turns input
 * back on for unfinished tasks. Each click goes to TaskFound, which keeps at most one pending
 * object in _selectedSprite and then selects, deselects, accepts a correct pair or rejects a wrong
 * one. Every branch locks through LockController while lights fade or action steps run, and
 * unlocks before the caller's callback. Finished pairs are recorded with SetEventDone under the
 * task name, and IsWin, UpdateInputs, UpdateBigText, CompletePreviousTasks and the save IDs all
 * read that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;

namespace HOSystem
{
    public class MiniHOStagePairSearch : MiniHOStageBase
    {
        /// <summary>
        /// ChangeLight fades the Image alpha of the clicked object's light, while PlaySteps runs
        /// the task's open and close step lists through Executor instead.
        /// </summary>
        public enum SelectionMode
        {
            ChangeLight,
            PlaySteps
        }

        /// <summary>
        /// Every branch of TaskFound checks for these two values only.
        /// </summary>
        [SerializeField] private SelectionMode _selectionMode = default;

        /// <summary>
        /// Seconds for each light fade in AnimLightWithSound, and the base of the timers that move
        /// TaskFound on; with 0.2 here and a wrong pause of 0.2, a wrong pair's lights start fading
        /// out 0.4 s after the second click.
        /// </summary>
        [SerializeField] private float animLightTime = 0.2f;

        /// <summary>
        /// Extra wait in ChangeLight mode before a wrong pair is undone, added on top of
        /// animLightTime.
        /// </summary>
        [SerializeField] private float removeWrongLightPauseTime = 0.2f;
        /// <summary>
        /// Extra wait before a correct pair is resolved; at its default of 0 the lights start
        /// fading out as soon as the second light is fully on.
        /// </summary>
        [SerializeField] private float removeCorrectLightPauseTime;

        /// <summary>
        /// Only read in PlaySteps mode: when true, a correct pair skips both close step lists and
        /// its objects are hidden at once.
        /// </summary>
        [SerializeField] private bool _isNotPlayStepsAfterSuccessFind = true;

        /// <summary>
        /// HideWithFx calls HOManager.HideSpriteWithFx on both objects before they are hidden, and
        /// No hides them straight away; the values are set explicitly because Unity stores
        /// serialized enums as numbers.
        /// </summary>
        public enum TaskFoundDisappearModeEnum
        {
            HideWithFx = 0,
            No = 1 
        }
        public TaskFoundDisappearModeEnum TaskFoundDisappearMode = default;

        /// <summary>
        /// All four clips are optional, and each playback is skipped when its clip is null.
        /// </summary>
        [SerializeField] private AudioClip _showLightSound;
        [SerializeField] private AudioClip _hideLightSound;
        [SerializeField] private AudioClip _correctPairSound;
        [SerializeField] private AudioClip _wrongPairSound;

        /// <summary>
        /// Optional; GetHintInfo asks it for hint positions only when it is not null.
        /// </summary>
        public HOPagesBase PageComponent;

        /// <summary>
        /// Six default tasks; each Name is the key for its done state and its save ID, so two tasks
        /// with the same name would give GetIDListForSaveInBit the same ID twice.
        /// </summary>
        [SerializeField]
        public List<HOPairTask> PairTaskList = new List<HOPairTask>
        {
            new HOPairTask("task_1"),
            new HOPairTask("task_2"),
            new HOPairTask("task_3"),
            new HOPairTask("task_4"),
            new HOPairTask("task_5"),
            new HOPairTask("task_6"),
        };

        /// <summary>
        /// First object of a pending pair, or null when nothing is selected; TaskFound sets it on a
        /// first click and clears it on any second click, and LoadStage and Close clear it too.
        /// </summary>
        private GameObject _selectedSprite;

        /// <summary>
        /// Calls base first, then for every task turns off input on both objects and makes both
        /// light images fully transparent while keeping their RGB, so the first fade-in starts from
        /// an invisible light; a missing light logs a warning instead of throwing.
        /// </summary>
        public override void Init(MiniHOController miniHOController)
        {
            base.Init(miniHOController);

            foreach (var pairTask in PairTaskList)
            {
                HOManager.SetInputGameObject(pairTask.Object1, false);
                HOManager.SetInputGameObject(pairTask.Object2, false);

                if (pairTask.Light1 != null)
                {
                    // Color is a struct, so the changed alpha only takes effect once the copy is
                    // assigned back to the Image.
                    var pairTaskLightColor = pairTask.Light1.GetComponent<Image>().color;
                    pairTaskLightColor.a = 0.0f;
                    pairTask.Light1.GetComponent<Image>().color = pairTaskLightColor;
                }
                else Debug.LogWarning("Light1 object not setted in task '" + pairTask.Name + "'!");

                if (pairTask.Light2 != null)
                {
                    var pairTaskLightColor = pairTask.Light2.GetComponent<Image>().color;
                    pairTaskLightColor.a = 0.0f;
                    pairTask.Light2.GetComponent<Image>().color = pairTaskLightColor;
                }
                else Debug.LogWarning("Light2 object not setted in task '" + pairTask.Name + "'!");
            }
        }

        /// <summary>
        /// Clearing the selection here means a reloaded stage never resumes a half-made pair.
        /// </summary>
        public override void LoadStage()
        {
            HOManager.Instance.MiniTaskPanel.Show(null);
            UpdateBigText();
            UpdateInputs();

            _selectedSprite = null;
        }

        /// <summary>
        /// Unfinished tasks get input on both objects and finished ones lose it, so calling this
        /// again after progress keeps clicks limited to open pairs.
        /// </summary>
        public override void UpdateInputs()
        {
            foreach (var pairTask in PairTaskList)
            {
                if (!IsEventDone(pairTask.Name))
                {
                    HOManager.SetInputImage(pairTask.Object1, true);
                    HOManager.SetInputImage(pairTask.Object2, true);
                }
                else
                {
                    HOManager.SetInputImage(pairTask.Object1, false);
                    HOManager.SetInputImage(pairTask.Object2, false);
                }
            }
        }

        /// <summary>
        /// For tasks already marked done, for example from saved state, hides both objects and
        /// shows the task as completed through LoadCompletedTask, with no animation or sound;
        /// isWithChangesInPanel only goes to the base call.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);

            foreach (var pairTask in PairTaskList)
            {
                if (IsEventDone(pairTask.Name))
                {
                    HOManager.SetVisibleGameObject(pairTask.Object1, false);
                    HOManager.SetVisibleGameObject(pairTask.Object2, false);
                    pairTask.LoadCompletedTask();
                }
            }
        }

        /// <summary>
        /// Looks up key "tsk_" + HOName + "_" + StageName in the "level_ho_tasks" table and appends
        /// " x" and the number of unfinished tasks; with six tasks and two done the text ends in "
        /// x4".
        /// </summary>
        private void UpdateBigText()
        {
            string textPattern = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _miniHOController.HOName + "_" + StageName);

            int taskRemainCount = 0;
            foreach (var pairTask in PairTaskList)
            {
                if (!IsEventDone(pairTask.Name))
                    taskRemainCount++;
            }
            textPattern += " x" + taskRemainCount.ToString();

            HOManager.Instance.MiniTaskPanel.ShowBigText(textPattern);
        }

        /// <summary>
        /// Handles one click and picks one of four cases: first selection, click on the same object
        /// again, second object of the same task, or second object of another task; the caller's
        /// functionEnd runs once that case's animation or steps finish.
        /// </summary>
        public override void TaskFound(GameObject sprite, Action functionEnd)
        {
            if(_selectedSprite == null)
            {
                _selectedSprite = sprite;

                // select first
                HOPairTask pairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);

                // The lock holds until the fade timer or the open steps call funcEnd, which
                // unlocks first and then calls back.
                LockController.Instance.Lock(this);

                Action funcEnd = () =>
                {
                    LockController.Instance.UnLock(this);
                    functionEnd();
                };

                // The fade gets no callback; the parallel timer of animLightTime ends the step at
                // about the time the light is fully on.
                if (_selectionMode == SelectionMode.ChangeLight)
                {
                    if (pairTask.Object1 == sprite)
                    {
                        AnimLightWithSound(pairTask.Light1, true, null);
                    }
                    else if (pairTask.Object2 == sprite)
                    {
                        AnimLightWithSound(pairTask.Light2, true, null);
                    }

                    ProgramAnimationsManager.StartTimer(animLightTime, funcEnd);
                }
                else if (_selectionMode == SelectionMode.PlaySteps)
                {
                    // Any object that is not Object1 runs the second open list.
                    Executor.Execute((pairTask.Object1 == sprite) ? pairTask.OpenActionSteps1 : pairTask.OpenActionSteps2, null, funcEnd);
                }
            }
            else
            {
                // deselect if clicked twice on the same object
                if (_selectedSprite == sprite)
                {
                    // Resets the clicked object's own tint to white before its light or steps are
                    // undone.
                    _selectedSprite.GetComponent<Image>().color = Color.white;
                    HOPairTask pairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);

                    LockController.Instance.Lock(this);

                    Action funcEnd = () =>
                    {
                        LockController.Instance.UnLock(this);
                        functionEnd();
                    };

                    if (_selectionMode == SelectionMode.ChangeLight)
                    {
                        if (pairTask.Object1 == sprite)
                        {
                            AnimLightWithSound(pairTask.Light1, false, null);
                        }
                        else if (pairTask.Object2 == sprite)
                        {
                            AnimLightWithSound(pairTask.Light2, false, null);
                        }

                        ProgramAnimationsManager.StartTimer(animLightTime, funcEnd);
                    }
                    else if (_selectionMode == SelectionMode.PlaySteps)
                    {
                        Executor.Execute((pairTask.Object1 == sprite) ? pairTask.CloseActionSteps1 : pairTask.CloseActionSteps2, null, funcEnd);
                    }

                    // Cleared right away, while the close animation still runs under the lock.
                    _selectedSprite = null;
                }
                else
                {
                    // Both objects are looked up again, and a correct pair is when both lookups
                    // return the same task.
                    HOPairTask firstPairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);
                    HOPairTask pairTask = HOManager.GetPairTaskByObject(PairTaskList, sprite);

                    // Local copies for the closures below, because _selectedSprite is set to null
                    // before those closures run.
                    GameObject copyLink1 = _selectedSprite;
                    GameObject copyLink2 = sprite;

                    if (firstPairTask == pairTask)
                    {
                        LockController.Instance.Lock(this);
                        // Marked done before any animation starts, so UpdateBigText further down
                        // already counts this pair as finished.
                        SetEventDone(firstPairTask.Name);

                        Action funcEnd = () =>
                        {
                            // Last step of a correct pair: plays the hide sound, hides both
                            // objects and turns off their input, unlocks, and then gives the
                            // caller's callback to ShowCompletedTask, so functionEnd waits for
                            // that display.
                            Action funcHideSpritesFx = () =>
                            {
                                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                                if (TaskFoundDisappearMode == TaskFoundDisappearModeEnum.HideWithFx)
                                    HOManager.HideSpriteWithFx(copyLink1, null);
                                HOManager.SetVisibleGameObject(copyLink1, false);
                                HOManager.SetInputImage(copyLink1, false);

                                if (TaskFoundDisappearMode == TaskFoundDisappearModeEnum.HideWithFx)
                                    HOManager.HideSpriteWithFx(copyLink2, null);
                                HOManager.SetVisibleGameObject(copyLink2, false);
                                HOManager.SetInputImage(copyLink2, false);

                                LockController.Instance.UnLock(this);
                                firstPairTask.ShowCompletedTask(functionEnd);
                            };

                            // Both lights fade out together, and only Light2's fade end starts the
                            // hide step, since both fades take the same time.
                            if (_selectionMode == SelectionMode.ChangeLight)
                            {
                                if (_correctPairSound != null)
                                {
                                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctPairSound, false, 1f, 1f);
                                }

                                AnimLightWithSound(firstPairTask.Light1, false, null);
                                AnimLightWithSound(firstPairTask.Light2, false, funcHideSpritesFx);
                            }
                            else if (_selectionMode == SelectionMode.PlaySteps)
                            {
                                if (_isNotPlayStepsAfterSuccessFind == true)
                                {
                                    funcHideSpritesFx();
                                }
                                else
                                {
                                    // Runs the close steps of Object1 and then of Object2 one
                                    // after the other before the hide step.
                                    Executor.Execute(firstPairTask.CloseActionSteps1, null,
                                        () => Executor.Execute(firstPairTask.CloseActionSteps2, null, funcHideSpritesFx));
                                }
                            }
                        };
                        
                        // Only the second object's light fades in, since the first one's is
                        // already on; funcEnd then waits animLightTime plus
                        // removeCorrectLightPauseTime.
                        if (_selectionMode == SelectionMode.ChangeLight)
                        {
                            if (firstPairTask.Object1 == sprite)
                            {
                                AnimLightWithSound(firstPairTask.Light1, true, null);
                                ProgramAnimationsManager.StartTimer(animLightTime+ removeCorrectLightPauseTime, funcEnd);
                            }
                            else if (firstPairTask.Object2 == sprite)
                            {
                                AnimLightWithSound(firstPairTask.Light2, true, null);
                                ProgramAnimationsManager.StartTimer(animLightTime+ removeCorrectLightPauseTime, funcEnd);
                            }
                        }
                        else if (_selectionMode == SelectionMode.PlaySteps)
                        {
                            // Opens the second object with its own step list; the first object's
                            // open steps ran on its earlier click.
                            Executor.Execute(firstPairTask.Object1 == sprite ? firstPairTask.OpenActionSteps1 : firstPairTask.OpenActionSteps2, null, funcEnd);
                        }

                        _selectedSprite = null;

                        UpdateBigText();
                    }
                    else
                    {
                        // Wrong pair: spriteLightGO1 belongs to the object just clicked and
                        // spriteLightGO2 to the earlier selection, each found by comparing the
                        // object with the task's Object1 and Object2.
                        GameObject spriteLightGO1 = null;
                        HOPairTask pairTask1 = HOManager.GetPairTaskByObject(PairTaskList, sprite);
                        if (pairTask1.Object1 == sprite)
                        {
                            spriteLightGO1 = pairTask1.Light1;
                        }
                        else if (pairTask1.Object2 == sprite)
                        {
                            spriteLightGO1 = pairTask1.Light2;
                        }

                        GameObject spriteLightGO2 = null;
                        HOPairTask pairTask2 = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);
                        if (pairTask2.Object1 == _selectedSprite)
                        {
                            spriteLightGO2 = pairTask2.Light1;
                        }
                        else if (pairTask2.Object2 == _selectedSprite)
                        {
                            spriteLightGO2 = pairTask2.Light2;
                        }

                        // Undoes both objects: in ChangeLight mode it plays the wrong sound, fades
                        // both lights out and unlocks after animLightTime; in PlaySteps mode it
                        // closes the new object and then the old one before unlocking.
                        Action funcEnd = () =>
                        {
                            if (_selectionMode == SelectionMode.ChangeLight)
                            {
                                if (_wrongPairSound != null)
                                {
                                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongPairSound, false, 1f, 1f);
                                }

                                AnimLightWithSound(spriteLightGO1, false, null);
                                AnimLightWithSound(spriteLightGO2, false, null);

                                ProgramAnimationsManager.StartTimer(animLightTime, () =>
                                {
                                    LockController.Instance.UnLock(this);
                                    functionEnd();
                                });
                            }
                            else if (_selectionMode == SelectionMode.PlaySteps)
                            {
                                // The close list is picked by comparing the stored light with
                                // Light1, which matches the object chosen when the light was
                                // looked up.
                                Executor.Execute(spriteLightGO1 == pairTask1.Light1 ? pairTask1.CloseActionSteps1 : pairTask1.CloseActionSteps2, null,
                                    () => Executor.Execute(spriteLightGO2 == pairTask2.Light1 ? pairTask2.CloseActionSteps1 : pairTask2.CloseActionSteps2, null, () =>
                                    {
                                        LockController.Instance.UnLock(this);
                                        functionEnd();
                                    }));
                            }
                        };

                        // Locked before anything starts; in ChangeLight mode only the new light
                        // fades in, and funcEnd waits animLightTime plus removeWrongLightPauseTime
                        // so the player can see both lit.
                        LockController.Instance.Lock(this);
                        if (_selectionMode == SelectionMode.ChangeLight)
                        {
                            AnimLightWithSound(spriteLightGO1, true, null);
                            ProgramAnimationsManager.StartTimer(animLightTime+ removeWrongLightPauseTime, funcEnd);
                        }
                        else if (_selectionMode == SelectionMode.PlaySteps)
                        {
                            Executor.Execute(spriteLightGO1 == pairTask1.Light1 ? pairTask1.OpenActionSteps1 : pairTask1.OpenActionSteps2, null, 
                                funcEnd);
                        }

                        // Cleared at once, so the next click after the unlock is taken as a new
                        // first selection.
                        _selectedSprite = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fades the Image alpha from 0 to 1 when state is true or from 1 to 0 when false, over
        /// animLightTime, then calls functionEnd; the start alpha is forced, so a half-visible
        /// light jumps first, and the show or hide sound plays only if its clip is set.
        /// </summary>
        private void AnimLightWithSound(GameObject imageObject, bool state, Action functionEnd)
        {
            ProgramAnimationsManager.AnimateImageAlpha(imageObject.GetComponent<Image>(), state ? 0 : 1, state ? 1 : 0, animLightTime, functionEnd);
            if (state == true && _showLightSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_showLightSound, false, 1f, 1f);
            }
            else if (state == false && _hideLightSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_hideLightSound, false, 1f, 1f);
            }
        }

        /// <summary>
        /// True only when every task is done, and true for an empty task list too.
        /// </summary>
        public override bool IsWin()
        {
            bool val = true;
            foreach (var pairTask in PairTaskList)
            {
                if (!IsEventDone(pairTask.Name))
                {
                    val = false;
                    break;
                }
            }
            return val;
        }

        public override void WinStage(Action functionEnd)
        {
            // Hides the panel before the base win logic runs.
            HOManager.Instance.MiniTaskPanel.Hide();

            base.WinStage(functionEnd);
        }

        /// <summary>
        /// If a selection is pending, its light is made transparent at once, with no fade or sound,
        /// and the selection is cleared, so a later load does not start with a lit object.
        /// </summary>
        public override void Close()
        {
            if (_selectedSprite != null)
            {
                var pairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);
                if (pairTask.Object1 == _selectedSprite)
                {
                    var pairTaskLightColor = pairTask.Light1.GetComponent<Image>().color;
                    pairTaskLightColor.a = 0.0f;
                    pairTask.Light1.GetComponent<Image>().color = pairTaskLightColor;
                }
                else if (pairTask.Object2 == _selectedSprite)
                {
                    var pairTaskLightColor = pairTask.Light2.GetComponent<Image>().color;
                    pairTaskLightColor.a = 0.0f;
                    pairTask.Light2.GetComponent<Image>().color = pairTaskLightColor;
                }

                _selectedSprite = null;
            }

            HOManager.Instance.MiniTaskPanel.Hide();
        }

        /// <summary>
        /// Builds groups of objects that could be hinted and returns one group picked at random, or
        /// null when there are none.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> allPosList = new List<List<GameObject>>();

            // With no selection, each unfinished task with at least one active object adds one
            // group of its active objects.
            if (_selectedSprite == null)
            {
                // get All enabled objects
                foreach (var pairTask in PairTaskList)
                {
                    if (!IsEventDone(pairTask.Name))
                    {
                        if (pairTask.Object1.activeInHierarchy || pairTask.Object2.activeInHierarchy)
                        {
                            var allLinks = new List<GameObject>();
                            if (pairTask.Object1.activeInHierarchy)
                            {
                                allLinks.Add(pairTask.Object1);
                            }
                            if (pairTask.Object2.activeInHierarchy)
                            {
                                allLinks.Add(pairTask.Object2);
                            }
                            allPosList.Add(allLinks);
                        }
                    }
                }
            }
            else
            {
                // With a selection pending, the hint points to the partner object; if it is
                // inactive and PageComponent is set, page positions for it are added instead, and
                // the Count check keeps only the first such result.
                List<GameObject> enabledObject = new List<GameObject>();
                var pairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);

                if (pairTask.Object1 != _selectedSprite)
                {
                    if (pairTask.Object1.activeInHierarchy)
                    {
                        enabledObject.Add(pairTask.Object1);
                    }
                    else if (allPosList.Count == 0 && PageComponent != null)
                    {
                        allPosList.AddRange(PageComponent.GetHintPositionsForObjects(new List<GameObject> { pairTask.Object1 }));
                    }
                }

                if (pairTask.Object2 != _selectedSprite)
                {
                    if (pairTask.Object2.activeInHierarchy)
                    {
                        enabledObject.Add(pairTask.Object2);
                    }
                    else if (allPosList.Count == 0 && PageComponent != null)
                    {
                        allPosList.AddRange(PageComponent.GetHintPositionsForObjects(new List<GameObject> { pairTask.Object2 }));
                    }
                }

                // Added even when empty, so after this branch allPosList is never empty and the
                // zone fallback below only serves the no-selection case.
                allPosList.Add(enabledObject);
            }

            // Fallback when no group was found: for each unfinished task it takes the top zone
            // holding both objects, or the two objects themselves if there is none, and asks
            // PageComponent for their hint positions.
            if (allPosList.Count == 0 && PageComponent != null)
            {
                // get All zones for objects
                List<GameObject> objectsToHide = new List<GameObject>();
                foreach (var pairTask in PairTaskList)
                {
                    if (!IsEventDone(pairTask.Name))
                    {
                        var topZone = _miniHOController.GetTopZoneForGameObject(new List<GameObject>
                        {
                            pairTask.Object1,
                            pairTask.Object2
                        });

                        if (topZone == null)
                        {
                            objectsToHide.Add(pairTask.Object1);
                            objectsToHide.Add(pairTask.Object2);
                        }
                        else
                        {
                            objectsToHide.Add(topZone.gameObject);
                        }
                    }
                }

                allPosList.AddRange(PageComponent.GetHintPositionsForObjects(objectsToHide));
            }

            if (allPosList.Count > 0)
            {
                // The int overload of Random.Range leaves out its max value, so the index runs
                // from 0 to Count - 1.
                return allPosList[UnityEngine.Random.Range(0, allPosList.Count)];
            }

            return null;
        }

        /// <summary>
        /// One ID per task, in list order, made of StageName, "_" and the task name; for StageName
        /// "A" and the default list this gives "A_task_1" to "A_task_6".
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> ids = new List<string>();
            foreach (var pairTask in PairTaskList)
            {
                ids.Add(StageName + "_" + pairTask.Name);
            }

            return ids;
        }
    }
}
