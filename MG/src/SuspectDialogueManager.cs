/*
 * Steps a suspect through up to three dialogue windows, opening the next one each time a line is
 * chosen and closing after the third. On close it waits two seconds under the lock, then resets
 * the suspect if no truthful line was picked, or reports the result to
 * MGAcquaintanceInterrogationManager.SetState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuspectDialogueManager : MonoBehaviour
{
    [SerializeField]
    private int _suspectNumber;

    [SerializeField]
    private List<SuspectDialogue> _suspectDialogues;

    [SerializeField]
    private GameObject _dialogueFrame;

    [SerializeField]
    private MGAcquaintanceInterrogationManager _interrogationManager;

    public int LastDialoguePassed { get; set; }

    public SuspectInfo SetSuspectInfo { get; set; }

    private void OnEnable()
    {
        _dialogueFrame.SetActive(true);
    }

    private void Start()
    {
        foreach (var dialogue in SuspectDialogues)
        {
            dialogue.DialogueManager = this;
        }
    }

    public void NextDialogueWindow()
    {
        // LastDialoguePassed counts windows already opened: values 0, 1 and 2 open windows 0 to 2,
        // and a call at 3 closes the dialogue.
        if (LastDialoguePassed >= 3)
        {
            StartCoroutine(WindowHideWait());
            return;
        }

        SuspectDialogues[LastDialoguePassed].gameObject.SetActive(true);
        LastDialoguePassed++;
    }

    private IEnumerator WindowHideWait()
    {
        LockController.Instance.Lock(this);
        yield return new WaitForSeconds(2f);
        LockController.Instance.UnLock(this);
        gameObject.SetActive(false);
        // A suspect with no correct answer goes back to zero and can be questioned again; a
        // success is saved instead.
        if (SetSuspectInfo.CorrectAnswersCount < 1)
            SetSuspectInfo.ResetProgress();
        if (SetSuspectInfo.CorrectAnswersCount >= 1)
            _interrogationManager.SetState(
                _suspectNumber, LastDialoguePassed, SetSuspectInfo.CorrectAnswersCount);
    }

    private void OnDisable()
    {
        _dialogueFrame.SetActive(false);
    }

    public List<SuspectDialogue> SuspectDialogues
    {
        get => _suspectDialogues;
        set => _suspectDialogues = value;
    }
}
