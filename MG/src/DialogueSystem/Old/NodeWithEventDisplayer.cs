/*
 * Displays a node that triggers a dialogue event: the panel is hidden, the character is shown
 * without looping its first animation, and the inventory panel is requested with its hint button.
 */
using System;

namespace DialogueSystem.Old
{
    [Obsolete]
    public class NodeWithEventDisplayer : NodeDisplayer
    {
        private DialogueNodeData _data;

        public NodeWithEventDisplayer(DialogueNodeData data)
        {
            _data = data;
        }

        public override void Display(DialogueController dialogueController)
        {
            dialogueController.HideDialogPanel();
            // The event is displayed from the first-animation-end callback, so it runs only for
            // nodes with a character, since ShowCharacter passes the callback only to
            // InstantiateCharacter.
            ShowCharacter(_data, dialogueController, false, () => DisplayEvent(_data.EventData, dialogueController));
            DisplayInventory(dialogueController);
        }

        private void DisplayEvent(IDialogueEventData data, DialogueController dialogueController)
        {
            data.Display(dialogueController, _data.ActivateTutorial);
        }

        private void DisplayInventory(DialogueController dialogueController)
        {
            dialogueController.TurnOnInventoryIfNeed();
            InterfaceController.Instance.ShowPanelWithButtonsRequest("inventoryPanel",
                new() { "hint" }, SetButtonMode.Override);
        }
    }
}
