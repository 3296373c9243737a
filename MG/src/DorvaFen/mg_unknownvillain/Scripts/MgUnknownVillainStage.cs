/*
 * Runs a turn-based stage in which dialogue plays and then the player picks containers in order.
 * PlayStartDialogue locks, plays the turn's first dialogue sequence, then shows the turn's
 * containers and starts them rotating. The selection controller raises EndOfTurn, and
 * MakeEndOfTurnAction then hides the finished turn. It then either moves on to the next turn or,
 * on the last turn, plays that turn's final sequence and completes the stage. State stores the
 * turn index and whether the final dialogue has played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    public class MgUnknownVillainStage : AMgStageController<MgUnknownVillainStage.State>
    {
        public class State : IMgStageState
        {
            public int CurrentTurn { get; set; }
            public bool IsLastConversationMade { get; set; }
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        [SerializeField] private MgUnknownVillainSelectionController _selectionController;
        [SerializeField] private List<Turn> _turns;
        [SerializeField] private CanvasGroup _screens;
        [SerializeField] private SkeletonAnimation _skeleton;
        [SerializeField] private MgStagedManager _manager;
        
        private const float TWEEN_TIME = 0.5f;
        private int _currentTurn = 0;
        private Spine.Animation _static;

        public override void Init()
        {
            _selectionController.Init(_turns);
            // Each EndOfTurn from the controller either advances the turn or ends the stage.
            _selectionController.EndOfTurn += () => MakeEndOfTurnAction();
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        public override void BeginStage(Action onComplete)
        {
            // A stage already finished does not replay the opening dialogue.
            if (!CheckWin())
                StartCoroutine(PlayStartDialogue());

            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Only the current turn's container pack is faded, and onComplete waits for it.
            _turns[_state.CurrentTurn].GetContainerPack.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.IsLastConversationMade;
        }
        

        public override IEnumerator Skip(bool isChained)
        {
            // Lights the current turn's answers, then ends the turn through the normal EndOfTurn
            // path after a delay.
            _selectionController.SkipCurrentTurn();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // A non-zero _currentTurn, set when a turn advances, overrides the incoming state, so
            // an applied state cannot move the turn back once a turn has advanced here. Zero never
            // overrides.
            if (_currentTurn != 0) 
                _state.CurrentTurn = _currentTurn;
            
            _screens.gameObject.SetActive(true);
            _screens.alpha = 0;
            _screens.DOFade(1, TWEEN_TIME);
            // When the stage is finished, only the screens fade in and the selection is left
            // untouched.
            if (CheckWin())return;
            
            _selectionController.InitPlayerSequence();
            _selectionController.SetCurrentTurn(_state.CurrentTurn);
        }

        private void MakeEndOfTurnAction()
        {
            // The fade-out runs on the turn that just ended; the closure uses the index captured
            // here, before the increment below moves it on.
            var endedTurn = _state.CurrentTurn;
            _turns[endedTurn].GetContainerPack.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                foreach (var container in _turns[endedTurn].GetTurnSequence())
                {
                    container.StopRotation();
                }
                
                _turns[endedTurn].GetContainerPack.gameObject.SetActive(false);
            });
            // On the last turn the index stays put, and this turn's final dialogue plays instead
            // of a new opening.
            if (_state.CurrentTurn == _turns.Count - 1)
            {
                StartCoroutine(PlayEndDialogue());
                return;
            }

            // Example: with 3 turns, ending turn 1 moves to turn 2. Ending turn 2 then meets the
            // check above and plays the end dialogue.
            _state.CurrentTurn++;
            _currentTurn = _state.CurrentTurn;
            OnStateUpdate?.Invoke(_state);
            _selectionController.SetCurrentTurn(_state.CurrentTurn);
           
            LockController.Instance.UnLock(_manager);
            StartCoroutine(PlayStartDialogue());
        }

        private IEnumerator PlayStartDialogue()
        {
            LockController.Instance.Lock(this);
            // Index 0 is a turn's opening dialogue, and PlayEndDialogue uses the last index, so a
            // one-entry list serves for both.
            yield return StartCoroutine(PlayDialogueSequence(_turns[_state.CurrentTurn].GetDialogueSequences[0]));
            LockController.Instance.UnLock(this);
            InterfaceController.Instance.HideBbt();
            
            _turns[_state.CurrentTurn].GetContainerPack.gameObject.SetActive(true);
            // Alpha is zeroed before the fade so the pack always fades in from invisible.
            _turns[_state.CurrentTurn].GetContainerPack.alpha = 0;
            foreach (var container in _turns[_state.CurrentTurn].GetTurnSequence())
            {
                container.StartRotation();
            }
            _turns[_state.CurrentTurn].GetContainerPack.DOFade(1, TWEEN_TIME);
        }

        private IEnumerator PlayEndDialogue()
        {
            LockController.Instance.Lock(this);
            var dialogueSequences = _turns[_state.CurrentTurn].GetDialogueSequences;
            var endDialogueIndex = dialogueSequences.Count - 1;
            yield return StartCoroutine(PlayDialogueSequence(dialogueSequences[endDialogueIndex]));
            LockController.Instance.UnLock(this);
            InterfaceController.Instance.HideBbt();
            
            _state.IsLastConversationMade = true;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        private IEnumerator PlayDialogueSequence(DialogueSequence dialogueSequence)
        {
            var currentDialogueIndex = 0;
            // Lines play strictly in sequence: each waits for its voice clip's length before the
            // next one starts.
            while (currentDialogueIndex < dialogueSequence.GetCharactersLine.Count)
            {
                var line = dialogueSequence.GetCharactersLine[currentDialogueIndex];

                StaticInstance<AudioSystem>.Instance.PlayVoice(line.LineVoice, true);
                InterfaceController.Instance.ShowBbtRequest(line.LineBbt, null, true);

                // Lip sync runs as a separate coroutine lasting as long as the clip, in parallel
                // with the wait below.
                if (line.IsLipsync && _skeleton != null)
                {
                    StartCoroutine(PlayLipSyncAnimation(line.LipsingAnimationName, line.LineVoice.length));
                }
                yield return new WaitForSeconds(line.LineVoice.length);
                currentDialogueIndex++;
            }
        }

        private IEnumerator PlayLipSyncAnimation(string lipsyncAnimationName, float voiceLength)
        {
            // Each lip-sync run takes its own lock on this stage and releases it when the clip
            // ends.
            LockController.Instance.Lock(this);
            // The animation on track 0 is captured once, on the first lip-sync, and restored as a
            // loop after every clip.
            if (_static == null)
                _static = _skeleton.AnimationState.GetCurrent(0)?.Animation;
            _skeleton.AnimationState.SetAnimation(0, lipsyncAnimationName, false);
            yield return new WaitForSeconds(voiceLength);
            _skeleton.AnimationState.SetAnimation(0, _static, true);
            LockController.Instance.UnLock(this);
        }
    }
}
