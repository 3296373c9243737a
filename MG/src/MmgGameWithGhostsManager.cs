/*
 * Runs the ghost card game. At stage 0 it shows all cards face up, hides them, then shuffles.
 * Picked cards call MoveNextStage, which advances the stage controller on a correct pick and
 * reshuffles unless the game is won. During a shuffle, CardsLocked and the lock controller block
 * input, and SwapCards clears both when it finishes. Each shuffle is four random pair swaps
 * carried out by both hands.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Utilities;
using Random = UnityEngine.Random;

public class MmgGameWithGhostsManager : MonoBehaviour
{
    [SerializeField] private MmgGameWithGhostsStage _setStageManager;
    [SerializeField] private MmgGameWithGhostsHand _lHand;
    [SerializeField] private MmgGameWithGhostsHand _rHand;
    [SerializeField] private MmgGameWithGhostsCard _correctCard;
    [SerializeField] private MmgGameWithGhostsFinalCard _finalCard;
    [SerializeField] private float _swapTime;
    [SerializeField] private List<MmgGameWithGhostsCard> _setCards;
    [SerializeField] private string _finalStageBbtKey;


    [Header("Audio")] 
    [SerializeField] private List<AudioClip> _shuffleAudio;

    public MmgGameWithGhostsCard CorrectCard => _correctCard;
    public MmgGameWithGhostsHand RHand => _rHand;
    public List<MmgGameWithGhostsCard> SetCards => _setCards;
    /// <summary>
    /// With MaxStages 3, stage 2 is final and reaching 3 is a win.
    /// </summary>
    public bool IsFinalStage => _setStageManager.CurrentStage == _setStageManager.MaxStages - 1;
    public string FinalStageBbtKey => _finalStageBbtKey;
    public bool CardsLocked { get; set; }

    /// <summary>
    /// Skips the reset on the first OnEnable, which runs before Start. Later enables put cards and
    /// hands back and unlock the cards.
    /// </summary>
    private bool _isSecond;
    
    private AudioSystem _audioSystem;

    private void Awake()
    {
        foreach (var setCard in _setCards)
        {
            setCard.SetManager = this;
        }

        // Resetting the stages hides the final card again.
        _setStageManager.ResetAction = () => { _finalCard.gameObject.SetActive(false); };
        
        _audioSystem = StaticInstance<AudioSystem>.Instance;
    }

    private void OnEnable()
    {
        if (!_isSecond)
        {
            _isSecond = true;
            return;
        }
        
        CardsLocked = false;
        foreach (var setCard in _setCards)
        {
            setCard.ResetPosition();
        }

        _lHand.ReturnToInitial(0.1f);
        _rHand.ReturnToInitial(0.1f);
    }

    private IEnumerator Start()
    {
      
        if (IsFinalStage)
        {
            _finalCard.gameObject.SetActive(true);
        }
        
        // Only a fresh start at stage 0 plays the preview and shuffle. A resumed stage starts with
        // cards unlocked and unshuffled.
        if (_setStageManager.CurrentStage != 0)
        {
            yield break;
        }
        CardsLocked = true;
        LockController.Instance.Lock(this);
        
        foreach (var setCard in _setCards)
        {
            setCard.Show(true);
            // Waiting a frame between cards flips them one at a time.
            yield return null;
        }
        yield return new WaitForSeconds(1);
        foreach (var setCard in _setCards)
        {
            setCard.Show(false);
            yield return null;
        }

        yield return new WaitForSeconds(1);
        StartCoroutine(SwapCards());
    }

    public void MoveNextStage(bool isCorrect)
    {
        if (isCorrect)
        {
            _setStageManager.MoveNextStage();
            if (IsFinalStage)
            {
                _finalCard.gameObject.SetActive(true);
            }

            // On a win no shuffle starts, so the cards stay locked by the press that chose them.
            if (_setStageManager.CheckWin())
            {
                return;
            }
        }

        StartCoroutine(SwapCards());
    }

    public IEnumerator SwapCards()
    {
        for (int i = 0; i < 4; i++)
        {
            // Picks from a copy, so removing the first card leaves _setCards intact and the second
            // pick is always a different card. At least two cards are needed.
            var cards = _setCards.ToList();
            var firstCard = cards.GetRandomElement();
            cards.Remove(firstCard);
            var secondCard = cards.GetRandomElement();

            // The card with the larger x is passed first and goes to _lHand, so the hands cross.
            if (firstCard.transform.position.x > secondCard.transform.position.x)
            {
                yield return SwapCards(firstCard, secondCard);
            }
            else
            {
                yield return SwapCards(secondCard, firstCard);
            }
        }

        CardsLocked = false;
        LockController.Instance.UnLock(this);
    }

    private IEnumerator SwapCards(MmgGameWithGhostsCard firstCard, MmgGameWithGhostsCard secondCard)
    {
        // Example: _swapTime 1.2 at stage 2 gives 0.4 s per phase. Three phases (hands in, jump,
        // hands out) make 1.2 s per swap and 4.8 s per shuffle.
        var setSwapTime = _swapTime / (_setStageManager.CurrentStage + 1);
        
        _lHand.SetCard(firstCard, setSwapTime);
        _rHand.SetCard(secondCard, setSwapTime);
        yield return new WaitForSeconds(setSwapTime);
        
        var initialPosition = firstCard.transform.position;
        // Opposite jump heights of ±100 send one card over the other.
        var yPower = Random.Range(0f, 1f) > 0.5f ? 1 : -1;
        
        _audioSystem.PlayEffectSound(_shuffleAudio.GetRandomElement());
        
        firstCard.transform.DOJump(secondCard.transform.position, yPower * 100, 1, setSwapTime);
        secondCard.transform.DOJump(initialPosition, -yPower * 100, 1, setSwapTime);

        yield return new WaitForSeconds(setSwapTime);
        _lHand.ReturnToInitial(setSwapTime);
        _rHand.ReturnToInitial(setSwapTime);
        
        yield return new WaitForSeconds(setSwapTime);
    }
}
