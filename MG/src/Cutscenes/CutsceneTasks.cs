/*
 * Runs a serialized array of cutscene tasks in sequence: each task's completion callback starts
 * the next, and onComplete runs after the last. Load and SkipTasks instead call Load or Skip on
 * every task in a plain loop. A null array logs a warning, and ExecuteTasks still calls
 * onComplete.
 */
using System;
using UnityEngine;

namespace Cutscenes
{
	[Serializable]
	public class CutsceneTasks
	{
		[SerializeReference]
		private ACutsceneTask[] _tasks;

		public void ExecuteTasks(Action onComplete = null)
		{
			if (_tasks == null)
			{
				Log.Warning(Log.LogType.TechDesign, $"Passed null cutscene tasks list");
				onComplete?.Invoke();
				return;
			}
			ExecuteTask(0, () => onComplete?.Invoke());
		}

		private void ExecuteTask(int currentIndex, Action onComplete)
		{
			// An index past the end means every task has finished; e.g. with 3 tasks, index 3
			// calls onComplete. An empty array completes immediately.
			if (currentIndex >= _tasks.Length)
			{
				onComplete();
				return;
			}
			_tasks[currentIndex].Execute(() =>
			{
				ExecuteTask(currentIndex + 1, onComplete);
			});
		}

		public void Load()
		{
			if (_tasks == null)
			{
				Log.Warning(Log.LogType.TechDesign, $"Passed null stage tasks list");
				return;
			}
			foreach (ACutsceneTask task in _tasks)
			{
				task.Load();
			}
		}

		public void SkipTasks()
		{
			if (_tasks == null)
			{
				Log.Warning(Log.LogType.TechDesign, $"Passed null stage tasks list");
				return;
			}
			foreach (ACutsceneTask task in _tasks)
			{
				task.Skip();
			}
		}
	}
}
