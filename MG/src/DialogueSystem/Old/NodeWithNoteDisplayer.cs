/*
 * Displays a node that shows a note: the panel is hidden, the character appears without a looping
 * first animation, the note prefab is shown through the controller, and the inventory panel is
 * requested with its hint button. The returned note instance is kept so OnNodeFinished can destroy
 * it.
 */
using System;
using DialogueSystem.View.Notes;
using UnityEngine;

namespace DialogueSystem.Old
{
    [Obsolete]
    class NodeWithNoteDisplayer : NodeDisplayer
    {
        private DialogueNodeData _data;
        /// <summary>
        /// Set by Display; null before Display and after OnNodeFinished.
        /// </summary>
        private GameObject _noteInstance;
    
        public NodeWithNoteDisplayer(DialogueNodeData dialogueNodeData)
        {
            _data = dialogueNodeData;
        }

        public override void Display(DialogueController dialogueController)
        {
            dialogueController.HideDialogPanel();
            ShowCharacter(_data, dialogueController,false);
            DisplayNote(_data.NotePrefab, dialogueController);
            DisplayInventory(dialogueController);
        }

        private void DisplayNote(DialogueSmallUniversalNoteController dataNotePrefab, DialogueController dialogueController)
        {
            _noteInstance = dialogueController.ShowNote(dataNotePrefab);
            dialogueController.TurnOnInventoryIfNeed();
        }

        private void DisplayInventory(DialogueController dialogueController)
        {
            InterfaceController.Instance.ShowPanelWithButtonsRequest("inventoryPanel",
                new() { "hint" }, SetButtonMode.Override);
        }
        
        public override void OnNodeFinished()
        {
            base.OnNodeFinished();
            // Nulling the field after Destroy makes a repeated call skip the destroy.
            if (_noteInstance != null)
            {
                GameObject.Destroy(_noteInstance);
                _noteInstance = null;
            }
        }
    }
}
