/*
 * Switches the current inventory by name. The step completes only when two flags are set: one when
 * the character-switch window hides and one when the inventory change finishes. Without that
 * window, the first flag is set at once. If the inventory panel is open and a different inventory
 * is asked for, the panel is hidden, renamed while hidden, and shown again before the change
 * counts as done.
 */
using System;
using UnityEngine;
using SwithCharacter;

public class StepChangeInventoryExecutor : IStepExecutor
{
    private bool _switchCharacterDone = false;
    private bool _changeInventoryDone = false;

    public void Execute(ActionStep toChange)
    {
        // A missing or placeholder name warns but still marks the step done.
        if (string.IsNullOrEmpty(toChange.String1) || toChange.String1 == "n/a, go to Custom Project Settings")
        {
            Debug.LogWarning("<color=red>StepChangeInventoryExecutor:</color> provide a name for a new inventory");
            toChange.IsDone = true;
            return;
        }

        // The flags belong to the instance, so they are reset on every run. The step finishes from
        // whichever callback fires second.
        _switchCharacterDone = false;
        _changeInventoryDone = false;

        if (SwithCharacterWindow.Instance != null)
        {
            SwithCharacterWindow.Instance.OnHide = () =>
            {
                _switchCharacterDone = true;
                CheckIsDone(toChange);
            };

            ChangeInventory(toChange.String1, () =>
            {
                CheckIsDone(toChange);
            });
        }
        else
        {
            _switchCharacterDone = true;
            ChangeInventory(toChange.String1, () =>
            {
                CheckIsDone(toChange);
            });
        }
    }

    private void CheckIsDone(ActionStep toChange)
    {
        toChange.IsDone = _switchCharacterDone && _changeInventoryDone;
    }

    private void ChangeInventory(string inventoryName, Action onChangeComplete)
    {
        bool isInventoryOpen = InterfaceController.Instance.IsPanelActive("inventoryPanel");

        // Same name, or a closed panel: the inventory is renamed at once with no hide-and-show
        // cycle.
        if (Inventory.Instance.CurrentInventoryName == inventoryName || !isInventoryOpen)
        {
            Inventory.Instance.ChangeCurrentInventoryName(inventoryName);
            _changeInventoryDone = true;
            onChangeComplete?.Invoke();
        }
        else if (isInventoryOpen)
        {
            InterfaceController.Instance.HidePanelRequest(() =>
            {
                Inventory.Instance.ChangeCurrentInventoryName(inventoryName);
            });

            InterfaceController.Instance.ShowPanelRequest("inventoryPanel", () =>
            {
                _changeInventoryDone = true;
                onChangeComplete?.Invoke();
            });
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
