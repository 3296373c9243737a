/*
 * Runs a matching game in which the big card shows the sprite for the current step, and the player
 * must open the small card whose BigCardSpriteIndex equals that step. A right pick keeps the card
 * open and advances the step and the big card. A wrong pick increments RotationsCounter, turns the
 * rotating groups and closes the card again. LockController holds input from each click until its
 * animation ends, and the stage is won when the step reaches the number of small cards.
 */
using System;
using System.Collections;
using MG.Base;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace MG.Tarotcards
{
    public class MgTarotcardsStage : AMgStageController<MgTarotcardsStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One entry per small card, in _smallCards order; 1 means matched and open, and any
            /// other value means closed.
            /// </summary>
            public int[] SmallCardsState;
            /// <summary>
            /// Count of wrong picks; each group's angle is this count times _rotationStep, modulo
            /// 360.
            /// </summary>
            public int RotationsCounter;
        }

        private const float TWEEN_DURATION = 0.5f;

        [SerializeField] private MgTarotcardsBigCard _bigCard;
        [SerializeField] private MgTarotcardsSmallCard[] _smallCards;
        [SerializeField] private Transform[] _rotatingGroups;
        [SerializeField] private float _rotationStep;

        //Sounds
        [SerializeField] private AudioClip _clickCardSound;
        [SerializeField] private AudioClip _rotationSound;
        [SerializeField] private AudioClip _correctPairSound;
        private int _totalNumberOfPairs;
        /// <summary>
        /// Step the player must match next; it also equals the number of matched cards.
        /// </summary>
        private int _currentSpriteIndex;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _totalNumberOfPairs = _smallCards.Length;
            _bigCard.Init();
            foreach (var card in _smallCards)
            {
                card.Init();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var defaultState = new State
            {
                SmallCardsState = new int[_smallCards.Length],
                RotationsCounter = 0
            };

            return defaultState;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // The step is rebuilt from the number of matched cards; e.g. cards [1,0,1,0] give step
            // 2, and the big card shows sprite 2.
            _currentSpriteIndex = _state.SmallCardsState.Count(c => c == 1);
            _bigCard.SetSprite(_currentSpriteIndex);

            for (int i = 0; i < _smallCards.Length; i++)
            {
                //открытие карточки состояния
                _smallCards[i].OpenCap(_state.SmallCardsState[i] == 1, TWEEN_DURATION, IsTweening: false);
                _smallCards[i].SwitchRaycast(_state.SmallCardsState[i] != 1);
            }

            foreach (var group in _rotatingGroups)
            {
                group.localEulerAngles =
                    new Vector3(0, 0, _state.RotationsCounter * _rotationStep % 360);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false) 
            {
                //закрываем карточки
                for (int i = 0; i < _smallCards.Length; i++) 
                {
                    _smallCards[i].OpenCap(false, TWEEN_DURATION);
                    _smallCards[i].SwitchRaycast(true);
                }
                
                //возвращаем все на место
                if (_state.RotationsCounter % 4 > 0)
                {
                    //sound
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotationSound);
                    for (int i = 0; i < _rotatingGroups.Length; i++)
                    {
                        _rotatingGroups[i].DOLocalRotate(new Vector3(0,0,0), 1);
                    }
                }
                
                // The caller's callback waits for the big card to fade to the first sprite and
                // back, 2 × 0.5 s.
                _bigCard.ResetSprite(TWEEN_DURATION, () => 
                {
                    onComplete?.Invoke();
                });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            // Example: with 6 small cards, the stage is won once six right picks take the step
            // from 0 to 6.
            return _currentSpriteIndex == _totalNumberOfPairs;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.SmallCardsState.Length; i++)
            {
                _state.SmallCardsState[i] = 1;
            }

            _currentSpriteIndex = _totalNumberOfPairs;
            OnStateUpdate?.Invoke(_state);

            for (int i = 0; i < _smallCards.Length; i++)
            {
                _smallCards[i].OpenCap(true, TWEEN_DURATION);
                _smallCards[i].SwitchRaycast(false);
            }

            yield return new WaitForSeconds(TWEEN_DURATION);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnSmallCardClick(MgTarotcardsSmallCard clickedCard)
        {
            // The lock holds until CompareCards or RotateAndClose releases it, after the outcome
            // of the opened card has played out.
            LockController.Instance.Lock(this);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickCardSound);
            
            clickedCard.OpenCap(true, TWEEN_DURATION, () =>
            {
                CompareCards(clickedCard);
            });
        }

        private void CompareCards(MgTarotcardsSmallCard clickedCard)
        {
            //правильная карта
            if (_currentSpriteIndex == clickedCard.BigCardSpriteIndex)
            {
                clickedCard.SwitchRaycast(false);
                _currentSpriteIndex++;
                // The card's slot is found by its position in _smallCards, which must line up with
                // SmallCardsState.
                _state.SmallCardsState[Array.IndexOf(_smallCards, clickedCard)] = 1;
                OnStateUpdate?.Invoke(_state);

                if (CheckWin())
                {
                    // On the last match the lock is released at once, and the big card does not
                    // advance.
                    LockController.Instance.UnLock(this);
                    OnStageCompleted?.Invoke();
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctPairSound);
                    _bigCard.SetNextSprite(TWEEN_DURATION, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                }
            }
            else
            {
                _state.RotationsCounter++;
                OnStateUpdate?.Invoke(_state);
                StartCoroutine(RotateAndClose(clickedCard));
            }
        }

        private IEnumerator RotateAndClose(MgTarotcardsSmallCard clickedCard)
        {
            // The new angle uses the counter after it has been incremented; e.g. a step of 45 with
            // a counter of 3 gives 135 degrees.
            var endAngle = _state.RotationsCounter * _rotationStep % 360;

            //sound
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotationSound);
            foreach (var group in _rotatingGroups)
            {
                group.DOLocalRotate(new Vector3(0, 0, endAngle), 1);
            }

            // Waits 1 second, the length of the rotation tween, before closing the card and
            // releasing the lock.
            yield return new WaitForSeconds(TWEEN_DURATION * 2);

            clickedCard.OpenCap(false, TWEEN_DURATION, () =>
            {
                LockController.Instance.UnLock(this);
            });
        }
    }
}
