/*
 * Runs a hidden-object stage in which each task is a group of scene objects. All tasks are shown
 * as one localized paragraph, and each task's tagged span in it is restyled as complete, active or
 * locked. LoadStage builds a table of lock flags keyed by task name, enables input, works out the
 * locks, renders the paragraph, then starts an optional voiceover with a Spine lipsync animation.
 * Finding an object or executing a mark records a done event through SetEventDone, and inputs,
 * locks and the paragraph are then rebuilt from those events. Counters, the win check, hints and
 * save IDs all read the same done events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Utilities;
using Task = HOSystem.HOTask;

namespace HOSystem
{
	public class HOStageHighlightedWords : HOStageBase
	{
		/// <summary>
		/// Chooses what the counters count: TASK counts whole tasks and SUBTASK counts single
		/// objects. Any other value makes both counter methods return zero.
		/// </summary>
		public HOStageCounterMode CounterMode;

		/// <summary>
		/// Chooses the localization table for the paragraph: "Voiceovers" when true,
		/// "level_ho_tasks" when false.
		/// </summary>
		public bool IsTasksInVoiceovers => _isTasksInVoiceovers;


		/// <summary>
		/// When true, TaskFound also shows the localized task text at the spot of the found object.
		/// </summary>
		public bool IsFoundTaskTextAppearance;
		/// <summary>
		/// Used only by GetHintInfo, as a fallback when no regular hint is available; it may be
		/// null.
		/// </summary>
		public HOPagesBase PageComponent;

        #region Stage Configuration

        [SerializeField]
		private bool _isTasksInVoiceovers;
        [SerializeField]
        public List<Task> TaskList;
		public List<HOMark> MarkList;
		/// <summary>
		/// Maps each task name to true when the task is locked. UpdateBigText indexes this table
		/// directly, so it must hold every task name before the paragraph is rendered.
		/// </summary>
		Dictionary<string, bool> _taskLockCount;

        #region Lipsync
        [SerializeField]
        private GameObject _spineObject;
        [SerializeField]
        private string _lipsyncAnimationName;
        [SerializeField]
        private string _staticAnimationName;
        [SerializeField]
        private AudioClip _lipsyncAudioClip;

        /// <summary>
        /// Stays non-null while a lipsync animation is being watched. StopVoiceWithLipsync only
        /// resets the character to its static animation when this handle is set.
        /// </summary>
        Coroutine _waitLipsincCompleteCoroutine;
        #endregion

        /// <summary>
        /// Sets defaults of three placeholder tasks, counting by task, with text taken from the
        /// voiceover table.
        /// </summary>
        public HOStageHighlightedWords()
		{
			CounterMode = HOStageCounterMode.TASK;
			_isTasksInVoiceovers = true;
			TaskList = new List<Task>
			{
				new Task("task_1"),
				new Task("task_2"),
				new Task("task_3")
			};
			_taskLockCount = new Dictionary<string, bool>();
		}

		#endregion

		#region Init & Load

		/// <summary>
		/// Turns off input on every task object and every mark, so nothing is clickable before
		/// LoadStage calls UpdateInputs.
		/// </summary>
		public override void Init(HOController hOController)
		{
			base.Init(hOController);
			foreach (var item in TaskList)
				foreach (var gameObjectForFind in item.ListTaskGameObjects)
					HOManager.SetInputGameObject(gameObjectForFind, false);

            foreach (HOMark mark in MarkList)
                mark.UpdateInput(false);
        }

		public override void LoadStage()
		{
			base.LoadStage();

			// Show task text
			InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");

			// The table is rebuilt on each load so lock flags from an earlier run don't carry
			// over. Dictionary.Add throws on a repeated key, so task names must be unique.
			_taskLockCount = new Dictionary<string, bool>();
			foreach (var item in TaskList)
				_taskLockCount.Add(item.TaskName, false);

			// Inputs must be set before the locks are computed, because the lock passes read which
			// objects are active in the hierarchy. UpdateLockedTaskIndication also renders the
			// paragraph, so the next call renders it a second time.
			UpdateInputs();
			UpdateLockedTaskIndication();
			UpdateBigText();

			StartVoiceWithLipsync();
		}

		#endregion        

		#region Counters

		/// <summary>
		/// Example: with tasks of 2 and 3 objects, TASK mode gives 2 and SUBTASK mode gives 5.
		/// </summary>
		public override int GetTotalValueForCounter()
		{
			int count = 0;
			if (CounterMode == HOStageCounterMode.TASK)
				count = TaskList.Count;
			else if (CounterMode == HOStageCounterMode.SUBTASK)
				foreach (var task in TaskList)
					count += task.ListTaskGameObjects.Count;
			return count;
		}

		/// <summary>
		/// In TASK mode a task counts only once all of its objects are done. A task with no objects
		/// counts as done straight away.
		/// </summary>
		public override int GetCurrentValueForCounter()
		{
			int count = 0;
			if (CounterMode == HOStageCounterMode.TASK)
			{
				foreach (var task in TaskList)
				{
					bool done = true;
					foreach (var gameObjectForFind in task.ListTaskGameObjects)
						if (!IsEventDone(gameObjectForFind.name))
						{
							done = false;
							break;
						}
					if (done)
						count++;
				}
			}
			else if (CounterMode == HOStageCounterMode.SUBTASK)
			{
				foreach (var task in TaskList)
					foreach (var gameObjectForFind in task.ListTaskGameObjects)
						if (IsEventDone(gameObjectForFind.name))
							count++;
			}
			return count;
		}

		/// <summary>
		/// Always counts objects, whatever CounterMode is set to.
		/// </summary>
		public override int GetTotalCorrectClicksCount()
		{
			var total_count = 0;
			foreach (var task in TaskList)
				total_count += task.ListTaskGameObjects.Count;
			return total_count;
		}

		public override int GetCurrentCorrectClicksCount()
		{
			var total_count = 0;
			foreach (var task in TaskList)
				foreach (var obj in task.ListTaskGameObjects)
					if (IsEventDone(obj.name))
						total_count++;
			return total_count;
		}

		#endregion

		#region BIG TEXT

		void UpdateBigText()
		{
			// The key has the form "tsk_<HOName>_<StageName>", and the same key is used in both
			// tables.
			string key = "tsk_" + _hOController.HOName + "_" + StageName;
			string localizedText = "";

			if (_isTasksInVoiceovers)
				localizedText = LocalizationController.GetLocalizedString("Voiceovers", key);
			else
				localizedText = LocalizationController.GetLocalizedString("level_ho_tasks", key);

			// Replaces each task's tags in place. Example: task_1 with 3 objects left and not
			// locked turns "<task_1>keys</task_1>" into "<type=active>keys (x3)</type>". With 1
			// object left there is no count suffix, and with 0 left the type is complete.
			foreach (var task in TaskList)
			{
				int objectsCount = 0;
				foreach (var item in task.ListTaskGameObjects)
					if (!IsEventDone(item.name))
						objectsCount++;

				string countText = "";
				if (objectsCount > 1)
					countText = " (x" + objectsCount + ")";

				// The lock flag can only replace "active". A finished task always shows as
				// complete, even if its flag is still true.
				string textType = "complete";
				{
					if (objectsCount > 0)
					{
						textType = "active";
						if (_taskLockCount[task.TaskName])
							textType = "lock";
					}
				}

				localizedText = localizedText.Replace("<" + task.TaskName + ">", "<type=" + textType + ">");
				localizedText = localizedText.Replace("</" + task.TaskName + ">", countText + "</type>");
			}

			HOManager.Instance.TaskPanel.ShowBigText(localizedText, _renamedPanelTitleKey);
		}

		#endregion

		#region Inputs & Visibility Handling

		/// <summary>
		/// Turns input on for every task object that is not done and off for every object that is.
		/// The pass over marks must come after this one, because it takes input away again from the
		/// unlock objects of pending marks.
		/// </summary>
		public override void UpdateInputs()
		{
			// Tasks
			foreach (var task in TaskList)
				foreach (var obj in task.ListTaskGameObjects)
					if (!(IsEventDone(obj.name)))
						HOManager.SetInputGameObject(obj, true);
					else
						HOManager.SetInputGameObject(obj, false);

			// Marks
			foreach (var mark in MarkList)
				if (!IsEventDone(mark.MarkName))
				{
					foreach (var item in mark.UnlockObjects)
						HOManager.SetInputGameObject(item, false);

                    // A pending mark becomes clickable only when no other mark in the list locks
                    // it. Marks already done are left unchanged here.
                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                        mark.UpdateInput(true);
				}
        }

        /// <summary>
        /// Rebuilds the scene from saved done events. Objects already found are hidden and their
        /// hide effects are replayed, and completion effects are loaded for every finished task.
        /// Each done mark then replays its final action steps.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
		{
			foreach (var task in TaskList)
			{
				foreach (var gameObjectForFind in task.ListTaskGameObjects)
					// If task was completed - off this objects
					if (IsEventDone(gameObjectForFind.name))
					{
						HOManager.SetVisibleGameObject(gameObjectForFind, false);

						// Load additional effect
						OnHOSpriteFoundClickEvent sprClickEvent = gameObjectForFind.GetComponent<OnHOSpriteFoundClickEvent>();
						if (sprClickEvent != null)
							sprClickEvent.LoadAdditionalHideEffects();
					}

				if (IsTaskCompleted(task))
					task.LoadCompleteEffects();
			}

			// Load show final COMPLETE animation for elements in "one mark"
			foreach (var mark in MarkList)
				if (IsEventDone(mark.MarkName))
				{
					if (mark.MarkType == HOMARKTYPE.CLICKZONE_WITH_FEEDBACK)
					{
						// The click zone and the drop item are found by name, the mark name plus a
						// fixed suffix. If no such object exists, the mark is skipped without any
						// error.
						GameObject clickZone = GameObject.Find(mark.MarkName + "ClickZone");
						if (clickZone)
						{
							HOManager.SetInputGameObject(clickZone, false);
							Executor.Load(clickZone.GetComponent<OnClickEvent>().ActionSteps);
						}
					}
					else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
					{
						GameObject dropzone = GameObject.Find(mark.MarkName + "DropItem");
						if (dropzone)
						{
							HOManager.SetInputGameObject(dropzone, false);
							Executor.Load(dropzone.GetComponent<HOMarkActionSteps>().ActionSteps);
						}
					}
				}

			base.CompletePreviousTasks(isWithChangesInPanel);
		}

		#endregion

		#region Basic Functions

		/// <summary>
		/// The object is marked done before IsTaskCompleted runs, so finding the last object of a
		/// task makes that task complete.
		/// </summary>
		public override void TaskFound(GameObject taskGameObject, Action functionEnd)
		{
			HOTask task = HOManager.GetTaskByTaskGameObject(TaskList, taskGameObject);
			SetEventDone(taskGameObject.name);
			OnTaskComplete();
			bool completeTask = IsTaskCompleted(task);

			// Runs once the hide effect ends. Completion effects play before functionEnd when the
			// task is finished; otherwise functionEnd is called at once.
			Action functionLocalEnd = delegate ()
			{
				if (completeTask)
					task.ShowCompleteEffects(_hOController, functionEnd);
				else
					functionEnd();
			};
			StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
			HOManager.HideSpriteWithFx(taskGameObject, functionLocalEnd);
			HOManager.SetVisibleGameObject(taskGameObject, false);
			HOManager.SetInputGameObject(taskGameObject, false);

			if (IsFoundTaskTextAppearance)
			{
				// This key uses the task name, while UpdateBigText builds its key from the stage
				// name.
				HOManager.ShowTaskTextWithHide(taskGameObject, LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + task.TaskName));
			}

			UpdateLockedTaskIndication();
			UpdateBigText();
		}

		/// <summary>
		/// For a known mark, turns on input for its unlock objects and records the mark as done. An
		/// unknown mark name only refreshes the paragraph, inputs and locks.
		/// </summary>
		public override void MarkExecute(string markName)
		{
			HOMark markForExecute = MarkList.Find(x => x.MarkName == markName);
			if (markForExecute != null)
			{
				foreach (var item in markForExecute.UnlockObjects)
				{
					var taskName = HOManager.GetTaskByTaskGameObject(TaskList, item).TaskName;
					HOManager.SetInputGameObject(item, true);
				}
				SetEventDone(markName);
			}

			UpdateBigText();
			UpdateInputs();
			UpdateLockedTaskIndication();
		}

		/// <summary>
		/// Works out the locks in three passes. First, every task with an object not yet done is
		/// locked. Next, such a task is unlocked if it has an unfinished object that is active in
		/// the hierarchy and, when there is a zone, lies inside it. Last, tasks that own unlock
		/// objects of pending marks are locked again. Example: a task whose only remaining object
		/// is inactive stays locked.
		/// </summary>
		public override void UpdateLockedTaskIndication()
		{
			foreach (var task in TaskList)
			{
				foreach (var obj in task.ListTaskGameObjects)
				{
					if (!IsEventDone(obj.name))
					{
						SetTaskLock(task.TaskName);
						break;
					}
				}
			}

			// An open note takes priority over the active zone. With no zone at all, the unlock
			// pass checks only whether objects are active.
			HOZoneComponent zone_component = null;
			if (HOManager.CurrentOpenedNote != null)
				zone_component = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
			else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
				zone_component = (PlayerInfo.Instance.ActiveZone as ZZController).Gate.GetComponent<HOZoneComponent>();

			if (zone_component != null)
			{
				foreach (var task in TaskList)
				{
					foreach (var obj in task.ListTaskGameObjects)
					{
						if (!IsEventDone(obj.name) && obj.activeInHierarchy)
						{
							if (zone_component.IsGameObjectsInThisZone(new List<GameObject> { obj }))
							{
								SetTaskUnlock(task.TaskName);
							}
						}
					}
				}
			}
			else
			{
				foreach (var task in TaskList)
				{
					foreach (var obj in task.ListTaskGameObjects)
					{
						if (!IsEventDone(obj.name) && obj.activeInHierarchy)
						{
							SetTaskUnlock(task.TaskName);
						}
					}
				}
			}

			foreach (var mark in MarkList)
			{
				if (!IsEventDone(mark.MarkName))
				{
					foreach (var item in mark.UnlockObjects)
					{
						string taskName = HOManager.GetTaskByTaskGameObject(TaskList, item).TaskName;
						SetTaskLock(taskName);
					}
				}
			}

			UpdateBigText();
		}

		/// <summary>
		/// An unknown task name is logged as a warning instead of raising an error.
		/// </summary>
		void SetTaskLock(string taskName)
		{
			if (_taskLockCount.ContainsKey(taskName))
				_taskLockCount[taskName] = true;
			else
				Debug.LogWarning("Not found _taskLockCount for task '" + taskName + "'!");
		}

		void SetTaskUnlock(string taskName)
		{
			if (_taskLockCount.ContainsKey(taskName))
				_taskLockCount[taskName] = false;
			else
				Debug.LogWarning("Not found _taskLockCount for task '" + taskName + "'!");
		}

		#endregion

		#region Win
		/// <summary>
		/// Returns false as soon as any task object is not done. Marks are not checked, and an
		/// empty TaskList counts as a win.
		/// </summary>
		public override bool IsWin()
		{
			bool winHO = true;
			foreach (var task in TaskList)
				foreach (var item in task.ListTaskGameObjects)
					if (!IsEventDone(item.name))
					{
						winHO = false;
						break;
					}
			return winHO;
		}

		/// <summary>
		/// The voice and lipsync are stopped before the base class handles the win.
		/// </summary>
		public override void WinStage(Action functionEnd)
		{
			StopVoiceWithLipsync();
			base.WinStage(functionEnd);
		}
		#endregion

		#region Hint

		/// <summary>
		/// Builds candidate actions from unfinished task objects that no mark locks and from
		/// pending marks that no other mark locks. HOManager keeps only the actions that are
		/// available. If none are left and there is a page component, each unfinished object, or
		/// the top zone that holds it, is passed to the page component. Finally one variant is
		/// picked.
		/// </summary>
		public override List<GameObject> GetHintInfo()
		{
			List<List<GameObject>> listGemeObjectForShowHint = new List<List<GameObject>>();
			List<HOHintAction> listHintActionReadyForChecking = new List<HOHintAction>();

			foreach (HOTask task in TaskList)
			{
				foreach (GameObject obj in task.ListTaskGameObjects)
				{
					if (IsEventDone(obj.name) || HOManager.IsGameObjectLockedByMarks(obj, MarkList, this))
						continue;

					HOHintAction action = new HOHintAction();
					action.ObjectsForCheckIsAvailable.Add(obj);
					action.ObjectsForShowHintPoint.Add(obj);
					listHintActionReadyForChecking.Add(action);
				}
			}

			foreach (HOMark mark in MarkList)
			{
				if (IsEventDone(mark.MarkName) || HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
					continue;

				HOHintAction action = new HOHintAction();
				action.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
				action.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
				listHintActionReadyForChecking.Add(action);
			}

			listGemeObjectForShowHint.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(listHintActionReadyForChecking, _hOController));

			if (listGemeObjectForShowHint.Count == 0 && PageComponent != null)
			{
				List<GameObject> gameObjectsForCreateVariant = new List<GameObject>();
				foreach (HOTask task in TaskList)
				{
					foreach (GameObject obj in task.ListTaskGameObjects)
					{
						if (!IsEventDone(obj.name))
						{
							HOZoneComponent testZone = _hOController.GetTopZoneForGameObject(new List<GameObject> { obj });
							if (testZone == null)
								gameObjectsForCreateVariant.Add(obj);
							else
								gameObjectsForCreateVariant.Add(testZone.gameObject);
						}
					}
				}
				listGemeObjectForShowHint.AddRange(PageComponent.GetHintPositionsForObjects(gameObjectsForCreateVariant));
			}

			return HOManager.GetOneHintVariant(listGemeObjectForShowHint, true);
		}

		/// <summary>
		/// Each ID is the stage name, an underscore, then an object name or mark name. Task objects
		/// come first and marks after them.
		/// </summary>
		public override List<string> GetIDListForSaveInBit()
		{
			List<string> result = new List<string>();
			foreach (var task in TaskList)
				foreach (var obj in task.ListTaskGameObjects)
					result.Add(StageName + "_" + obj.name);

			foreach (var mark in MarkList)
				result.Add(StageName + "_" + mark.MarkName);
			return result;
		}
		#endregion

		/// <summary>
		/// The lipsync is stopped after the base close, so the voice does not keep playing after
		/// the stage closes.
		/// </summary>
		public override void OnHOClose()
		{
			base.OnHOClose();
			StopVoiceWithLipsync();
        }

        /// <summary>
        /// The voice clip plays even when no animation is set up, or when the lipsync animation is
        /// not found; in that case the method returns with only the voice playing.
        /// </summary>
        private void StartVoiceWithLipsync()
        {
            if (_lipsyncAudioClip != null)
                StaticInstance<AudioSystem>.Instance.PlayVoice(_lipsyncAudioClip, true);

            if (_spineObject != null && _lipsyncAnimationName != null && _staticAnimationName != null)
            {
                IAnimationStateComponent animationComponent = _spineObject.GetComponent<IAnimationStateComponent>();
                if (!SpineUtils.TryFindAnimation(animationComponent, _lipsyncAnimationName, out Spine.Animation animationForPlay, _spineObject))
                    return;

                // The animation plays once, without looping, on track 0. Its track time is set
                // back to the animation start.
                Spine.TrackEntry entry = animationComponent.AnimationState.SetAnimation(0, animationForPlay, false);
                entry.TrackTime = entry.AnimationStart;

                // On interrupt, the coroutine handle is cleared before StopVoiceWithLipsync runs.
                // As a result only the voice is stopped, and the static animation is not set.
                void OnInterrupt(Spine.TrackEntry trackEntry)
                {
                    entry.Interrupt -= OnInterrupt;
                    Log.Warning(Log.LogType.Developer, "Animation was interrupted!", _spineObject);
                    if (_waitLipsincCompleteCoroutine != null)
                    {
                        _hOController.StopCoroutine(_waitLipsincCompleteCoroutine);
                        _waitLipsincCompleteCoroutine = null;
                    }
                    StopVoiceWithLipsync();
                }

                entry.Interrupt += OnInterrupt;

                // On normal completion the handle is still set, so StopVoiceWithLipsync also
                // switches the character to the static animation.
                _waitLipsincCompleteCoroutine = _hOController.StartCoroutine(WaitLipsincComplete(_spineObject, entry, () =>
                {
                    entry.Interrupt -= OnInterrupt;
                    StopVoiceWithLipsync();
                }));
            }
        }

        /// <summary>
        /// Checks once per frame until the track entry completes or the object is destroyed or
        /// disabled. The callback runs in all three cases, and a warning is logged when the object
        /// is the reason.
        /// </summary>
        private IEnumerator WaitLipsincComplete(GameObject spineObj, Spine.TrackEntry trackEntry, Action onComplete)
        {
            while (spineObj != null && spineObj.activeInHierarchy && !trackEntry.IsComplete)
            {
                yield return null;
            }

            if (spineObj == null)
                Log.Warning(Log.LogType.Developer, $"PlaySpineAnimation step was interrupted, cause Obj was destroyed!");
            else if (!spineObj.activeInHierarchy)
                Log.Warning(Log.LogType.Developer, $"PlaySpineAnimation step was interrupted, cause Obj was disabled! {spineObj}", spineObj);

            onComplete?.Invoke();
        }

        /// <summary>
        /// The voice is stopped only when a clip is set and an AudioSystem instance exists.
        /// </summary>
        private void StopVoiceWithLipsync()
        {
            if (_waitLipsincCompleteCoroutine != null)
            {
                _hOController.StopCoroutine(_waitLipsincCompleteCoroutine);
                _waitLipsincCompleteCoroutine = null;
                SetAnimationToStatic();
            }

            if (_lipsyncAudioClip != null && StaticInstance<AudioSystem>.Instance != null)
                StaticInstance<AudioSystem>.Instance.StopVoice(_lipsyncAudioClip);
        }

        /// <summary>
        /// The static animation loops on track 0 and replaces the lipsync animation.
        /// </summary>
        private void SetAnimationToStatic()
        {
            if (_spineObject != null && _lipsyncAnimationName != null && _staticAnimationName != null)
            {
                IAnimationStateComponent animationComponent = _spineObject.GetComponent<IAnimationStateComponent>();
                if (SpineUtils.TryFindAnimation(animationComponent, _staticAnimationName, out Spine.Animation animationForPlay, _spineObject))
                    animationComponent.AnimationState.SetAnimation(0, animationForPlay, true);
            }
        }
		#region Other
		/// <summary>
		/// A task with no objects counts as completed.
		/// </summary>
		public bool IsTaskCompleted(Task task)
		{
			bool taskCompleted = true;
			for (int i = 0; i < task.ListTaskGameObjects.Count; i++)
				if (!IsEventDone(task.ListTaskGameObjects[i].name))
				{
					taskCompleted = false;
					break;
				}
			return taskCompleted;
		}
		#endregion
	}
}
