/*
 * Forwards each click on one answer button to the first-stage controller, passing whether this
 * answer is marked true. The listener is added in Awake and removed in OnDestroy.
 */
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AccidentPictureAnswer : MonoBehaviour 
{
    [SerializeField] AccidentPictureFirstStage setPictureQuestionManager;
    [SerializeField] Button _setButton;
    [SerializeField] bool _isTruth;

    private void Awake() 
    {
        _setButton.onClick.AddListener(() => setPictureQuestionManager.MoveNextQuestion(_isTruth));
    }

    private void OnDestroy() 
    {
        _setButton.onClick.RemoveAllListeners();
    }
}
