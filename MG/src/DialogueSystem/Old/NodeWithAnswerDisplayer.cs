/*
 * Shows a dialogue node that has answers: the dialogue panel opens, the character appears, and
 * then answer buttons are built from the node's answers and the inventory is turned on if needed.
 */
using System;

namespace DialogueSystem.Old
{
    [Obsolete]
    internal class NodeWithAnswerDisplayer:NodeDisplayer,IButtonsDisplayer
    {
        public DialogueNodeData Data { get; private set; }

        public NodeWithAnswerDisplayer(DialogueNodeData data)
        {
            Data = data;
        }

        public override void Display(DialogueController dialogueController)
        {
            dialogueController.ShowDialogPanel();
            // Default arguments apply here, so the first animation loops and no end callback is
            // given.
            ShowCharacter(Data,dialogueController);
            ShowButtons(dialogueController);
            // The tutorial starts last, once the answer buttons are set, and only when the node's
            // ActivateTutorial flag is true.
            if (Data.ActivateTutorial)
            {
                dialogueController.ActivateTutorial(DialogueController.TutorialType.AnswersTutorial);
            }
        }
    
        public void ShowButtons(DialogueController controller)
        {
            controller.SetAnswerButtons(Data.Answers);
            controller.TurnOnInventoryIfNeed();
        }
    }
}
