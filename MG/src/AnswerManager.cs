/*
 * Displays a dialogue answer by fading its group in over half a second, holding it for four
 * seconds and fading it out; a new answer restarts this cycle from fully transparent.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class AnswerManager : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup _answerGroup;

    [SerializeField]
    private TextMeshProUGUI _answerText;

    private Sequence _alphaSequence;

    public void ShowDialogueAnswer(string setAnswer)
    {
        _alphaSequence.Kill();
        _answerGroup.DOKill();
        _answerGroup.alpha = 0;
        _alphaSequence = DOTween.Sequence();
        _alphaSequence.Append(_answerGroup.DOFade(1f, 0.5f)).AppendInterval(4).Append(_answerGroup.DOFade(0, 0.5f));
        _answerText.text = setAnswer;
    }
}
