using System.Collections.Generic;
using Notes;
using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// What the game asks of a dialogue manager, new or old; DialogueManagerWrapper hands out the
    /// one present.
    /// </summary>
    public interface IDialogueManager
    {
        bool IsDialogueActive { get; }

        void StartDialogue(string dialogueId, bool isCommon = false, int startFromNode = -1);

        bool IsDialogueActiveOrComplete(string dialogueId);

        bool IsDialogueComplete(string dialogueId);

        GameObject GetHintTarget();

        IEnumerable<GameObject> GetTutorialTargets();

        BigNotesBackscreenController GetNotesBackScreen();
    }
}
