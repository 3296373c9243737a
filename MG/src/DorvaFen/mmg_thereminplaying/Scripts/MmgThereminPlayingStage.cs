/*
 * Stage where the player clicks arrow buttons in the order set by _arrowSequence. Each correct
 * click reveals the next arrow in _arrows and records its type. Any click, right or wrong, then
 * shuffles the buttons' positions. A wrong click flags that button, locks input while a voice clip
 * plays, and shows a hint request by localization key. Once the recorded sequence reaches full
 * length, PlayFinalMelody unsubscribes the buttons and plays music. After the melody's length it
 * sets StageEnd, which CheckWin reads, and raises completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace DorvaFen.mmg_thereminplaying.Scripts
{
    public class MmgThereminPlayingStage : AMgStageController<MmgThereminPlayingStage.State>
    {
        [SerializeField] private List<MmgThereminPlayingArrow> _clickArrows;

        [SerializeField] private List<GameObject> _arrows;

        [SerializeField] private List<ArrowType> _arrowSequence;

        [SerializeField] private string _wrongBbtLocalizationKey;

        [SerializeField] private AudioClip _finalMelody;

        [SerializeField] private AudioClip _wrongClickAudioClip;

        [SerializeField] private CanvasGroup _clickArrowsGroup;

        private const float TWEEN_TIME = 0.2f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
        }

        public override IMgStageState GetDefaultState()
        {
            // Fresh state: nothing recorded, index 0, not ended.
            return new State { PlayerArrowSequence = new List<ArrowType>() };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Becoming visible for a reset hides every revealed arrow; hiding changes nothing.
            if (isVisible)
            {
                foreach (var arrow in _arrows)
                {
                    arrow.SetActive(false);
                }
            }
            
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.StageEnd;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The melody runs in its own coroutine, so Skip returns after one frame and completion
            // arrives after the melody's length.
            foreach (var arrow in _arrows)
            {
                arrow.SetActive(true);
            }
            StartCoroutine(PlayFinalMelody());
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Reveals one arrow per correct click already made, e.g. LastPlayerIndex 3 shows
            // arrows 0 to 2.
            for (var i = 0; i < _state.LastPlayerIndex; i++)
            {
                _arrows[i].SetActive(true);
            }
            
            if (CheckWin())
            {
                return;
            }
           
            foreach (var arrow in _clickArrows)
            {
                // Buttons that already have a handler are skipped, so repeated UpdateState calls
                // add no duplicates.
                if (arrow.OnMouseClick == null)
                {
                    arrow.OnMouseClick += CheckArrowClick;
                }
            }
        }

        private void CheckArrowClick(MmgThereminPlayingArrow arrow)
        {
            // Compared with the type expected at the player's position; PlayFinalMelody removes
            // the handlers once the sequence is full, so the index stays in range.
            if (arrow.GetArrowType == _arrowSequence[_state.LastPlayerIndex])
            {
                _arrows[_state.LastPlayerIndex].SetActive(true);
                _state.PlayerArrowSequence.Add(arrow.GetArrowType);
                _arrows[_state.LastPlayerIndex].SetActive(true);
                _state.LastPlayerIndex++;
                OnStateUpdate?.Invoke(_state);
                ShuffleArrowsPositions();
            }
            else
            {
                // The button stays flagged and input stays locked for the clip's length, then the
                // buttons shuffle.
                arrow.SetWrongArrowState(true);
                LockController.Instance.Lock(this);
                AudioSystem.Instance.PlayVoice(_wrongClickAudioClip, true);
                DOVirtual.DelayedCall(_wrongClickAudioClip.length, () =>
                {
                    arrow.SetWrongArrowState(false);
                    LockController.Instance.UnLock(this);
                    ShuffleArrowsPositions();
                });
                InterfaceController.Instance.ShowBbtRequest(_wrongBbtLocalizationKey);
            }
            
            // A wrong click never changes the count, so only a correct final click reaches the
            // melody.
            if (_state.PlayerArrowSequence.Count != _arrowSequence.Count)
            {
                return;
            }
            
            StartCoroutine(PlayFinalMelody());
        }

        private void ShuffleArrowsPositions()
        {
            // Locked through fade-out, reposition and fade-in, 2 × 0.2 seconds in total.
            LockController.Instance.Lock(this);
            _clickArrowsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                // Positions pass through Vector2, so the z of each button's world position becomes
                // 0 when written back.
                var positions = new List<Vector2>();
                foreach (var arrow in _clickArrows)
                {
                    positions.Add(arrow.transform.position);
                }
                
                positions.Shuffle();

                for (var i = 0; i < _clickArrows.Count; i++)
                {
                    _clickArrows[i].transform.position = positions[i];
                }
                _clickArrowsGroup.DOFade(1, TWEEN_TIME).OnComplete((() =>
                {
                    LockController.Instance.UnLock(this);
                }));
            }); 
        }

        private IEnumerator PlayFinalMelody()
        {
            // Handlers are removed before the wait so no clicks count during the melody.
            AudioSystem.Instance.PlayMusic(_finalMelody);
            foreach (var arrow in _clickArrows)
            {
                arrow.OnMouseClick -= CheckArrowClick;
            }
            yield return new WaitForSeconds(_finalMelody.length);
            // The stage is marked ended only after the whole clip length.
            _state.StageEnd = true;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }
        
        public class State : IMgStageState
        {
            public bool StageEnd { get; set; }
            public int LastPlayerIndex { get; set; }
            public List<ArrowType> PlayerArrowSequence { get; set; }
        }
    }
}
