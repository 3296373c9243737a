/*
 * Runs a quiz stage whose answer buttons call MoveNextQuestion, which updates the shared State,
 * animates a fill bar and shows the next question object. Once every question in the round is
 * answered, the stage completes if at least two answers were correct. Otherwise it restarts from
 * the first question with the counters and the bar cleared. Init gives each question a
 * back-reference so it can drive the Spine animation through PlayAnimation. BeginStage rebuilds
 * the view from the saved State.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class AccidentPictureFirstStage : AMgStageController<AccidentPictureFirstStage.State>
{
    public class State : IMgStageState
    {
        /// <summary>
        /// Index of the question to show next, which is also the number of answers given in the
        /// current round.
        /// </summary>
        public int lastPassedQuestion;
        public int correctQuestions;
    }

    [SerializeField] List<AccidentPictureQuestion> _questions;
    [SerializeField] Image _fillImage;
    [SerializeField] AudioClip _trueSound;
    [SerializeField] AudioClip _falseSound;
    [SerializeField] private SkeletonAnimation _setSkeletonAnimation;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    public void MoveNextQuestion(bool isTruth)
    {
        AudioSystem.Instance.PlayEffectSound(isTruth ? _trueSound : _falseSound);

        if (isTruth)
        {
            _state.correctQuestions++;
            // Each correct answer fills half the bar, so one correct answer gives 0.5 and two give
            // a full bar of 1.0.
            _fillImage.DOFillAmount(_state.correctQuestions * 0.5f, 0.5f);
        }
        _state.lastPassedQuestion++;
        OnStateUpdate?.Invoke(_state);
        // After the last answer this index is past the end of the list, so ActivateQuestion
        // ignores it and the final question stays visible until the branch below decides the
        // round.
        ActivateQuestion(_state.lastPassedQuestion);

        if (_state.lastPassedQuestion >= _questions.Count)
        {

            // The win is checked only after every question is answered. For example, with three
            // questions answered true, false, true, correctQuestions is 2 and OnStageCompleted
            // fires one second later.
            if (CheckWin())
            {
                StartCoroutine(WaitForWin());
                return;
            }

            // A losing round clears both counters so the quiz starts over, and the cleared state
            // is announced a second time.
            _state.correctQuestions = 0;
            _state.lastPassedQuestion = 0;
            _fillImage.DOFillAmount(0, 0.5f);
            ActivateQuestion(_state.lastPassedQuestion);
            OnStateUpdate?.Invoke(_state);
            return;
        }
    }

    private void ActivateQuestion(int index)
    {
        // An index past the end leaves the current question visible instead of hiding all of them.
        if (index > _questions.Count - 1)
        {
            return;
        }

        foreach (var question in _questions)
        {
            question.gameObject.SetActive(false);
        }

        _questions[index].gameObject.SetActive(true);
    }

    /// <summary>
    /// Must run before any question is enabled, because each question's OnEnable coroutine calls
    /// PlayAnimation through this reference.
    /// </summary>
    public override void Init()
    {
        foreach (var question in _questions)
        {
            question.SetStage = this;
        }
    }

    public override IMgStageState GetDefaultState()
    {
        return new State { lastPassedQuestion = 0, correctQuestions = 0 };
    }

    public override void BeginStage(Action onComplete)
    {
        gameObject.SetActive(true);
        // Restores the bar and the visible question from the saved _state, so a resumed stage
        // continues at the same question.
        _fillImage.DOFillAmount(_state.correctQuestions * 0.5f, 0.5f);
        ActivateQuestion(_state.lastPassedQuestion);
        base.BeginStage(onComplete);
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        // Fills the bar at 0.34 per correct answer and shows the first question, without changing
        // _state.
        _fillImage.DOFillAmount(_state.correctQuestions * 0.34f, 0.5f);
        ActivateQuestion(0);
        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        gameObject.SetActive(false);
        base.EndStage(onComplete);
    }

    public override bool CheckWin()
    {
        return _state.correctQuestions >= 2;
    }

    public override IEnumerator Skip(bool isChained)
    {
        // Forcing both counters to 5 makes CheckWin pass. The bar fills over one second, then
        // OnStageCompleted is raised with no extra delay.
        _state.lastPassedQuestion = 5;
        _state.correctQuestions = 5;

        yield return _fillImage.DOFillAmount(1, 1).WaitForCompletion();

        if (CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
    }

    public override void UpdateState(State state)
    {
        _state = state;
    }

    private IEnumerator WaitForWin()
    {
        yield return new WaitForSeconds(1);
        OnStageCompleted?.Invoke();
    }

    public float PlayAnimation(string animationName, bool loop = false)
    {
        // Returns the animation length in seconds, or -1 when it cannot be played. Callers use the
        // value as a wait time.
        if (!SpineUtils.TryPlayAnimation(_setSkeletonAnimation, animationName, out var trackEntry, loop))
        {
            return -1;
        }

        return trackEntry.Animation.Duration;
    }
}
