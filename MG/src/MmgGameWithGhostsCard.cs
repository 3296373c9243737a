/*
 * A face-down card in the ghost guessing game. Pressing it, unless the manager has locked the
 * cards, locks them and plays a reveal with the manager's right hand. In a normal stage the chosen
 * card is shown, and the correct card is shown after it if the pick was wrong. The manager then
 * advances or reshuffles through MoveNextStage. In the final stage the chosen card shows a fake
 * face, another random card shows a correct face, and MoveNextStage(false) is always called. Each
 * card remembers its starting parent and local position so the manager can put it back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

public class MmgGameWithGhostsCard : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private Transform _topLayer;
    [SerializeField] private Image _setRenderer;
    [SerializeField] private Sprite _frontSprite;
    [SerializeField] private Sprite _backSprite;
    [SerializeField] private Sprite _frontCorrectSprite;
    [SerializeField] private Sprite _frontFakeSprite;
    [SerializeField] private bool _isCorrect;
    [Header("Audio")]
    [SerializeField] private AudioClip _selectCardSound;
    [SerializeField] private AudioClip _openCardSound;
    [SerializeField] private AudioClip _correctCardSound;
    [SerializeField] private AudioClip _incorrectCardSound;

    /// <summary>
    /// Holds the parent, not the card's own transform. ShowRoutine also gives any revealed card
    /// this card's parent.
    /// </summary>
    private Transform _initialTransform;
    private Vector3 _initialPosition;
    
    private AudioSystem _audioSystem;
    public MmgGameWithGhostsManager SetManager { get; set; }

    private void Awake()
    {
        _initialTransform = transform.parent;
        _initialPosition = transform.localPosition;

        _audioSystem = StaticInstance<AudioSystem>.Instance;
    }

    public void ResetPosition()
    {
        transform.SetParent(_initialTransform);
        transform.localPosition = _initialPosition;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (SetManager.CardsLocked)
        {
            return;
        }
        
        _audioSystem.PlayEffectSound(_selectCardSound);

        SetManager.CardsLocked = true;
        LockController.Instance.Lock(SetManager);

        if (SetManager.IsFinalStage)
        {
            StartCoroutine(ShowCardFinal());
            return;
        }
        StartCoroutine(ShowCard(_isCorrect));
    }

    public void Show(bool state)
    {
        _setRenderer.sprite = state ? _frontSprite : _backSprite;
    }

    private IEnumerator ShowCard(bool isCorrect)
    {
        yield return ShowRoutine(this);
        if (!isCorrect)
        {
            yield return ShowRoutine(SetManager.CorrectCard);
        }

        SetManager.MoveNextStage(isCorrect);
    }

    private IEnumerator ShowCardFinal()
    {
        // Front sprites are swapped only for the two reveals and then restored, so Show(true)
        // draws the fake and correct faces.
        var ownFront = _frontSprite;
        _frontSprite = _frontFakeSprite;
        
        yield return ShowRoutine(this);
        
        InterfaceController.Instance.ShowBbtRequest(SetManager.FinalStageBbtKey);
        
        var setCard = SetManager.SetCards.GetRandomElementExcept(new [] {this});
        var setCardFront = setCard._frontSprite;
        setCard._frontSprite = setCard._frontCorrectSprite;
        
        yield return ShowRoutine(setCard);
        setCard._frontSprite = setCardFront;
        _frontSprite = ownFront;
        
        SetManager.MoveNextStage(false);
    }

    private IEnumerator ShowRoutine(MmgGameWithGhostsCard card)
    {
        SetManager.RHand.SetCard(card, 1f);
        _audioSystem.PlayEffectSound(_openCardSound);
        yield return new WaitForSeconds(1);
        // The result sound follows this card's _isCorrect, even when the card being revealed is a
        // different one.
        _audioSystem.PlayEffectSound(_isCorrect ? _correctCardSound : _incorrectCardSound);
        SetManager.RHand.OpenHand(true);
        // While face up, the revealed card sits under _topLayer.
        card.transform.SetParent(_topLayer);
        card.Show(true);
        yield return new WaitForSeconds(1.5f);
        card.Show(false);
        SetManager.RHand.OpenHand(false);
        SetManager.RHand.ReturnToInitial(1f);
        card.transform.SetParent(_initialTransform);
        yield return new WaitForSeconds(1);
    }
}
