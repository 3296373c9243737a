/*
 * Displays a node without answer choices: the dialogue panel opens with a click handler in place
 * of answer buttons, and the character appears with its first animation looping.
 */
using System;

namespace DialogueSystem.Old {
    [Obsolete]
    internal class NodeNoAnswersDisplayer : NodeDisplayer, IButtonsDisplayer {
        public DialogueNodeData Data { get; private set; }

        public NodeNoAnswersDisplayer(DialogueNodeData data) {
            Data = data;
        }

        public override void Display(DialogueController dialogueController) {
            dialogueController.ShowDialogPanel();
            ShowButtons(dialogueController);
            ShowCharacter(Data, dialogueController);
        }

        public void ShowButtons(DialogueController controller) {
            controller.ShowClickHandler();
            controller.TurnOnInventoryIfNeed();
        }
    }
}
