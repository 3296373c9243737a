/*
 * Runs a branching dialogue quiz in which each dialogue offers answers, the chosen answer stays
 * while the others hide, and the next dialogue fades in. The state records the chosen index per
 * dialogue (-1 for none) and the current dialogue. After the last dialogue, the choices are
 * compared with _winAnswers, which ends either in completion or in hints on every wrong choice
 * plus a try-again button that raises OnStageFailed. Clicks pass through OnAnswerClick into
 * ProcessAnswerClick, which changes and publishes the state, and UpdateState rebuilds the view
 * from a state without animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Negotiations
{
    public class MgNegotiationsStage : AMgStageController<MgNegotiationsStage.State>
    {
        public class State : IMgStageState
        {
            public int[] Answers;
            public int CurDialogue;
        }

        [SerializeField] private MgNegotiationsDialogue[] _dialogues;

        /// <summary>
        /// Winning answer index per dialogue; CheckWin and ShowFailHints read Answers at each of
        /// its positions, so it needs one entry per dialogue.
        /// </summary>
        [SerializeField] private int[] _winAnswers;

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private Button _tryAgainBtn;
        private CanvasGroup _tryAgainBtnGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (MgNegotiationsDialogue dialogue in _dialogues)
            {
                dialogue.Initialize();
                foreach (MgNegotiationsAnswer answer in dialogue.answers)
                {
                    answer.OnClick += OnAnswerClick;
                }
            }
            
            _tryAgainBtnGroup = _tryAgainBtn.GetComponent<CanvasGroup>();
            _tryAgainBtn.onClick.AddListener(() => OnStageFailed?.Invoke());
        }

        public override IMgStageState GetDefaultState()
        {
            int[] answers = new int[_dialogues.Length];
            for (int i = 0; i < answers.Length; i++)
            {
                answers[i] = -1;
            }

            return new State { Answers = answers, CurDialogue = 0 };
        }

        /// <summary>
        /// Example with three dialogues, CurDialogue 1 and Answers [2, -1, -1]: dialogue 0 shows
        /// only answer 2 and ignores clicks, dialogue 1 shows all answers and is clickable, and
        /// dialogue 2 is transparent.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _dialogues.Length; i++)
            {
                MgNegotiationsDialogue dialogue = _dialogues[i];
                dialogue.SetVisible(i <= _state.CurDialogue, i == _state.CurDialogue, false);

                int answerIndex = _state.Answers[i];
                bool isAnswered = _state.Answers[i] != -1;
                for (int j = 0; j < dialogue.answers.Length; j++)
                {
                    MgNegotiationsAnswer answer = dialogue.answers[j];
                    answer.SetVisible(!isAnswered || answerIndex == j);

                    answer.SetHintVisible(false, false, false);
                }
            }

            _tryAgainBtnGroup.alpha = 0;
            _tryAgainBtnGroup.blocksRaycasts = false;
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _winAnswers.Length; i++)
            {
                if (_winAnswers[i] != _state.Answers[i])
                    return false;
            }

            return true;
        }


        /// <summary>
        /// If a restored state has every dialogue answered but wrongly, the fail hints and the
        /// try-again button are shown again.
        /// </summary>
        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            
            if (_state.CurDialogue == _winAnswers.Length && !CheckWin())
            {
                ShowFailHints();
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Fades out, then rebuilds the default state with the first winning answer preset so
        /// dialogue 0 shows only that answer, and fades back in. Each winning answer then goes
        /// through ProcessAnswerClick while its dialogue fades in unclickable. Because each call
        /// advances CurDialogue by one, iteration i answers dialogue i.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            LockController.Instance.Lock(this);
            yield return _canvasGroup.DOFade(0, 0.5f).WaitForCompletion();
            State state = GetDefaultState() as State;
            state.Answers[0] = _winAnswers[0];
            UpdateState(state);
            _canvasGroup.DOFade(1, 0.5f);

            for (int i = 0; i < _dialogues.Length; i++)
            {
                MgNegotiationsDialogue dialogue = _dialogues[i];
                int winIndex = _winAnswers[i];
                ProcessAnswerClick(dialogue.answers[winIndex]);

                yield return dialogue.SetVisible(true, false, true);
                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(1);
            LockController.Instance.UnLock(this);
            OnStageCompleted?.Invoke();
        }

        private void OnAnswerClick(MgNegotiationsAnswer selectedAnswer)
        {
            ProcessAnswerClick(selectedAnswer);
            // CurDialogue equals the number of dialogues answered, so reaching _winAnswers.Length
            // means the last one was just answered.
            if (_state.CurDialogue == _winAnswers.Length)
            {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    return;
                }

                ShowFailHints();
                return;
            }

            // The next dialogue, transparent until now, fades in and becomes clickable while input
            // stays locked.
            LockController.Instance.Lock(this);
            _dialogues[_state.CurDialogue].SetVisible(true, true, true).OnComplete(() => { LockController.Instance.UnLock(this); });
        }

        /// <summary>
        /// Stores the clicked answer's position within the current dialogue, advances CurDialogue
        /// and publishes the state. It then makes that dialogue unclickable and leaves only the
        /// chosen answer active.
        /// </summary>
        private void ProcessAnswerClick(MgNegotiationsAnswer selectedAnswer)
        {
            MgNegotiationsDialogue curDialogue = _dialogues[_state.CurDialogue];
            int answerIndex = Array.IndexOf(curDialogue.answers, selectedAnswer);
            _state.Answers[_state.CurDialogue] = answerIndex;
            _state.CurDialogue++;
            OnStateUpdate?.Invoke(_state);

            curDialogue.GetComponent<CanvasGroup>().blocksRaycasts = false;
            foreach (MgNegotiationsAnswer answer in curDialogue.answers)
            {
                answer.SetVisible(answer == selectedAnswer);
            }
        }

        /// <summary>
        /// Appends a hint fade for each dialogue whose answer differs from the winning one, so
        /// hints appear one after another, then fades in the try-again button. Input stays locked
        /// until the whole sequence ends.
        /// </summary>
        private void ShowFailHints()
        {
            LockController.Instance.Lock(this);
            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < _state.Answers.Length; i++)
            {
                int selectedAnswerIndex = _state.Answers[i];
                int winAnswerIndex = _winAnswers[i];
                if (selectedAnswerIndex != winAnswerIndex)
                {
                    MgNegotiationsAnswer selectedAnswer = _dialogues[i].answers[selectedAnswerIndex];
                    sequence.Append(selectedAnswer.SetHintVisible(true, false, true));
                }
            }

            _tryAgainBtnGroup.blocksRaycasts = true;
            sequence.Append(_tryAgainBtnGroup.DOFade(1, 0.5f));
            sequence.OnComplete(() => { LockController.Instance.UnLock(this); })
                .Play();
        }
    }
}
