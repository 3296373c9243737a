/*
 * One dialogue window of choice lines; on start it passes on to each line the
 * SuspectDialogueManager that the manager assigned to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuspectDialogue : MonoBehaviour
{
    [SerializeField]
    private List<SuspectDialogueLines> _dialogueLines;

    public SuspectDialogueManager DialogueManager { get; set; }

    private void Start()
    {
        foreach (var line in _dialogueLines)
        {
            line.DialogueManager = DialogueManager;
        }
    }
}
