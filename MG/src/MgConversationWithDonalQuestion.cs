/*
 * One question button. When it is not locked, a pointer press forwards its joy flag, voice clip
 * and animation name to the stage's OnQuestionSelected.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class MgConversationWithDonalQuestion : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Serialized default only; ChangeQuestions overwrites it every round.
    /// </summary>
    [SerializeField] private bool _isJoy;
    [SerializeField] private AudioClip _setVoice;
    [SerializeField] private string _animationName;
    [SerializeField] private TextMeshProUGUI _textField;

    public bool IsJoy
    {
        get { return _isJoy; }
        set { _isJoy = value; }
    }

    public MgConversationWithDonalFirstStage SetStage
    {
        get;
        set;
    }

    public bool IsLocked
    {
        get;
        set;
    }

    public TextMeshProUGUI TextField
    {
        get { return _textField; }
    }

    /// <summary>
    /// Index into the full joy or grief key list, set when the button is relabelled.
    /// </summary>
    public int QuestionIndex
    {
        get;
        set;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsLocked)
        {
            return;
        }
        
        SetStage.OnQuestionSelected(this, _isJoy, _setVoice, _animationName);
    }
}
