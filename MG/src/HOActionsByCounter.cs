using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Скрипт массивно повторяемый. Вызывает действия при соответствии текущий инкремент равный _count 
/// Сначала вызвать функцию IncrementCountInLoad или IncrementCount
/// </summary>
public class HOActionsByCounter : MonoBehaviour
{
    /// <summary>
    /// A Count of -1 is the default and never matches, because _count is only ever raised above its
    /// start.
    /// </summary>
    [System.Serializable]
    public class ActionsByCounter
    {
        public int Count = -1;
        public List<ActionStep> ActionSteps = new List<ActionStep>();
    }
    
    [SerializeField] private int _count;
    [SerializeField] private ActionsByCounter[] _actionsByCounter = new ActionsByCounter[] { };

    // Инкрементируем счетчик. Вызываем действия, если cooтвествует.
    // Скрипт для объектов, которые загружены с сохранением. Действия даже при инициализации.
    public void IncrementCountInLoad()
    {
        _count++;

        CheckActionsInLoad();
    }

    /// <summary>
    /// Every entry whose Count equals the counter is loaded, not just the first one.
    /// </summary>
    private void CheckActionsInLoad()
    {
        foreach (ActionsByCounter actionsByCounter in _actionsByCounter)
        {
            if (actionsByCounter.Count == _count)
            {
                Executor.Load(actionsByCounter.ActionSteps, gameObject);
            }
        }
    }

    // Инкрементируем счетчик. Вызываем действия, если cooтвествует и вызываем событие по завершению всех действий
    //  Скрипт для объектов, которые не загружены из сохранения. Первые действия прописать в OnPointerDown
    public void IncrementCount(Action functionEnd)
    {
        _count++;

        CheckActions(functionEnd);
    }

    /// <summary>
    /// Only the first matching entry runs and gets functionEnd. When nothing matches, functionEnd
    /// is never called.
    /// </summary>
    private void CheckActions(Action functionEnd)
    {
        foreach (ActionsByCounter actionsByCounter in _actionsByCounter)
        {
            if (actionsByCounter.Count == _count)
            {
                Executor.Execute(actionsByCounter.ActionSteps, gameObject, functionEnd);

                return;
            }
        }
    }
}
