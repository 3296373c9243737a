/*
 * Runs a hidden-object stage in which the player finds matching pairs of objects. TaskFound
 * receives each picked object: the first pick is highlighted, a second pick from the same pair
 * completes it, and a pick from another pair flashes and then resets both. A pick is highlighted
 * either by fading a light sprite or by running open and close action steps. Progress is stored as
 * named events through IsEventDone and SetEventDone, one per pair and one per mark, and those
 * events drive the counters, the win check, hints, inputs and task-panel locks. Until a mark's
 * event is done, its UnlockObjects stay without input; MarkExecute releases them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Stage type for pair matching; _selectedSprite is the only state that persists between two
    /// TaskFound calls.
    /// </summary>
    [Serializable]
    public class HOStagePairSearch : HOStageBase
    {
        /// <summary>
        /// ChangeLight fades the Light1 or Light2 sprite alpha for a picked object, while PlaySteps
        /// runs that object's open or close action steps instead.
        /// </summary>
        public enum SelectionMode
        {
            ChangeLight,
            PlaySteps
        }

        /// <summary>
        /// BIGTEXTCOUNTER shows one localized found/total line, while TASKPANEL lists each pair as
        /// its own task and limits hints and input to tasks the panel reports as available.
        /// </summary>
        public enum PanelMode
        {
            BIGTEXTCOUNTER = 1,
            TASKPANEL = 2
        }

        [SerializeField] private SelectionMode _selectionMode;
        /// <summary>
        /// Duration of the alpha fade in ChangeLight mode; the constructor sets it to 0.2.
        /// </summary>
        [SerializeField] private float animLightTime;
        /// <summary>
        /// Flips the light logic: lights start at alpha 1 and selecting fades them to 0, because
        /// the target alpha is computed as state XOR this flag.
        /// </summary>
        [SerializeField] private bool _isInverseLight;
        /// <summary>
        /// Passed as the target state to both lights after a correct pair in ChangeLight mode, so
        /// false turns both lights off and true leaves them lit.
        /// </summary>
        [SerializeField] private bool _isNotChangeLightAfterSuccessFind;
        /// <summary>
        /// In PlaySteps mode, true skips the close steps after a correct pair and finishes at once;
        /// the constructor defaults it to true.
        /// </summary>
        [SerializeField] private bool _isNotPlayStepsAfterSuccessFind;
        [SerializeField] private AudioClip _showLightSound;
        [SerializeField] private AudioClip _hideLightSound;
        [SerializeField] private AudioClip _correctPairSound;
        [SerializeField] private AudioClip _wrongPairSound;
        [SerializeField] private PanelMode _panelMode;

        /// <summary>
        /// Each entry's Name is its event id and its task-panel key; the constructor seeds six
        /// entries named task_1 to task_6.
        /// </summary>
        [SerializeField] public List<HOPairTask> PairTaskList;
        public List<HOMark> MarkList;

        /// <summary>
        /// First object of a pair awaiting its partner; it is null when nothing is selected and is
        /// cleared after a completed or mismatched pair.
        /// </summary>
        private GameObject _selectedSprite;

        public HOStagePairSearch() : base()
        {
            animLightTime = 0.2f;

            _isNotPlayStepsAfterSuccessFind = true;

            _panelMode = PanelMode.BIGTEXTCOUNTER;

            PairTaskList = new List<HOPairTask>
            {
                new HOPairTask("task_1"),
                new HOPairTask("task_2"),
                new HOPairTask("task_3"),
                new HOPairTask("task_4"),
                new HOPairTask("task_5"),
                new HOPairTask("task_6")
            };

            MarkList = new List<HOMark>();
        }

        /// <summary>
        /// Starts every pair with input off and its lights at the resting alpha, and turns off mark
        /// input; UpdateInputs later enables what should be clickable.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            foreach (var pairTask in PairTaskList)
            {
                HOManager.SetInputGameObject(pairTask.Object1, false);
                HOManager.SetInputGameObject(pairTask.Object2, false);

                if (pairTask.Light1 != null)
                {
                    var startColor = pairTask.Light1.GetComponent<SpriteRenderer>().color;
                    // Resting alpha is 0 normally and 1 when inverted, and only the alpha channel
                    // of the existing color changes.
                    startColor.a = _isInverseLight ? 1 : 0;
                    pairTask.Light1.GetComponent<SpriteRenderer>().color = startColor;
                }
                else
                    Debug.LogWarning("Light1 object not setted in task '" + pairTask.Name + "'!");

                if (pairTask.Light2 != null)
                {
                    var startColor = pairTask.Light2.GetComponent<SpriteRenderer>().color;
                    startColor.a = _isInverseLight ? 1 : 0;
                    pairTask.Light2.GetComponent<SpriteRenderer>().color = startColor;
                }
                else
                    Debug.LogWarning("Light2 object not setted in task '" + pairTask.Name + "'!");
            }

            // Marks also start locked; UpdateInputs re-enables those not blocked by other marks.
            foreach (var mark in MarkList)
                mark.UpdateInput(false);
        }

        /// <summary>
        /// Produces one id per pair followed by one per mark, each prefixed by the stage name, e.g.
        /// stage "s1" with pair "task_2" gives "s1_task_2".
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            var resultList = new List<string>();

            foreach (var pairTask in PairTaskList)
                resultList.Add(StageName + "_" + pairTask.Name);

            foreach (var mark in MarkList)
                resultList.Add(StageName + "_" + mark.MarkName);

            return resultList;
        }

        /// <summary>
        /// Hints the partner of a pending selection first; only when that finds nothing does it
        /// gather every unfinished, unlocked pair and mark, let HOManager keep the available ones,
        /// and have GetOneHintVariant pick one group.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            var result = new List<List<GameObject>>();

            if (_selectedSprite != null)
            {
                var list = new List<GameObject>();

                // The partner is whichever object of the selected pair is not the selected sprite
                // itself.
                HOPairTask pairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);
                if (pairTask.Object1 != _selectedSprite)
                    if (!HOManager.IsGameObjectLockedByMarks(pairTask.Object1, MarkList, this))
                        list.Add(pairTask.Object1);

                if (pairTask.Object2 != _selectedSprite)
                    if (!HOManager.IsGameObjectLockedByMarks(pairTask.Object2, MarkList, this))
                        list.Add(pairTask.Object2);

                // An empty list is not added, because any entry in result would skip the fallback
                // search below and leave no hint.
                if (list.Count > 0)
                    result.Add(list);
            }

            if (result.Count == 0)
            {
                var actionList = new List<HOHintAction>();

                var strTaskCollection = HOManager.Instance.TaskPanel.GetAvailableTaskList();
                foreach (var task in PairTaskList)
                    if (_panelMode == PanelMode.BIGTEXTCOUNTER || strTaskCollection.Find(x => x == task.Name) != null)
                    {
                        // A pair is offered only if neither of its objects is locked by a mark,
                        // since the player could not pick both otherwise.
                        if (!IsEventDone(task.Name) && !HOManager.IsGameObjectLockedByMarks(task.Object1, MarkList, this)
                            && !HOManager.IsGameObjectLockedByMarks(task.Object2, MarkList, this))
                        {
                            var hintAction = new HOHintAction();

                            // Both objects must pass the availability check, and both receive a
                            // hint point.
                            hintAction.ObjectsForCheckIsAvailable.Add(task.Object1);
                            hintAction.ObjectsForCheckIsAvailable.Add(task.Object2);

                            hintAction.ObjectsForShowHintPoint.Add(task.Object1);
                            hintAction.ObjectsForShowHintPoint.Add(task.Object2);

                            actionList.Add(hintAction);
                        }
                    }

                foreach (var mark in MarkList)
                {
                    // Marks locked by other marks are skipped, so hints follow the unlock order.
                    if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        var hintAction = new HOHintAction();

                        hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                        hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());

                        actionList.Add(hintAction);
                    }
                }

                result.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(actionList, _hOController));
            }

            return HOManager.GetOneHintVariant(result, true);
        }

        /// <summary>
        /// Returns true as soon as any Collider2D on the object or its children is enabled, and
        /// false if none exist or all are disabled.
        /// </summary>
        private bool IsActive(GameObject task)
        {
            foreach (var item in task.GetComponentsInChildren<Collider2D>())
            {
                if (item.enabled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the task panel, fills it in the chosen mode, then refreshes input and locks.
        /// </summary>
        public override void LoadStage()
        {
            base.LoadStage();
            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);

            if (_panelMode == PanelMode.BIGTEXTCOUNTER)
                UpdateBigText();

            else if (_panelMode == PanelMode.TASKPANEL)
            {
                var hoTaskList = new List<HOTask>();

                foreach (var pairTask in PairTaskList)
                {
                    var task = new HOTask(pairTask.Name);
                    // Each panel task gets a single null entry in ListTaskGameObjects.
                    task.ListTaskGameObjects = new List<GameObject> {null};
                    hoTaskList.Add(task);
                }

                HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, hoTaskList, _renamedPanelTitleKey, true, true);
            }

            // Runs after the panel is loaded because UpdateInputs reads the panel's available task
            // list in TASKPANEL mode.
            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Total equals the number of pairs, e.g. 6 with the constructor's list.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            return PairTaskList.Count;
        }

        /// <summary>
        /// Counts pairs whose event is done; marks are not counted.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int value = 0;
            foreach (var pairTask in PairTaskList)
            {
                if (IsEventDone(pairTask.Name))
                    value++;
            }

            return value;
        }

        /// <summary>
        /// Each completed pair counts as one correct click, so click totals mirror the pair
        /// counter.
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        /// <summary>
        /// Restores finished progress: done pairs are hidden and shown as completed, and done marks
        /// have their click zone or drop item disabled with its action steps loaded into their end
        /// state.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var pairTask in PairTaskList)
            {
                if (IsEventDone(pairTask.Name))
                {
                    HOManager.SetVisibleGameObject(pairTask.Object1, false);
                    HOManager.SetVisibleGameObject(pairTask.Object2, false);
                    pairTask.LoadCompletedTask();

                    // The panel is updated only on request and only when it lists pairs.
                    if (isWithChangesInPanel && _panelMode == PanelMode.TASKPANEL)
                        HOManager.Instance.TaskPanel.CompleteTask(pairTask.Name);
                }
            }

            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.INTERACTIVE)
                    {
                        // The click zone is looked up by scene name, the mark name plus
                        // "ClickZone"; if no object has that name, the mark is skipped.
                        var markClickZone = GameObject.Find(mark.MarkName + "ClickZone");
                        if (markClickZone)
                        {
                            HOManager.SetInputGameObject(markClickZone, false);
                            Executor.Load(markClickZone.GetComponent<OnClickEvent>().ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        // Drag-drop marks use the mark name plus "DropItem" and take their steps
                        // from HOMarkActionSteps rather than OnClickEvent.
                        var markDropPosition = GameObject.Find(mark.MarkName + "DropItem");
                        if (markDropPosition)
                        {
                            HOManager.SetInputGameObject(markDropPosition, false);
                            Executor.Load(markDropPosition.GetComponent<HOMarkActionSteps>().ActionSteps,null);
                        }
                    }
                }
            }

            // Base completion runs after this stage's objects are settled.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Pair objects get input only when the pair is unfinished and visible, and visibility is
        /// always true in BIGTEXTCOUNTER mode.
        /// </summary>
        public override void UpdateInputs()
        {

            var strTaskCollection = HOManager.Instance.TaskPanel.GetAvailableTaskList();
            foreach (var pairTask in PairTaskList)
            {
                var isVisTask = (_panelMode == PanelMode.BIGTEXTCOUNTER || strTaskCollection.Find(x => x == pairTask.Name) != null);
                var isInputTask = !IsEventDone(pairTask.Name) && isVisTask;

                HOManager.SetInputGameObject(pairTask.Object1, isInputTask);
                HOManager.SetInputGameObject(pairTask.Object2, isInputTask);
            }

            // The mark pass runs after the pair pass so that objects held by an unfinished mark
            // get their input turned off again, even though the pair loop enabled it.
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var markGo in mark.UnlockObjects)
                        HOManager.SetInputGameObject(markGo, false);

                    // A mark becomes clickable only once no other mark locks it.
                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                        mark.UpdateInput(true);
                }
            }
        }

        /// <summary>
        /// Completes a mark by name; an unknown name does nothing.
        /// </summary>
        public override void MarkExecute(string markName)
        {
            var markConfig = MarkList.Find(x => x.MarkName == markName);
            if (markConfig != null)
            {
                // The unlocked objects get input, and because the mark is now done, the
                // UpdateInputs call below no longer switches them off.
                foreach (var markGo in markConfig.UnlockObjects)
                    HOManager.SetInputGameObject(markGo, true);

                SetEventDone(markName);

                UpdateInputs();
                UpdateLockedTaskIndication();
            }
        }

        /// <summary>
        /// Locks every unfinished pair, unlocks those whose two objects are active and, when a zone
        /// is open, both inside it, then locks again any pair still held by an unfinished mark.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (var pairTask in PairTaskList)
            {
                if (!IsEventDone(pairTask.Name))
                {
                    HOManager.Instance.TaskPanel.SetTaskLock(pairTask.Name);
                }
            }

            HOZoneComponent zone = null;
            // An opened note's zone takes priority; otherwise the zone comes from the active
            // zone's Gate, but only when that zone is a ZZController.
            if (HOManager.CurrentOpenedNote != null)
                zone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                zone = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();

            if (zone != null)
            {
                foreach (var pairTask in PairTaskList)
                {
                    if (!IsEventDone(pairTask.Name) && pairTask.Object1.activeInHierarchy && pairTask.Object2.activeInHierarchy &&
                        zone.IsGameObjectsInThisZone(new List<GameObject> { pairTask.Object1, pairTask.Object2 }))
                    {
                        HOManager.Instance.TaskPanel.SetTaskUnlock(pairTask.Name);
                    }
                }
            }

            else
            {
                foreach (var pairTask in PairTaskList)
                {
                    if (!IsEventDone(pairTask.Name) && pairTask.Object1.activeInHierarchy && pairTask.Object2.activeInHierarchy)
                    {
                        HOManager.Instance.TaskPanel.SetTaskUnlock(pairTask.Name);
                    }
                }
            }

            // This final pass overrides the unlocks above, so a mark's lock wins over visibility.
            foreach (var mark in MarkList)
                if (!IsEventDone(mark.MarkName))
                    foreach (var markGo in mark.UnlockObjects)
                    {
                        // Maps a locked object back to the pair containing it so that pair's task
                        // is shown as locked.
                        var markTask = GetPairTaskByGameObject(markGo);
                        HOManager.Instance.TaskPanel.SetTaskLock(markTask.Name);
                    }
        }

        /// <summary>
        /// The stage is won when every pair is done; marks are not required, and an empty pair list
        /// counts as won.
        /// </summary>
        public override bool IsWin()
        {
            foreach (var pairTask in PairTaskList)
            {
                if (!IsEventDone(pairTask.Name))
                    return false;
            }

            return true;
        }

        public override void WinStage(Action functionEnd)
        {
            // Inputs are refreshed before the base win handling so that finished pairs lose input.
            UpdateInputs();
            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Each call takes one lock on LockController and releases it only when the fade or steps
        /// finish, then runs onAnimationEnd; calls made in parallel each pair their own lock and
        /// unlock.
        /// </summary>
        private void SwitchLightObjectTo(GameObject go, bool state, Action onAnimationEnd = null)
        {
            LockController.Instance.Lock(this);
            var pairTask = HOManager.GetPairTaskByObject(PairTaskList, go);
            if (_selectionMode == SelectionMode.ChangeLight)
            {
                // Chooses Light1 when go is Object1 of its pair and Light2 otherwise.
                var pairTaskSpr = pairTask.Object1 == go ? pairTask.Light1.GetComponent<SpriteRenderer>() : pairTask.Light2.GetComponent<SpriteRenderer>();

                // Target alpha is state XOR _isInverseLight, e.g. state true with no inverse gives
                // 1, and state true with inverse gives 0.
                ProgramAnimationsManager.AnimateSpriteAlpha(pairTaskSpr,
                    pairTaskSpr.color.a,
                    (state) ^ _isInverseLight ? 1 : 0,
                    animLightTime,
                    () =>
                    {
                        LockController.Instance.UnLock(this);
                        if (onAnimationEnd != null)
                            onAnimationEnd();
                    });

                // The show or hide sound depends only on the requested state, not on the inverse
                // flag.
                if (state == true && _showLightSound != null)
                    AudioSystem.Instance.PlayEffectSound(_showLightSound, false, 1f, 1f);
                else if (state == false && _hideLightSound != null)
                    AudioSystem.Instance.PlayEffectSound(_hideLightSound, false, 1f, 1f);
            }

            else if (_selectionMode == SelectionMode.PlaySteps)
            {
                // Open steps are used for true and close steps for false, taken from the side of
                // the pair that go belongs to.
                List<ActionStep> steps = null;
                if (state == true)
                    steps = pairTask.Object1 == go ? pairTask.OpenActionSteps1 : pairTask.OpenActionSteps2;
                else
                    steps = pairTask.Object1 == go ? pairTask.CloseActionSteps1 : pairTask.CloseActionSteps2;

                Executor.Execute(steps, null, () =>
                {
                    LockController.Instance.UnLock(this);
                    if (onAnimationEnd != null)
                        onAnimationEnd();
                });
            }
        }

        /// <summary>
        /// Plays the hide sound, fades out both objects with an effect, hides them and removes
        /// their input, clears the selection, refreshes the big-text counter and reports the task
        /// as complete.
        /// </summary>
        private void CompletePairTsak(GameObject sprite1, GameObject sprite2)
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            HOManager.HideSpriteWithFx(sprite1, null);
            HOManager.SetVisibleGameObject(sprite1, false);
            HOManager.SetInputGameObject(sprite1, false);
            HOManager.HideSpriteWithFx(sprite2, null);
            HOManager.SetVisibleGameObject(sprite2, false);
            HOManager.SetInputGameObject(sprite2, false);
            _selectedSprite = null;
            if (_panelMode == PanelMode.BIGTEXTCOUNTER)
                UpdateBigText();
            OnTaskComplete();
        }

        /// <summary>
        /// Handles one pick: it selects the first object, deselects when the same object is picked
        /// again, and otherwise compares the new pick with the pending one.
        /// </summary>
        public override void TaskFound(GameObject sprite, Action functionEnd)
        {
            if (_selectedSprite == null)
            {
                _selectedSprite = sprite;
                SwitchLightObjectTo(sprite, true, functionEnd);
            }
            else if (_selectedSprite == sprite)
            {
                // Deselecting also resets the object's own sprite tint to white before its light
                // switches off.
                _selectedSprite.GetComponent<SpriteRenderer>().color = Color.white;
                SwitchLightObjectTo(sprite, false, functionEnd);
                _selectedSprite = null;
            }
            else
            {
                // sprite1 is the new pick and sprite2 is the earlier selection whose pair is used
                // for the match check.
                var sprite1 = sprite;
                var sprite2 = _selectedSprite;
                var selectedPairTask = HOManager.GetPairTaskByObject(PairTaskList, sprite2);

                // The picks match only when the new object belongs to the same pair as the
                // selected one.
                if (selectedPairTask.Object1 == sprite1 || selectedPairTask.Object2 == sprite1)
                {
                    // The event is recorded before any animation, so counters and IsWin already
                    // see the pair as found while its effects play.
                    SetEventDone(selectedPairTask.Name);
                    SwitchLightObjectTo(sprite1, true, () =>
                                        {
                                            if (_selectionMode == SelectionMode.ChangeLight)
                                            {
                                                if (_correctPairSound != null)
                                                    AudioSystem.Instance.PlayEffectSound(_correctPairSound, false, 1f, 1f);
                                                // Both lights switch to the same target in parallel,
                                                // and only the second call carries the continuation,
                                                // so completion waits for sprite2's animation.
                                                SwitchLightObjectTo(sprite1, _isNotChangeLightAfterSuccessFind);
                                                SwitchLightObjectTo(sprite2, _isNotChangeLightAfterSuccessFind, () =>
                                                {
                                                    if (_panelMode == PanelMode.TASKPANEL)
                                                        HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                                    
                                                    selectedPairTask.ShowCompletedTask(null);
                                                    CompletePairTsak(sprite1, sprite2);
                                                    functionEnd();
                                                });
                                            }
                                            else
                                            {
                                                // In PlaySteps mode the objects are hidden right
                                                // away, before any close steps run.
                                                CompletePairTsak(sprite1, sprite2);
                                                if (_isNotPlayStepsAfterSuccessFind)
                                                {
                                                    if (_panelMode == PanelMode.TASKPANEL)
                                                        HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                                    
                                                    selectedPairTask.ShowCompletedTask(null);
                                                    functionEnd();
                                                    return;
                                                }
                                                
                                                // The extra lock covers a 0.3 second pause before
                                                // the close steps, so no other input slips in during
                                                // it.
                                                LockController.Instance.Lock(this);
                                                ProgramAnimationsManager.StartTimer(0.3f, () =>
                                                {
                                                    LockController.Instance.UnLock(this);
                                                    SwitchLightObjectTo(sprite1, false);
                                                    SwitchLightObjectTo(sprite2, false, () =>
                                                    {
                                                        if (_panelMode == PanelMode.TASKPANEL)
                                                            HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                                        
                                                        selectedPairTask.ShowCompletedTask(null);
                                                        functionEnd();
                                                    });
                                                });
                                            }
                                        });
                }
                else
                {
                    // A wrong pick first shows its own highlight, then both highlights are closed.
                    SwitchLightObjectTo(sprite1, true, () => 
                                        {
                                            if (_selectionMode == SelectionMode.ChangeLight && _wrongPairSound != null)
                                                AudioSystem.Instance.PlayEffectSound(_wrongPairSound, false, 1f, 1f);
                                            SwitchLightObjectTo(sprite1, false);
                                            // Only the second close carries functionEnd;
                                            // _selectedSprite is cleared inside the callback, so
                                            // it still points to the first pick while the new
                                            // pick's highlight plays.
                                            SwitchLightObjectTo(sprite2, false, functionEnd);
                                            _selectedSprite = null;
                                        });
                }
            }
        }

        /// <summary>
        /// Fills the localized template "tsk_&lt;HOName&gt;_&lt;StageName&gt;" from table
        /// "level_ho_tasks": &lt;count1&gt; gets the found count and &lt;count2&gt; the total, both
        /// tagged "active" while pairs remain and "complete" once all are found.
        /// </summary>
        private void UpdateBigText()
        {
            var textTask = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + StageName);

            foreach (var pairTask in PairTaskList)
            {
                var countNotFound = 0;
                foreach (var pairTask2 in PairTaskList)
                    if (!IsEventDone(pairTask2.Name))
                        countNotFound++;

                var typeText = "complete";
                if (countNotFound > 0)
                    typeText = "active";

                // E.g. with 6 pairs and 2 done, <count1> becomes "<type=active>2</type>" and
                // <count2> becomes "<type=active>6</type>"; after the first pass the placeholders
                // are gone, so later iterations change nothing.
                textTask = textTask.Replace("<count1>", "<type=" + typeText + ">" + (PairTaskList.Count - countNotFound) + "</type>");
                textTask = textTask.Replace("<count2>", "<type=" + typeText + ">" + PairTaskList.Count + "</type>");
            }

            HOManager.Instance.TaskPanel.ShowBigText(textTask, _renamedPanelTitleKey);
        }

        /// <summary>
        /// Returns the first pair that has go as either object, or null when no pair contains it.
        /// </summary>
        private HOPairTask GetPairTaskByGameObject(GameObject go)
        {
            HOPairTask result = null;
            foreach (var pairTask in PairTaskList)
            {
                if (pairTask.Object1 == go || pairTask.Object2 == go)
                {
                    result = pairTask;
                    break;
                }
            }

            return result;
        }
    }
}
