/*
 * Holds one suspect's correct-answer count and truth bar, and opens that suspect's dialogue when
 * its button is pressed, unless the suspect already has a correct answer. SetProgress is the
 * shared path for restore, reset and skip: it sets the count, fills the bar to count / 3 and hides
 * every dialogue window.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SuspectInfo : MonoBehaviour
{
    [SerializeField]
    private Button _suspectButton;

    [SerializeField]
    private SuspectDialogueManager _dialogueManager;

    [SerializeField]
    private Image _suspectFillBar;

    [SerializeField]
    private AudioClip _clickSound;

    [SerializeField]
    private AudioClip _correctSound;

    public int CorrectAnswersCount { get; private set; }

    public SuspectDialogueManager DialogueManager
    {
        get => _dialogueManager;
    }

    private void Start()
    {
        _suspectButton.onClick.AddListener(SuspectButtonAction);
    }

    public void FillTruthBar()
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctSound);
        CorrectAnswersCount++;
        // The live fill uses count × 0.3, so one answer fills 0.3, two fill 0.6 and the third
        // fills 1; restored progress uses count / 3 instead.
        if (CorrectAnswersCount < 3)
            _suspectFillBar.DOFillAmount(CorrectAnswersCount * 0.3f, 1f);
        else
            _suspectFillBar.DOFillAmount(1, 1);
    }

    public void ResetProgress()
    {
        SetProgress(0, 0);
    }

    public void Skip()
    {
        SetProgress(3, 3);
    }

    public void SetProgress(int correctCount, int lastDialogue)
    {
        CorrectAnswersCount = correctCount;
        _suspectFillBar.DOFillAmount(correctCount / 3f, 1);
        _dialogueManager.LastDialoguePassed = lastDialogue;
        foreach (var line in _dialogueManager.SuspectDialogues)
        {
            line.gameObject.SetActive(false);
        }
    }

    private void SuspectButtonAction()
    {
        if (CorrectAnswersCount >= 1)
            return;

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
        // The manager receives this suspect before opening, so its lines can credit it.
        _dialogueManager.SetSuspectInfo = this;
        _dialogueManager.gameObject.SetActive(true);
        _dialogueManager.NextDialogueWindow();
    }

    private void OnDestroy()
    {
        _suspectButton.onClick.RemoveAllListeners();
    }
}
