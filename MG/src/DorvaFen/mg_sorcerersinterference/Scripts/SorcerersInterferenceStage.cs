/*
 * Runs a turn-based stage with Spine animations. For the current turn, the hand skeletons act out
 * a sequence of arrows while the matching arrows are highlighted, and then the answer selection
 * controller takes over. That controller reports back through three events wired in Init.
 * EndOfTurn advances CurrentTurn, plays the win animation and shows the next sequence;
 * OnWrongChoice plays the loss animation and repeats the same sequence; EndOfAllTurns plays the
 * final sequence, which sets StageEnd and completes the stage. Input is held with LockController
 * while sequences and the final animation play, and Init must run before any of them because it
 * resolves every Spine clip by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Animation = Spine.Animation;

namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    public class SorcerersInterferenceStage : AMgStageController<SorcerersInterferenceStage.State>
    {
        /// <summary>
        /// CurrentTurn selects which turn's sequence plays, and StageEnd is what CheckWin returns.
        /// </summary>
        public class State : IMgStageState
        {
            public int CurrentTurn { get; set; }

            public bool StageEnd { get; set; }

            public State()
            {
                CurrentTurn = 0;
                StageEnd = false;
            }
        }

        private const float TWEEN_TIME = 0.5f;

        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private Slider _progressBar;
        [SerializeField]
        private AnswerSelectionController _answerSelection;
        [SerializeField]
        private AudioClip _arrowHighlightSound;

        [SerializeField]
        private AnimationNames animationNames;
        [SerializeField]
        private SkeletonAnimation _main;

        [SerializeField]
        private SkeletonAnimation _handLeft;
        [SerializeField]
        private SkeletonAnimation _handRight;
        [SerializeField]
        private SkeletonAnimation _handLeftDown;
        [SerializeField]
        private SkeletonAnimation _handRightDown;

        [SerializeField]
        private List<ActionStep> _finalActionSteps;

        private Animation _barlowAttack;
        private Animation _barlowStatic;
        private Animation _barlowTakeDamage;
        private Animation _handLeftAttack;
        private Animation _handRightAttack;
        private Animation _handLeftDownAttack;
        private Animation _handRightDownAttack;
        private Animation _handLeftStatic;
        private Animation _handRightStatic;
        private Animation _handLeftDownStatic;
        private Animation _handRightDownStatic;
        private Animation _handLeftLossAttack;
        private Animation _handRightLossAttack;
        private Animation _handLeftDownLossAttack;
        private Animation _handRightDownLossAttack;
        private Animation _handLeftWin;
        private Animation _handRightWin;
        private Animation _handLeftDownWin;
        private Animation _handRightDownWin;
        private Animation _stageTwoStart;
        private Animation _stageTwoAttack;
        private Animation _stageTwoStatic;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;

        public override event Action OnStageFailed;

        public override void Init()
        {
            _answerSelection.Init();

            _answerSelection.EndOfTurn += EndOfTurn;
            _answerSelection.EndOfAllTurns += PlayFinalAnimationSequence;
            _answerSelection.OnWrongChoice += PlayLossAnimation;

            // The main skeleton's turnLoss and turnWin clips serve as _barlowAttack and
            // _barlowTakeDamage; the same two names are looked up again on each hand skeleton for
            // the loss and win clips below.
            _barlowAttack = _main.AnimationState.Data.SkeletonData.FindAnimation(animationNames.turnLoss);
            _barlowStatic = _main.AnimationState.Data.SkeletonData
                                 .FindAnimation(animationNames.barlowStatic);
            _barlowTakeDamage = _main.AnimationState.Data.SkeletonData.FindAnimation(animationNames.turnWin);

            _handLeftAttack = _handLeft.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handLeftAttack);
            _handRightAttack = _handRight.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handRightAttack);
            _handLeftDownAttack = _handLeftDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handLeftDownAttack);
            _handRightDownAttack = _handRightDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handRightDownAttack);
            
            _handLeftStatic = _handLeft.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handLeftStatic);
            _handRightStatic = _handRight.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handRightStatic);
            _handLeftDownStatic = _handLeftDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handLeftDownStatic);
            _handRightDownStatic = _handRightDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.handRightDownStatic);
            
            _handLeftLossAttack = _handLeft.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnLoss);
            _handRightLossAttack = _handRight.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnLoss);
            _handLeftDownLossAttack = _handLeftDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnLoss);
            _handRightDownLossAttack = _handRightDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnLoss);
            
            _handLeftWin = _handLeft.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnWin);
            _handRightWin = _handRight.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnWin);
            _handLeftDownWin = _handLeftDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnWin);
            _handRightDownWin = _handRightDown.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.turnWin);
            
            // Three main-skeleton clips make up the final sequence: a start clip, an attack queued
            // after it, and a looping static pose.
            _stageTwoStart = _main.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.winAnimStart);
            _stageTwoAttack = _main.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.winAnim);
            _stageTwoStatic = _main.AnimationState.Data.SkeletonData.FindAnimation(
                animationNames.stageTwoStatic);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Fading in replays the current turn's sequence; fading out resets the answer
            // selection instead.
            _canvasGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                if (isVisible)
                {
                    PlayAnimationSequence(_state.CurrentTurn);
                }
                else
                {
                    _answerSelection.Reset();
                }

                onComplete?.Invoke();
            });
        }

        public override void BeginStage(Action onComplete)
        {
            gameObject.SetActive(true);
            base.BeginStage(onComplete);
            // Raycasts are enabled before the fade-in, and the current turn's sequence starts
            // right away, alongside the fade.
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.DOFade(1, TWEEN_TIME);
            PlayAnimationSequence(_state.CurrentTurn);
        }

        public override void EndStage(Action onComplete)
        {
            // The object is deactivated before the base class handles completion.
            gameObject.SetActive(false);
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            return _state.StageEnd;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The final sequence runs on its own; this coroutine returns after one frame, and
            // completion arrives later from PlayFinalAnimations.
            PlayFinalAnimationSequence();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // The bar's range is the number of turns, e.g. five turns with CurrentTurn 2 shows two
            // fifths filled.
            _progressBar.maxValue = _answerSelection.GetTurns().Count;
            _progressBar.value = _state.CurrentTurn;
        }

        private void PlayFinalAnimationSequence()
        {
            _canvasGroup.DOFade(1, TWEEN_TIME).OnComplete(() =>
            {
                // Once the canvas is fully visible, its object is switched off and the final
                // animation coroutine is started on this component.
                _canvasGroup.gameObject.SetActive(false);
                StartCoroutine(PlayFinalAnimations());
            });
        }

        private IEnumerator PlayFinalAnimations()
        {
            LockController.Instance.Lock(this);
            SetAnimation(_stageTwoStart,_main,_stageTwoAttack);
            // The final action steps start at the same moment as the animation.
            Executor.Execute(_finalActionSteps, gameObject);
            // Waits for the start animation and the queued attack to both finish.
            yield return new WaitForSeconds(_stageTwoStart.Duration + _stageTwoAttack.Duration);
            // Settles the main skeleton into its looping static pose, then unlocks, marks the
            // stage ended, saves and completes.
            SetAnimation(_stageTwoStatic, _main);
            LockController.Instance.UnLock(this);
            _state.StageEnd = true;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        private void PlayAnimationSequence(int turn)
        {
            // Reads the turn's arrow list from the answer selection controller and plays it as a
            // coroutine.
            StartCoroutine(PlayHandsAnimation(_answerSelection.GetTurn(turn).GetTurnSequence(), turn));
        }

        private IEnumerator PlayHandsAnimation(List<ArrowType> arrowTypes, int turn)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_arrowHighlightSound);
            LockController.Instance.Lock(this);
            // Each arrow plays its hand's attack and queues that hand's static pose; its highlight
            // stays on for the length of the _handLeftAttack clip before the next arrow.
            foreach (ArrowType arrowType in arrowTypes)
            {
                switch (arrowType)
                {
                    #region SWITCH

                    case ArrowType.Left:
                        SetAnimation(_handLeftAttack, _handLeft,_handLeftStatic);
                        break;
                    case ArrowType.Right:
                        SetAnimation(_handRightAttack, _handRight,_handRightStatic);
                        break;
                    case ArrowType.DownLeft:
                        SetAnimation(_handLeftDownAttack, _handLeftDown,_handLeftDownStatic);
                        break;
                    case ArrowType.DownRight:
                        SetAnimation(_handRightDownAttack, _handRightDown,_handRightDownStatic);
                        break;

                    #endregion
                }
                _answerSelection.SetArrowHighlightState(true, arrowType);
                yield return new WaitForSeconds(_handLeftAttack.Duration);
                _answerSelection.SetArrowHighlightState(false, arrowType);
            }

            // Unlocking and then calling OnNewTurn hands control to the answer selection for this
            // turn.
            LockController.Instance.UnLock(this);
            _answerSelection.OnNewTurn(turn);
        }

        private void SetAnimation(Animation spineAnimation, SkeletonAnimation skeleton, Animation staticAnimation = null)
        {
            // Track 0 plays the clip once; a static clip is queued with zero delay, which Spine
            // times from the end of the clip before it, and loops.
            TrackEntry trackEntry = skeleton.AnimationState.SetAnimation(0, spineAnimation, false);
            if (staticAnimation != null)
            {
                skeleton.AnimationState.AddAnimation(0, staticAnimation, true, 0);
            }
            // Zero mix duration makes the switch to the new clip immediate, with no blending from
            // the previous pose.
            trackEntry.MixDuration = 0;
        }

        private void EndOfTurn(int turn)
        {
            // The reported turn becomes CurrentTurn and is saved before the win animation, so a
            // restore resumes at that turn.
            _progressBar.DOValue(turn, TWEEN_TIME).SetEase(Ease.OutQuad);
            _state.CurrentTurn = turn;
            OnStateUpdate?.Invoke(_state);

            StartCoroutine(PlayWinAnimation(turn));
        }

        private void PlayLossAnimation(int currentTurn)
        {
            StartCoroutine(SetLossAnimation(currentTurn));
        }

        private IEnumerator SetLossAnimation(int turn)
        {
            // All five skeletons play their loss clips and queue their static poses; after the
            // lower right hand's clip length, the same turn's sequence is shown again.
            LockController.Instance.Lock(this);
            SetAnimation(_barlowAttack,_main,_barlowStatic);
            SetAnimation(_handLeftLossAttack,_handLeft,_handLeftStatic);
            SetAnimation(_handRightLossAttack,_handRight,_handRightStatic);
            SetAnimation(_handLeftDownLossAttack,_handLeftDown,_handLeftDownStatic);
            SetAnimation(_handRightDownLossAttack,_handRightDown,_handRightDownStatic);
            yield return new WaitForSeconds(_handRightDownLossAttack.Duration);
            PlayAnimationSequence(turn);
        }

        private IEnumerator PlayWinAnimation(int turn)
        {
            // Same shape as the loss animation but with the win clips, after which the sequence
            // for the reported turn plays.
            LockController.Instance.Lock(this);
            
            SetAnimation(_barlowTakeDamage,_main,_barlowStatic);
            SetAnimation(_handLeftWin,_handLeft,_handLeftStatic);
            SetAnimation(_handRightWin,_handRight,_handRightStatic);
            SetAnimation(_handLeftDownWin,_handLeftDown,_handLeftDownStatic);
            SetAnimation(_handRightDownWin,_handRightDown,_handRightDownStatic);
            yield return new WaitForSeconds(_handRightDownWin.Duration);
            PlayAnimationSequence(turn);
        }
    }
}
