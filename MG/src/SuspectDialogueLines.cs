/*
 * A selectable answer line in a suspect's dialogue. Choosing it credits the suspect when the line
 * is marked true, then opens the next window or ends the interrogation, shows the localized answer
 * and plays its voice and click sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class SuspectDialogueLines : MonoBehaviour
{
    [SerializeField]
    private bool _isTruth;

    [SerializeField]
    private Button _dialogueButton;

    [SerializeField]
    private string _setAnswerKey;

    [SerializeField]
    private AnswerManager _answerManager;

    [SerializeField]
    private AudioClip _clickSound;

    [SerializeField]
    private AudioClip _setVoice;

    public SuspectDialogueManager DialogueManager { get; set; }

    private void Start()
    {
        _dialogueButton.onClick.AddListener(LineSelected);
    }

    private void LineSelected()
    {
        if (_isTruth)
        {
            DialogueManager.SetSuspectInfo.FillTruthBar();
        }

        DialogueManager.NextDialogueWindow();
        _answerManager.ShowDialogueAnswer(LocalizationController.GetLocalizedString("Additional", _setAnswerKey));
        // Stops voices that are still playing so the new voice does not overlap them.
        StaticInstance<AudioSystem>.Instance.StopAllVoices(false);
        StaticInstance<AudioSystem>.Instance.PlayVoice(_setVoice);
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
    }

    private void OnDestroy()
    {
        _dialogueButton.onClick.RemoveAllListeners();
    }
}
