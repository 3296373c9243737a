/*
 * Runs a hidden-object stage in which the player matches pairs of objects by clicking one and then
 * its partner. Init hides the lights and turns off input. LoadStage shows the counter or task
 * panel, makes the lights visible and enables only unfinished pairs. TaskFound keeps the pending
 * pick in _selectedSprite. A first click selects, a repeat click deselects, and a different object
 * either completes the pair or flashes and resets. Each pair's done state is an event keyed by its
 * name, and the counters, win check, hints and input refresh all read it. SwitchLightObjectTo
 * holds LockController locked until its fade or step sequence ends.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace HOSystem
{
    [System.Serializable]
    public class HOStagePairSearchWithCover : HOStageBase
    {
        /// <summary>
        /// ChangeLight fades the clicked object's light sprite, while PlaySteps runs that object's
        /// open or close ActionStep list instead.
        /// </summary>
        public enum SelectionMode
        {
            ChangeLight,
            PlaySteps
        }

        /// <summary>
        /// Chooses how progress is shown: a single counter text built by UpdateBigText, or one task
        /// panel entry per pair.
        /// </summary>
        public enum PanelMode
        {
            BIGTEXTCOUNTER = 1, //Большой текст счетчика
            TASKPANEL = 2, //Панель заданий
        }

        [SerializeField] SelectionMode _selectionMode = SelectionMode.ChangeLight;
        [SerializeField] float animLightTime = 0.2f;
        /// <summary>
        /// Flips every light alpha decision: when false, a selected or finished object's light is
        /// at alpha 1 and all others at 0; when true this is reversed.
        /// </summary>
        [SerializeField] bool _isInverseLight;
        /// <summary>
        /// After a correct pair in ChangeLight mode, both lights are switched to this value, so
        /// false turns them off before the pair disappears and true leaves them lit.
        /// </summary>
        [SerializeField] bool _isNotChangeLightAfterSuccessFind;
        /// <summary>
        /// In PlaySteps mode, true skips the close steps after a correct pair; false waits 0.3 s
        /// and then closes both objects.
        /// </summary>
        [SerializeField] bool _isNotPlayStepsAfterSuccessFind = true;
        [SerializeField] AudioClip _showLightSound;
        [SerializeField] AudioClip _hideLightSound;
        [SerializeField] AudioClip _correctPairSound;
        [SerializeField] AudioClip _wrongPairSound;
        /// <summary>
        /// Each mechanic can report a blocking object for a pair object, and LoadStage gives each
        /// one a callback that resends the current selection.
        /// </summary>
        [SerializeReference, SerializeReferenceButton] public List<HOAdditionalMechanic> _additionalMechanics;
        [SerializeField] PanelMode _panelMode = PanelMode.BIGTEXTCOUNTER;
        /// <summary>
        /// Each pair's Name is the key for its done event, its save id and its task panel entry.
        /// </summary>
        [SerializeField] public List<HOPairTask> PairTaskList = new List<HOPairTask>()
        {
            new HOPairTask("task_1"),
            new HOPairTask("task_2"),
            new HOPairTask("task_3"),
            new HOPairTask("task_4"),
            new HOPairTask("task_5"),
            new HOPairTask("task_6"),
        };

        /// <summary>
        /// The first object of a pending pair, or null when nothing is selected; TaskFound,
        /// GetHintInfo and the mechanic callbacks branch on it.
        /// </summary>
        private GameObject _selectedSprite;

        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            // Lights start hidden here and become visible only in LoadStage, where UpdateInputs
            // then sets their alpha.
            foreach (HOPairTask task in PairTaskList)
            {
                HOManager.SetInputGameObject(task.Object1, false);
                HOManager.SetInputGameObject(task.Object2, false);
                HOManager.SetVisibleGameObject(task.Light1, false);
                HOManager.SetVisibleGameObject(task.Light2, false);
            }
        }

        /// <summary>
        /// Builds one id per pair in list order as StageName + "_" + pair name, for example stage
        /// "s1" with "task_2" gives "s1_task_2".
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> result = new List<string>();
            foreach (HOPairTask task in PairTaskList)
            {
                result.Add(StageName + "_" + task.Name);
            }
            return result;
        }

        /// <summary>
        /// With no selection the hint shows both objects of one unfinished pair; with a selection
        /// it shows only the partner of the selected object.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<GameObject> list = new List<GameObject>();
            if (_selectedSprite == null)
            {
                List<HOPairTask> taskList = new List<HOPairTask>(PairTaskList);
                // Drops pairs whose event is already done, leaving the candidates for a hint.
                taskList.RemoveAll(x => IsEventDone(x.Name));

                List<HOPairTask> targetTaskList = new List<HOPairTask>(taskList);
                // Keeps only pairs where at least one object has an enabled collider, so the hint
                // points at something clickable.
                targetTaskList.RemoveAll(x => !IsActive(x.Object1) && !IsActive(x.Object2));

                HOPairTask hOPairTask = null;
                if (targetTaskList.Count > 0)
                {
                    // A pair with both objects clickable is preferred; otherwise a random partly
                    // clickable pair is used, and if none is clickable a random unfinished pair is
                    // used.
                    hOPairTask = targetTaskList.Find(x => IsActive(x.Object1) && IsActive(x.Object2));
                    if (hOPairTask == null)
                    {
                        hOPairTask = targetTaskList[UnityEngine.Random.Range(0, targetTaskList.Count)];
                    }
                }
                else
                {
                    hOPairTask = taskList[UnityEngine.Random.Range(0, taskList.Count)];
                }
                list.Add(GetCoordinateForHintByObject(hOPairTask.Object1));
                list.Add(GetCoordinateForHintByObject(hOPairTask.Object2));
            }
            else
            {
                HOPairTask hOPairTask = HOManager.GetPairTaskByObject(PairTaskList, _selectedSprite);
                // The partner is whichever pair object is not the selected one, passed through the
                // mechanics so a blocker can be shown instead.
                list.Add(GetCoordinateForHintByObject(hOPairTask.Object1 == _selectedSprite ? hOPairTask.Object2 : hOPairTask.Object1));
            }

            return list;
        }

        /// <summary>
        /// Counts an object as active when any Collider2D on it or its children is enabled; an
        /// object with no colliders is inactive.
        /// </summary>
        private bool IsActive(GameObject task)
        {
            Collider2D[] arrayCollider = task.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D c in arrayCollider)
            {
                if (c.enabled)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first mechanic that reports a blocker for go wins, so the hint points at that
        /// blocking object; with none, go itself is returned.
        /// </summary>
        private GameObject GetCoordinateForHintByObject(GameObject go)
        {
            foreach (HOAdditionalMechanic hOAdditionalMechanic in _additionalMechanics)
            {
                GameObject additionalMechanicObject = hOAdditionalMechanic.IsBlockThisTask(go);
                if (additionalMechanicObject)
                {
                    return additionalMechanicObject;
                }
            }
            return go;
        }

        public override void LoadStage()
        {
            base.LoadStage();

            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");

            if (_panelMode == PanelMode.BIGTEXTCOUNTER)
            {
                UpdateBigText();
            }
            else if (_panelMode == PanelMode.TASKPANEL)
            {
                List<HOTask> tasks = new List<HOTask>();
                foreach (HOPairTask task in PairTaskList)
                {
                    // Each pair becomes one panel task named after the pair, holding a single null
                    // object entry.
                    tasks.Add(new HOTask(task.Name) { ListTaskGameObjects = new List<GameObject>() { null } });
                }
                HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, tasks, _renamedPanelTitleKey);
            }

            foreach (HOPairTask task in PairTaskList)
            {
                HOManager.SetVisibleGameObject(task.Light1, true);
                HOManager.SetVisibleGameObject(task.Light2, true);
            }

            // Sets input, visibility and light alpha from each pair's saved done state.
            UpdateInputs();

            foreach (HOAdditionalMechanic hOAdditionalMechanic in _additionalMechanics)
            {
                // The callback resends the selected object to TaskFound. Because it equals
                // _selectedSprite, this takes the deselect branch and clears the pick.
                hOAdditionalMechanic.Init(() =>
                {
                    if (_selectedSprite)
                    {
                        TaskFound(_selectedSprite);
                    }
                });
            }
        }

        /// <summary>
        /// Progress counts pairs rather than objects: for example, with 6 pairs of which 2 are
        /// done, the counter reads 2 of 6.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            return PairTaskList.Count;
        }

        public override int GetCurrentValueForCounter()
        {
            int count = 0;
            foreach (HOPairTask task in PairTaskList)
            {
                if (IsEventDone(task.Name))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Correct clicks are counted per finished pair, reusing the pair counter.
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
        /// Restores finished pairs from saved events. Without panel changes, the mechanics are
        /// initialised and told the stage is complete. With panel changes, finished pairs are
        /// ticked on the panel, inputs are refreshed, and the mechanics refresh their inputs only
        /// while pairs remain.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (HOPairTask hOPairTask in PairTaskList)
            {
                if (IsEventDone(hOPairTask.Name))
                {
                    // Applies the finished look for a pair loaded as already done.
                    hOPairTask.LoadCompletedTask();
                    if (isWithChangesInPanel)
                    {
                        if (_panelMode == PanelMode.TASKPANEL)
                        {
                            HOManager.Instance.TaskPanel.CompleteTask(hOPairTask.Name);
                        }
                    }
                }
            }

            if (isWithChangesInPanel == false)
            {
                foreach (HOAdditionalMechanic hAdditionalMechanic in _additionalMechanics)
                {
                    hAdditionalMechanic.Init(() =>
                    {
                        if (_selectedSprite)
                        {
                            TaskFound(_selectedSprite);
                        }
                    });
                    hAdditionalMechanic.OnStageComplete();
                }
            }

            if (isWithChangesInPanel)
            {
                UpdateInputs();
                if (IsWin() == false)
                {
                    foreach (HOAdditionalMechanic hAdditionalMechanic in _additionalMechanics)
                    {
                        hAdditionalMechanic.UpdateInputs();
                    }
                }
            }

            // The base call runs only after pairs, panel and mechanics have been brought up to
            // date.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Finished pairs become hidden and unclickable and unfinished ones clickable, and each
        /// light's alpha is set to match.
        /// </summary>
        public override void UpdateInputs()
        {
            foreach (HOPairTask hOPairTask in PairTaskList)
            {
                bool isInput = !IsEventDone(hOPairTask.Name);
                HOManager.SetInputGameObject(hOPairTask.Object1, isInput);
                HOManager.SetInputGameObject(hOPairTask.Object2, isInput);
                HOManager.SetVisibleGameObject(hOPairTask.Object1, isInput);
                HOManager.SetVisibleGameObject(hOPairTask.Object2, isInput);
                SpriteRenderer renderer = hOPairTask.Light1.GetComponent<SpriteRenderer>();
                Color color = renderer.color;
                // Trace: a done pair gives isInput false, so !isInput is true, and true ^ false
                // (not inverse) gives alpha 1; with _isInverseLight set it gives 0.
                color.a = !isInput ^ _isInverseLight ? 1f : 0f;
                renderer.color = color;
                color = hOPairTask.Light2.GetComponent<SpriteRenderer>().color;
                color.a = !isInput ^ _isInverseLight ? 1f : 0f;
                hOPairTask.Light2.GetComponent<SpriteRenderer>().color = color;
            }
        }

        /// <summary>
        /// Returns true only when every pair's event is done, and also returns true for an empty
        /// list.
        /// </summary>
        public override bool IsWin()
        {
            foreach (HOPairTask pair in PairTaskList)
            {
                if (IsEventDone(pair.Name) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mechanics are told the stage is complete before inputs are refreshed and the base win
        /// flow runs.
        /// </summary>
        public override void WinStage(Action functionEnd)
        {
            foreach (HOAdditionalMechanic hOAdditionalMechanic in _additionalMechanics)
            {
                hOAdditionalMechanic.OnStageComplete();
            }
            UpdateInputs();

            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Turns the clicked object's highlight on or off, either by fading its light or by running
        /// its open or close steps. onAnimationEnd runs after the lock is released.
        /// </summary>
        private void SwitchLightObjectTo(GameObject go, bool state, Action onAnimationEnd = null)
        {
            // The lock is held until the fade or the step sequence reports completion.
            LockController.Instance.Lock(this);
            HOPairTask hOPairTask = HOManager.GetPairTaskByObject(PairTaskList, go);
            if (_selectionMode == SelectionMode.ChangeLight)
            {
                // Picks Light1 or Light2 according to which side of the pair go is.
                SpriteRenderer renderer = hOPairTask.Object1 == go ? hOPairTask.Light1.GetComponent<SpriteRenderer>() : hOPairTask.Light2.GetComponent<SpriteRenderer>();
                // The fade starts from the light's current alpha, so a reversal mid-animation
                // continues from where it stands.
                ProgramAnimationsManager.AnimateSpriteAlpha(renderer, renderer.color.a, state ^ _isInverseLight ? 1f : 0f,
                    animLightTime, () =>
                    {
                        LockController.Instance.UnLock(this);
                        onAnimationEnd?.Invoke();
                    });

                // Show and hide sounds play only in ChangeLight mode, at the start of the fade.
                if (state && _showLightSound != null)
                {
                    AudioSystem.Instance.PlayEffectSound(_showLightSound);
                }
                else if (state == false && _hideLightSound != null)
                {
                    AudioSystem.Instance.PlayEffectSound(_hideLightSound);
                }
            }
            else if (_selectionMode == SelectionMode.PlaySteps)
            {
                List<ActionStep> currentSteps = null;
                if (state)
                {
                    // Open or close steps are chosen by state and by which pair object go is.
                    currentSteps = hOPairTask.Object1 == go ? hOPairTask.OpenActionSteps1 : hOPairTask.OpenActionSteps2;
                }
                else
                {
                    currentSteps = hOPairTask.Object1 == go ? hOPairTask.CloseActionSteps1 : hOPairTask.CloseActionSteps2;
                }

                Executor.Execute(currentSteps, null, () =>
                {
                    LockController.Instance.UnLock(this);
                    onAnimationEnd?.Invoke();
                });
            }
        }

        /// <summary>
        /// Hides both objects with an effect, clears the selection and updates the counter text.
        /// The pair's event must already be set, as TaskFound does first, so that UpdateBigText and
        /// OnTaskComplete see it.
        /// </summary>
        private void CompletePairTsak(GameObject sprite1, GameObject sprite2)
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            HOManager.HideSpriteWithFx(sprite1);
            HOManager.SetVisibleGameObject(sprite1, false);
            HOManager.SetInputGameObject(sprite1, false);

            HOManager.HideSpriteWithFx(sprite2);
            HOManager.SetVisibleGameObject(sprite2, false);
            HOManager.SetInputGameObject(sprite2, false);

            _selectedSprite = null;

            if (_panelMode == PanelMode.BIGTEXTCOUNTER)
            {
                UpdateBigText();
            }
            OnTaskComplete();
        }

        /// <summary>
        /// Handles a click on a pair object; functionEnd is passed through to the highlight
        /// callbacks and, after a correct or wrong pair, runs once the last animation ends.
        /// </summary>
        public override void TaskFound(GameObject sprite, Action functionEnd = null)
        {
            if (_selectedSprite == null)
            {
                _selectedSprite = sprite;

                SwitchLightObjectTo(sprite, true, functionEnd);
            }
            else if (_selectedSprite == sprite)
            {
                // The sprite tint is reset to white before its highlight is switched off.
                _selectedSprite.GetComponent<SpriteRenderer>().color = Color.white;
                SwitchLightObjectTo(sprite, false, functionEnd);
                _selectedSprite = null;
            }
            else
            {
                GameObject sprite1 = sprite;
                GameObject sprite2 = _selectedSprite;
                // The pair is looked up from the first pick, and the new click is correct only if
                // it is that pair's other object.
                HOPairTask selectedPairTask = HOManager.GetPairTaskByObject(PairTaskList, sprite2);

                if (selectedPairTask.Object1 == sprite1 || selectedPairTask.Object2 == sprite1)
                {
                    // The pair is marked done before any animation, so every later step reads it
                    // as finished.
                    SetEventDone(selectedPairTask.Name);
                    SwitchLightObjectTo(sprite1, true, () =>
                    {
                        if (_selectionMode == SelectionMode.ChangeLight)
                        {
                            if (_correctPairSound != null)
                            {
                                AudioSystem.Instance.PlayEffectSound(_correctPairSound);
                            }
                            // Only the second object's switch carries the completion callback, so
                            // the panel tick and hiding happen once after that fade ends.
                            SwitchLightObjectTo(sprite1, _isNotChangeLightAfterSuccessFind);
                            SwitchLightObjectTo(sprite2, _isNotChangeLightAfterSuccessFind, () =>
                            {
                                if (_panelMode == PanelMode.TASKPANEL)
                                {
                                    HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                }
                                selectedPairTask.ShowCompletedTask();
                                CompletePairTsak(sprite1, sprite2);
                                functionEnd();
                            });
                        }
                        else
                        {
                            // In PlaySteps mode the objects are hidden at once; the panel tick and
                            // functionEnd come either immediately or after the close steps.
                            CompletePairTsak(sprite1, sprite2);
                            if (_isNotPlayStepsAfterSuccessFind)
                            {
                                if (_panelMode == PanelMode.TASKPANEL)
                                {
                                    HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                }
                                selectedPairTask.ShowCompletedTask();
                                functionEnd();
                            }
                            else
                            {
                                // Input stays locked through the 0.3 s pause before both objects
                                // run their close steps.
                                LockController.Instance.Lock(this);
                                ProgramAnimationsManager.StartTimer(0.3f, () =>
                                {
                                    LockController.Instance.UnLock(this);
                                    SwitchLightObjectTo(sprite1, false);
                                    SwitchLightObjectTo(sprite2, false, () =>
                                    {
                                        if (_panelMode == PanelMode.TASKPANEL)
                                        {
                                            HOManager.Instance.TaskPanel.CompleteTask(selectedPairTask.Name);
                                        }
                                        selectedPairTask.ShowCompletedTask();
                                        functionEnd();
                                    });
                                });
                            }
                        }
                    });
                }
                else
                {
                    // Wrong pick: the second object is highlighted, then both are switched off and
                    // the selection is cleared inside that callback.
                    SwitchLightObjectTo(sprite1, true, () =>
                        {
                            if (_selectionMode == SelectionMode.ChangeLight && _wrongPairSound != null)
                            {
                                AudioSystem.Instance.PlayEffectSound(_wrongPairSound);
                            }
                            SwitchLightObjectTo(sprite1, false);
                            SwitchLightObjectTo(sprite2, false, functionEnd);
                            _selectedSprite = null;
                        }
                    );
                }
            }
        }
        /// <summary>
        /// Fills &lt;count1&gt; with the finished pairs and &lt;count2&gt; with the total, each
        /// wrapped in a type tag of "active" while pairs remain or "complete" when none do. For
        /// example, with 6 pairs and 4 done this gives "&lt;type=active&gt;4&lt;/type&gt;" and
        /// "&lt;type=active&gt;6&lt;/type&gt;".
        /// </summary>
        private void UpdateBigText()
        {
            string text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + StageName);

            foreach (HOPairTask task in PairTaskList)
            {
                int count = 0;
                foreach (HOPairTask t in PairTaskList)
                {
                    if (IsEventDone(t.Name) == false)
                    {
                        count++;
                    }
                }

                string textType = "complete";
                if (count > 0)
                {
                    textType = "active";
                }

                // The placeholders are gone after the first outer pass, so later passes leave the
                // text unchanged.
                text = text.Replace("<count1>", "<type=" + textType + ">" + (PairTaskList.Count - count).ToString() + "</type>");
                text = text.Replace("<count2>", "<type=" + textType + ">" + PairTaskList.Count.ToString() + "</type>");
            }
            HOManager.Instance.TaskPanel.ShowBigText(text, _renamedPanelTitleKey);
        }
    }
}
