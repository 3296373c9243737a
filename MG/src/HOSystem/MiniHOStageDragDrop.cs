/*
 * Runs a hidden-object mini stage in which each task pairs a draggable item with a drop zone, and
 * a task counts as done once an event named after its drop zone object is set. Init turns off
 * input on every task and mark. LoadStage then fills one of three progress displays on the shared
 * mini task panel, enables input and calls UpdateLockedTaskIndication and UpdateInputs. TaskFound
 * records a finished task and MarkExecute records a finished mark, and both refresh the lock
 * state. CompletePreviousTasks restores the scene directly from events that are already set. All
 * progress is read through IsEventDone, keyed by drop zone names and mark names, and those same
 * names form the save IDs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
	public class MiniHOStageDragDrop : MiniHOStageBase
	{
		/// <summary>
		/// Every panel-related method switches on this mode; in BigTextCounter no lock or unlock
		/// calls reach the panel, and progress shows only as one localized counter text.
		/// </summary>
		public enum PanelMode
		{
			MiniTaskPanel = 1,
			MiniItemPanel = 2,
			BigTextCounter = 3
		}

		/// <summary>
		/// The drop zone object is both the task's identity (TaskFound matches it by reference) and
		/// its event key (by name), so two tasks whose zones share a name would share one done
		/// event.
		/// </summary>
		[System.Serializable]
		public class HOTaskDragDrop
		{
			public string TaskName = "";

			public GameObject DropItemGameObjects;

			public GameObject DropZoneGameObjects;

			public GameObject CompletedGameObjects;

			public GameObject ItemPanelGameObjects;

			public HOTaskDragDrop(string name)
			{
				TaskName = name;
			}
		}

		/// <summary>
		/// Applied to the panel's CellsCount in LoadStage whatever the panel mode is.
		/// </summary>
		public int MiniItemPanelCellsCount = 3;

		/// <summary>
		/// Optional; read only by GetHintInfo, as a fallback when no regular hint variant is found.
		/// </summary>
		public HOPagesBase PageComponent;

		[SerializeField]
		private PanelMode _panelMode = PanelMode.MiniTaskPanel;

		/// <summary>
		/// Each entry needs DropZoneGameObjects assigned, because most methods read its name to
		/// check completion.
		/// </summary>
		[SerializeField]
		public List<HOTaskDragDrop> TaskList = new List<HOTaskDragDrop>
		{
			new HOTaskDragDrop("task_1"),
			new HOTaskDragDrop("task_2"),
			new HOTaskDragDrop("task_3"),
			new HOTaskDragDrop("task_4"),
			new HOTaskDragDrop("task_5"),
			new HOTaskDragDrop("task_6")
		};

		/// <summary>
		/// Each mark keeps the objects in its UnlockObjects locked until the mark's own event,
		/// keyed by MarkName, is done.
		/// </summary>
		public List<HOMark> MarkList;

		public override void Init(MiniHOController miniHOController)
		{
			base.Init(miniHOController);
			foreach (HOTaskDragDrop task in TaskList)
			{
				// Every task starts without input; LoadStage and UpdateInputs set it later.
				HOManager.SetInputGameObject(task.DropItemGameObjects, isActive: false);
				HOManager.SetInputGameObject(task.DropZoneGameObjects, isActive: false);
				if (task.CompletedGameObjects != null)
				{
					// Completed objects stay hidden until the task's event is set, and then
					// TaskFound or CompletePreviousTasks shows them.
					HOManager.SetVisibleGameObject(task.CompletedGameObjects, isVisible: false);
				}
			}
			foreach (HOMark mark in MarkList)
			{
				mark.UpdateInput(false);
			}
		}

		public override void LoadStage()
		{
			HOManager.Instance.MiniTaskPanel.Show(null);
			HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;
			if (_panelMode == PanelMode.MiniTaskPanel)
			{
				List<HOTask> panelTasks = new List<HOTask>();
				foreach (HOTaskDragDrop task in TaskList)
				{
					// Each panel task carries a one-entry object list, so it counts as a single
					// object, like TaskGameObjectsCount = 1 in item mode.
					HOTask panelTask = new HOTask(task.TaskName)
					{
						ListTaskGameObjects = new List<GameObject> { null }
					};
					panelTasks.Add(panelTask);
				}
				HOManager.Instance.MiniTaskPanel.LoadTaskPanel(_miniHOController.HOName, panelTasks);
			}
			else if (_panelMode == PanelMode.MiniItemPanel)
			{
				List<ItemPanelController.ItemPanelElementInfo> panelItems = new List<ItemPanelController.ItemPanelElementInfo>();
				foreach (HOTaskDragDrop task in TaskList)
				{
					ItemPanelController.ItemPanelElementInfo panelItem = new ItemPanelController.ItemPanelElementInfo
					{
						TaskName = task.TaskName,
						TaskGameObjectsCount = 1,
						TaskItemPanelObject = task.ItemPanelGameObjects
					};
					panelItems.Add(panelItem);
				}
				// Passes the scene objects from ItemPanelGameObjects together with the
				// controller's transform.
				HOManager.Instance.MiniTaskPanel.LoadItemPanelWithoutCopy(_miniHOController.HOName, panelItems, _miniHOController.transform, true, true);
			}
			else if (_panelMode == PanelMode.BigTextCounter)
			{
				UpdateBigText();
			}
			// Input is switched on for every task here, and UpdateInputs below switches it off
			// again for done or unavailable tasks; UpdateInputs has to run last or this blanket
			// enable would stand.
			foreach (HOTaskDragDrop task in TaskList)
			{
				HOManager.SetInputGameObject(task.DropItemGameObjects, isActive: true);
				HOManager.SetInputGameObject(task.DropZoneGameObjects, isActive: true);
			}
			UpdateLockedTaskIndication();
			UpdateInputs();
		}

		public override void UpdateInputs()
		{
			List<string> availableTaskNames = null;
			switch (_panelMode)
			{
			case PanelMode.MiniTaskPanel:
				availableTaskNames = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
				break;
			case PanelMode.MiniItemPanel:
				availableTaskNames = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
				break;
			// No panel tracks availability in this mode, so every task counts as available.
			case PanelMode.BigTextCounter:
				availableTaskNames = new List<string>();
				foreach (HOTaskDragDrop task in TaskList)
				{
					availableTaskNames.Add(task.TaskName);
				}
				break;
			}

			foreach (HOTaskDragDrop task in TaskList)
			{
				// Find returns null when no name matches. For example, an unfinished task that is
				// missing from the panel's available list gets its input turned off.
				bool isTaskAvailable = availableTaskNames.Find(delegate(string x)
				{
					return x == task.TaskName;
				}) != null;
				if (!IsEventDone(task.DropZoneGameObjects.name) && isTaskAvailable)
				{
					HOManager.SetInputGameObject(task.DropZoneGameObjects, isActive: true);
					HOManager.SetInputGameObject(task.DropItemGameObjects, isActive: true);
				}
				else
				{
					HOManager.SetInputGameObject(task.DropZoneGameObjects, isActive: false);
					HOManager.SetInputGameObject(task.DropItemGameObjects, isActive: false);
				}
			}
			// Done marks are skipped, so objects they unlocked keep the input the task loop gave
			// them. For each unfinished mark, its unlock objects lose input, and the mark itself
			// gets input only if no other unfinished mark locks it.
			foreach (HOMark mark in MarkList)
			{
				if (IsEventDone(mark.MarkName))
				{
					continue;
				}
				foreach (GameObject unlockObject in mark.UnlockObjects)
				{
					HOManager.SetInputGameObject(unlockObject, isActive: false);
				}

				if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
				{
					mark.UpdateInput(true);
				}
			}
		}

		/// <summary>
		/// Rebuilds the scene for tasks and marks whose events are already set, using direct
		/// visibility and input changes instead of TaskFound's sound and hide effect. With
		/// isWithChangesInPanel false only the scene changes and the panel is left alone.
		/// </summary>
		public override void CompletePreviousTasks(bool isWithChangesInPanel)
		{
			base.CompletePreviousTasks(isWithChangesInPanel);
			foreach (HOTaskDragDrop task in TaskList)
			{
				if (!IsEventDone(task.DropZoneGameObjects.name))
				{
					continue;
				}
				HOManager.SetVisibleGameObject(task.DropZoneGameObjects, isVisible: false);
				HOManager.SetInputGameObject(task.DropZoneGameObjects, isActive: false);
				HOManager.SetVisibleGameObject(task.DropItemGameObjects, isVisible: false);
				HOManager.SetInputGameObject(task.DropItemGameObjects, isActive: false);
				if (task.CompletedGameObjects != null)
				{
					HOManager.SetVisibleGameObject(task.CompletedGameObjects, isVisible: true);
				}
				OnHOSpriteFoundClickEvent component = task.DropZoneGameObjects.GetComponent<OnHOSpriteFoundClickEvent>();
				if (component != null)
				{
					component.LoadAdditionalHideEffects();
				}
				if (!isWithChangesInPanel)
				{
					continue;
				}
				switch (_panelMode)
				{
				case PanelMode.MiniTaskPanel:
					// The false argument here differs from TaskFound, which passes true for a task
					// found live.
					HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
					break;
				case PanelMode.MiniItemPanel:
					HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
					break;
				case PanelMode.BigTextCounter:
					UpdateBigText();
					break;
				}
			}
			// Objects are located by naming convention: a click mark "door" looks for
			// "doorClickZone", and a drag-drop mark looks for "doorDropItem". Unity's
			// GameObject.Find returns only active objects, and a missing object is simply skipped.
			foreach (HOMark mark in MarkList)
			{
				if (!IsEventDone(mark.MarkName))
				{
					continue;
				}
				if (mark.MarkType == HOMARKTYPE.CLICK)
				{
					GameObject clickZone = GameObject.Find(mark.MarkName + "ClickZone");
					if ((bool)clickZone)
					{
						HOManager.SetInputGameObject(clickZone, isActive: false);
						Executor.Load(clickZone.GetComponent<OnClickEvent>().ActionSteps, null);
					}
				}
				else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
				{
					GameObject dropItem = GameObject.Find(mark.MarkName + "DropItem");
					if ((bool)dropItem)
					{
						HOManager.SetInputGameObject(dropItem, isActive: false);
						Executor.Load(dropItem.GetComponent<HOMarkActionSteps>().ActionSteps, null);
					}
				}
			}
		}

		/// <summary>
		/// taskGameObject must be one of the tasks' DropZoneGameObjects. Its event is set first, so
		/// the UpdateLockedTaskIndication call further down already sees the task as done.
		/// </summary>
		public override void TaskFound(GameObject taskGameObject, System.Action functionEnd)
		{
			SetEventDone(taskGameObject.name);
			HOTaskDragDrop task = TaskList.Find(delegate(HOTaskDragDrop s)
			{
				return s.DropZoneGameObjects == taskGameObject;
			});
			// Built here and run at the very end, after the completed objects are shown and input
			// is turned off. functionEnd is handed to HideSpriteWithFx and is not called directly.
			System.Action action = delegate
			{
				StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
				HOManager.HideSpriteWithFx(taskGameObject, functionEnd);
				HOManager.SetVisibleGameObject(taskGameObject, isVisible: false);
				switch (_panelMode)
				{
				case PanelMode.MiniTaskPanel:
					HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, true);
					break;
				case PanelMode.MiniItemPanel:
					HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, true);
					break;
				case PanelMode.BigTextCounter:
					UpdateBigText();
					break;
				}
			};
			if (task.CompletedGameObjects != null)
			{
				HOManager.SetVisibleGameObject(task.CompletedGameObjects, isVisible: true);
			}
			HOManager.SetInputGameObject(taskGameObject, isActive: false);
			UpdateLockedTaskIndication();
			action();
		}

		/// <summary>
		/// Names that match no mark are ignored, and no event is set for them. A match sets the
		/// event before refreshing, so the mark's unlock objects are released in the same call.
		/// </summary>
		public override void MarkExecute(string markName)
		{
			HOMark hOMark = MarkList.Find(delegate(HOMark x)
			{
				return x.MarkName == markName;
			});
			if (hOMark != null)
			{
				SetEventDone(markName);
				UpdateInputs();
				UpdateLockedTaskIndication();
			}
		}

		/// <summary>
		/// Works in three passes, and later passes override earlier ones. First, lock every
		/// unfinished task. Second, unlock unfinished tasks whose zone is active and, when an open
		/// note has a zone component, lies inside that zone. Third, re-lock any task whose zone or
		/// item is held by an unfinished mark. So a task inside the open zone but listed under a
		/// pending mark ends up locked.
		/// </summary>
		public override void UpdateLockedTaskIndication()
		{
			foreach (HOTaskDragDrop task in TaskList)
			{
				if (!IsEventDone(task.DropZoneGameObjects.name))
				{
					switch (_panelMode)
					{
					case PanelMode.MiniTaskPanel:
						HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);
						break;
					case PanelMode.MiniItemPanel:
						HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);
						break;
					}
				}
			}
			HOZoneComponent hOZoneComponent = null;
			if (HOManager.CurrentOpenedNote != null)
			{
				hOZoneComponent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
			}
			if (hOZoneComponent != null)
			{
				foreach (HOTaskDragDrop task in TaskList)
				{
					if (!IsEventDone(task.DropZoneGameObjects.name) && task.DropZoneGameObjects.activeInHierarchy && hOZoneComponent.IsGameObjectsInThisZone(new List<GameObject> { task.DropZoneGameObjects }))
					{
						switch (_panelMode)
						{
						case PanelMode.MiniTaskPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
							break;
						case PanelMode.MiniItemPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
							break;
						}
					}
				}
			}
			else
			{
				foreach (HOTaskDragDrop task in TaskList)
				{
					if (!IsEventDone(task.DropZoneGameObjects.name) && task.DropZoneGameObjects.activeInHierarchy)
					{
						switch (_panelMode)
						{
						case PanelMode.MiniTaskPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
							break;
						case PanelMode.MiniItemPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
							break;
						}
					}
				}
			}
			foreach (HOMark mark in MarkList)
			{
				if (IsEventDone(mark.MarkName))
				{
					continue;
				}
				foreach (GameObject unlockObject in mark.UnlockObjects)
				{
					HOTaskDragDrop taskByTaskDropZone = GetTaskByTaskDropZone(unlockObject);
					if (taskByTaskDropZone != null)
					{
						switch (_panelMode)
						{
						case PanelMode.MiniTaskPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskLock(taskByTaskDropZone.TaskName);
							break;
						case PanelMode.MiniItemPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskLock(taskByTaskDropZone.TaskName);
							break;
						}
					}
					HOTaskDragDrop taskByTaskDropItem = GetTaskByTaskDropItem(unlockObject);
					if (taskByTaskDropItem != null)
					{
						switch (_panelMode)
						{
						case PanelMode.MiniTaskPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskLock(taskByTaskDropItem.TaskName);
							break;
						case PanelMode.MiniItemPanel:
							HOManager.Instance.MiniTaskPanel.SetTaskLock(taskByTaskDropItem.TaskName);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only tasks are checked, so marks need not be done to win, and an empty TaskList counts
		/// as a win.
		/// </summary>
		public override bool IsWin()
		{
			bool isWin = true;
			foreach (HOTaskDragDrop task in TaskList)
			{
				if (!IsEventDone(task.DropZoneGameObjects.name))
				{
					isWin = false;
					break;
				}
			}
			return isWin;
		}

		public override void WinStage(System.Action functionEnd)
		{
			// The panel is hidden before the base win handling runs.
			HOManager.Instance.MiniTaskPanel.Hide();
			base.WinStage(functionEnd);
		}

		public override void Close()
		{
			HOManager.Instance.MiniTaskPanel.Hide();
		}

		/// <summary>
		/// Collects one hint action per unfinished, available task that no mark locks, plus one per
		/// unfinished mark that no other mark locks. HOManager turns these into variants, and one
		/// variant is picked at the end.
		/// </summary>
		public override List<GameObject> GetHintInfo()
		{
			List<List<GameObject>> hintVariants = new List<List<GameObject>>();
			List<HOHintAction> availableActionList = new List<HOHintAction>();
			List<string> availableTaskNames = null;
			switch (_panelMode)
			{
			case PanelMode.MiniTaskPanel:
				availableTaskNames = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
				break;
			case PanelMode.MiniItemPanel:
				availableTaskNames = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
				break;
			case PanelMode.BigTextCounter:
				availableTaskNames = new List<string>();
				foreach (HOTaskDragDrop task in TaskList)
				{
					availableTaskNames.Add(task.TaskName);
				}
				break;
			}
			foreach (HOTaskDragDrop task in TaskList)
			{
				if (availableTaskNames.Find(delegate(string x)
				{
					return x == task.TaskName;
				}) != null && !IsEventDone(task.DropZoneGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.DropZoneGameObjects, MarkList, this) && !HOManager.IsGameObjectLockedByMarks(task.DropItemGameObjects, MarkList, this))
				{
					HOHintAction hOHintAction = new HOHintAction();
					hOHintAction.ObjectsForCheckIsAvailable.Add(task.DropItemGameObjects);
					hOHintAction.ObjectsForCheckIsAvailable.Add(task.DropZoneGameObjects);
					hOHintAction.ObjectsForShowHintPoint.Add(task.DropItemGameObjects);
					hOHintAction.ObjectsForShowHintPoint.Add(task.DropZoneGameObjects);
					availableActionList.Add(hOHintAction);
				}
			}
			foreach (HOMark mark in MarkList)
			{
				if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
				{
					HOHintAction hOHintAction = new HOHintAction();
					hOHintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
					hOHintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
					availableActionList.Add(hOHintAction);
				}
			}
			hintVariants.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(availableActionList, _miniHOController));
			// Fallback when no action produced a variant: for each unfinished, available task,
			// point at the top zone holding its drop zone, or at the drop zone itself if there is
			// none. Mark locks are not checked in this pass.
			if (hintVariants.Count == 0 && PageComponent != null)
			{
				List<GameObject> pageHintObjects = new List<GameObject>();
				foreach (HOTaskDragDrop task in TaskList)
				{
					bool isTaskAvailable = availableTaskNames.Find(delegate(string x)
					{
						return x == task.TaskName;
					}) != null;
					if (!IsEventDone(task.DropZoneGameObjects.name) && isTaskAvailable)
					{
						HOZoneComponent topZoneForGameObject = _miniHOController.GetTopZoneForGameObject(new List<GameObject> { task.DropZoneGameObjects });
						if (topZoneForGameObject == null)
						{
							pageHintObjects.Add(task.DropZoneGameObjects);
						}
						else
						{
							pageHintObjects.Add(topZoneForGameObject.gameObject);
						}
					}
				}
				hintVariants.AddRange(PageComponent.GetHintPositionsForObjects(pageHintObjects));
			}
			return HOManager.GetOneHintVariant(hintVariants, true);
		}

		/// <summary>
		/// IDs are StageName + "_" + name; for example, stage "s1" with zone "cup_zone" gives
		/// "s1_cup_zone". Tasks come first, then marks, so reordering either list changes the order
		/// of the returned IDs.
		/// </summary>
		public override List<string> GetIDListForSaveInBit()
		{
			List<string> list = new List<string>();
			foreach (HOTaskDragDrop task in TaskList)
			{
				list.Add(StageName + "_" + task.DropZoneGameObjects.name);
			}
			foreach (HOMark mark in MarkList)
			{
				list.Add(StageName + "_" + mark.MarkName);
			}
			return list;
		}

		/// <summary>
		/// Matches by reference and returns the first hit, or null when the object is not any
		/// task's drop zone.
		/// </summary>
		private HOTaskDragDrop GetTaskByTaskDropZone(GameObject taskObject)
		{
			for (int i = 0; i < TaskList.Count; i++)
			{
				if (TaskList[i].DropZoneGameObjects == taskObject)
				{
					return TaskList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Same as GetTaskByTaskDropZone but matches the draggable item; UpdateLockedTaskIndication
		/// uses both so a mark can lock a task through either object.
		/// </summary>
		private HOTaskDragDrop GetTaskByTaskDropItem(GameObject taskObject)
		{
			for (int i = 0; i < TaskList.Count; i++)
			{
				if (TaskList[i].DropItemGameObjects == taskObject)
				{
					return TaskList[i];
				}
			}
			return null;
		}

		private void UpdateBigText()
		{
			// The localization key joins the controller's HOName and this StageName, for example
			// "tsk_" + HOName + "_" + StageName.
			string text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _miniHOController.HOName + "_" + StageName);
			// remainingCount counts unfinished tasks; with 6 tasks and 2 left, "<count1>" becomes 4 and
			// "<count2>" becomes 6, both tagged "active".
			int remainingCount = 0;
			foreach (HOTaskDragDrop task in TaskList)
			{
				if (!IsEventDone(task.DropZoneGameObjects.name))
				{
					remainingCount++;
				}
			}
			string typeStyle = "complete";
			if (remainingCount > 0)
			{
				typeStyle = "active";
			}
			// Both placeholders share one style, which switches to "complete" only once
			// remainingCount reaches zero, as in 6 of 6.
			text = text.Replace("<count1>", "<type=" + typeStyle + ">" + (TaskList.Count - remainingCount) + "</type>");
			text = text.Replace("<count2>", "<type=" + typeStyle + ">" + TaskList.Count + "</type>");
			HOManager.Instance.MiniTaskPanel.ShowBigText(text);
		}
	}
}
