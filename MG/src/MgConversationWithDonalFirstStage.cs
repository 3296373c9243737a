/*
 * Runs a question-picking round game in which, each round, one random question button is marked
 * joy and the rest grief. The button texts are refilled from pools of unused localization keys. A
 * press calls OnQuestionSelected, which records the key's index in the saved State, fills the
 * matching indicator and reports the state. Filling every grief bar fails the stage and refills
 * the pools after a second, and reaching the joy bar count completes it. Otherwise ChangeQuestions
 * fades the buttons out, relabels them and fades them back in, with all buttons locked meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;
using Utilities;


public class MgConversationWithDonalFirstStage : AMgStageController<MgConversationWithDonalFirstStage.State>
{
    [SerializeField] private MgConversationWithDonalIndicator _griefIndicator;
    [SerializeField] private MgConversationWithDonalIndicator _joyIndicator;
    [SerializeField] private Spine.Unity.SkeletonAnimation _setSkeletonAnimation;
    [SerializeField] private string _staticAnimation;
    [SerializeField] private CanvasGroup _setCanvasGroup;
    [SerializeField] private List<MgConversationWithDonalQuestion>  _setQuestions;
    /// <summary>
    /// Localization keys. Saved state stores indexes into these full lists, so their order must
    /// stay stable between saves.
    /// </summary>
    [SerializeField] private List<string> _joyQuestions;
    [SerializeField] private List<string> _griefQuestions;
    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed;

    /// <summary>
    /// Working pools: the full lists minus keys already chosen. They are rebuilt in BeginStage and
    /// on fail or reset.
    /// </summary>
    [SerializeField] private List<string> _updatedJoyQuestions = new();
    [SerializeField] private List<string> _updatedGriefQuestions = new();
    /// <summary>
    /// Indexes into _joyQuestions and _griefQuestions that the player has already picked.
    /// </summary>
    public class State : IMgStageState
    {
        public List<int> selectedJoyQuestions;
        public List<int> selectedGriefQuestions;
    }

    /// <summary>
    /// Gives each button its back-reference, which OnPointerDown needs to reach this stage.
    /// </summary>
    public override void Init()
    {
        foreach (var question in _setQuestions)
        {
            question.SetStage = this;
        }
    }

    public override IMgStageState GetDefaultState()
    {
        return new State
        {
            selectedJoyQuestions = new List<int>(),
            selectedGriefQuestions = new List<int>()
        };
    }
    
    /// <summary>
    /// Restores indicators and pools from the saved state. For example, saved joy indexes 0 and 2
    /// with keys A, B and C leave only B in the joy pool.
    /// </summary>
    public override void BeginStage(Action onComplete)
    {
        _joyIndicator.FillTill(_state.selectedJoyQuestions.Count);
        _griefIndicator.FillTill(_state.selectedGriefQuestions.Count);
        
        _updatedJoyQuestions = new List<string>(_joyQuestions);
        _updatedGriefQuestions = new List<string>(_griefQuestions);
        foreach (int index in _state.selectedJoyQuestions)
        {
            _updatedJoyQuestions.Remove(_joyQuestions[index]); 
        }
        
        foreach (int index in _state.selectedGriefQuestions)
        {
            _updatedGriefQuestions.Remove(_griefQuestions[index]);
        }
        
        base.BeginStage(onComplete);
    }

    /// <summary>
    /// Clears indicators and pools and starts a new round. onComplete fires at once, before the 1.5
    /// s fade finishes.
    /// </summary>
    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _joyIndicator.Reset();
        _griefIndicator.Reset();
        LockQuestions(false);
        _updatedJoyQuestions = new List<string>(_joyQuestions);
        _updatedGriefQuestions = new List<string>(_griefQuestions);
        
        ChangeQuestions();
        

        onComplete?.Invoke();
    }

    public override void EndStage(Action onComplete)
    {
        foreach (MgConversationWithDonalQuestion question in _setQuestions)
        {
            question.IsLocked = true;
        }
        
        base.EndStage(onComplete);
    }

    /// <summary>
    /// Won once the joy picks reach the number of joy bars.
    /// </summary>
    public override bool CheckWin()
    {
        return _state.selectedJoyQuestions.Count >= _joyIndicator.IndicatorBars.Count;
        
    }
    
    /// <summary>
    /// Fills the joy indicator, locks the buttons and records every joy key as picked, then reports
    /// completion after one second.
    /// </summary>
    public override IEnumerator Skip(bool isChained)
    {
        _joyIndicator.FillTill(_joyIndicator.IndicatorBars.Count);
        foreach (MgConversationWithDonalQuestion question in _setQuestions)
        {
            question.IsLocked = true;
        }

        _state.selectedJoyQuestions = new List<int>();
        for (int i = 0; i < _joyQuestions.Count; i++)
        {
            _state.selectedJoyQuestions.Add(i);
        }

        yield return new WaitForSeconds(1);
        OnStageCompleted?.Invoke();
    }
    
    public override void UpdateState(State state)
    {
        _state = state;
    }

    /// <summary>
    /// Lipsync plays only when a voice clip is set and the animation name is not empty.
    /// </summary>
    public void OnQuestionSelected(MgConversationWithDonalQuestion selectedQuestion, bool isJoy, AudioClip setVoice, string animationName)
    {
        if (setVoice != null && animationName != "")
        {
            StartCoroutine(SpineUtils.PlayLipsyncRoutine(_setSkeletonAnimation, animationName, _staticAnimation, setVoice));
        }
        
        if (isJoy)
        {
            // Pool removal uses the full-list key at QuestionIndex, which ChangeQuestions set when
            // it labelled this button.
            _state.selectedJoyQuestions.Add(selectedQuestion.QuestionIndex);
            _updatedJoyQuestions.Remove(_joyQuestions[selectedQuestion.QuestionIndex]);
            _joyIndicator.FillTill(_state.selectedJoyQuestions.Count);
        }
        else
        {
            _state.selectedGriefQuestions.Add(selectedQuestion.QuestionIndex);
            _updatedGriefQuestions.Remove(_griefQuestions[selectedQuestion.QuestionIndex]);
            _griefIndicator.FillTill(_state.selectedGriefQuestions.Count);
        }
        
        OnStateUpdate?.Invoke(_state);

        // Fail is checked before win. The grief count must equal the bar count exactly, and each
        // press adds one.
        if (_state.selectedGriefQuestions.Count == _griefIndicator.IndicatorBars.Count)
        {
            StartCoroutine(FailRoutine());
        }
        else if(CheckWin())
        {
            OnStageCompleted?.Invoke();
        }
        else
        {
            ChangeQuestions();
        }
    }

    /// <summary>
    /// Locks first, because the IsJoy flags change immediately while the old texts stay visible
    /// until the fade-out ends.
    /// </summary>
    private void ChangeQuestions()
    {
        LockQuestions(true);
        foreach (MgConversationWithDonalQuestion question in _setQuestions)
        {
            question.IsJoy = false;
        }
        
        MgConversationWithDonalQuestion joyQuestion = _setQuestions.GetRandomElement();
        joyQuestion.IsJoy = true;
        
        _setCanvasGroup.DOFade(0, 0.5f)
            .OnComplete(() =>
            {
                // Random.Range with int bounds excludes the upper bound, so any pool entry can be
                // drawn.
                string gottenRandomJoyQuestion = _updatedJoyQuestions[UnityEngine.Random.Range(0, _updatedJoyQuestions.Count)];
                joyQuestion.TextField.text = LocalizationController.GetLocalizedString("Mg_info", gottenRandomJoyQuestion);
                // Stores the index in the full list, so the saved value stays valid after the pool
                // shrinks.
                joyQuestion.QuestionIndex = _joyQuestions.IndexOf(gottenRandomJoyQuestion);
                List<string> gottenRandomGriefQuestions = new List<string>();
                
                foreach (MgConversationWithDonalQuestion question in _setQuestions)
                {
                    if (question != joyQuestion)
                    {
                        // Keys already given out this round are passed in as exclusions, and each
                        // new one is added after use.
                        string gottenRandomGriefQuestion = _updatedGriefQuestions.GetRandomElementExcept(gottenRandomGriefQuestions);
                        question.QuestionIndex = _griefQuestions.IndexOf(gottenRandomGriefQuestion);
                        question.TextField.text = LocalizationController.GetLocalizedString("Mg_info", gottenRandomGriefQuestion);
                        gottenRandomGriefQuestions.Add(gottenRandomGriefQuestion);
                    }
                }
                
                // Buttons unlock only after the fade back in, so the whole change blocks presses
                // for about 1.5 s.
                _setCanvasGroup.DOFade(1, 1f)
                    .OnComplete(() =>
                    {
                        LockQuestions(false);
                    });
            });
    }

    /// <summary>
    /// Keeps the buttons locked for a second, refills both pools, starts a new round and then
    /// raises OnStageFailed.
    /// </summary>
    private IEnumerator FailRoutine()
    {
        LockQuestions(true);
        
        yield return new WaitForSeconds(1);
        
        _updatedJoyQuestions = new List<string>(_joyQuestions);
        _updatedGriefQuestions = new List<string>(_griefQuestions);
        
        ChangeQuestions();
        
        OnStageFailed?.Invoke();

    }

    private void LockQuestions(bool state)
    {
        foreach (MgConversationWithDonalQuestion question in _setQuestions)
        {
            question.IsLocked = state;
        }
    }
}
