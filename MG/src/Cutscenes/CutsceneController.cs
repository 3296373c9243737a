/*
 * Plays a cutscene as a list of stages, each with optional tasks, a picture, a voice clip and a
 * subtitle, for a set number of seconds. Show records the callback, hides the interface and fades
 * the canvas group in, and only after that fade does stage 0 start. Each stage starts a new
 * coroutine for the next one, so _coroutine always holds the latest handle. Either running past
 * the last stage or skipping leads to OnComplete, which fades out, resets the main camera,
 * restores the interface and then calls the callback. The static _currentCutscene lets
 * SkipCurrentCutscene reach whichever cutscene Show last started.
 */
using System;
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0414

namespace Cutscenes
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CutsceneController : MonoBehaviour
    {
        /// <summary>
        /// One step of the cutscene. Duration is the number of seconds PlayCutscene waits before
        /// starting the next stage, and the Picture cross-fades with the previous stage's picture.
        /// </summary>
        [Serializable]
        public class Stage
        {
            public CutsceneTasks Tasks;
            /// <summary>
            /// Compared against the empty string: "" blanks the incoming subtitle, and any other
            /// value is looked up in the Voiceovers table.
            /// </summary>
            public string SubtitleKey;
            public CanvasGroup Picture;
            public float Duration;
            public AudioClip Voice;
        }

        [SerializeField]
        private Stage[] _stages;

        [SerializeField]
        private Button _skipButton;

        [Header("Subtitles outputs")]
        [SerializeField]
        private TMP_Text _textOutput;
        /// <summary>
        /// Which output gets the new text depends on _isOddText. When it is false, new text goes to
        /// _textOutput2 and _textOutput fades out.
        /// </summary>
        [SerializeField]
        private TMP_Text _textOutput2;

        private Coroutine _coroutine;
        private bool _isOddText;
        private Action _onComplete;
        /// <summary>
        /// Set by Show and cleared at the start of OnComplete, so SkipCurrentCutscene acts only
        /// between those two points.
        /// </summary>
        private static CutsceneController _currentCutscene;

        /// <summary>
        /// Static so it can be called without a reference. It does nothing when no cutscene is
        /// current.
        /// </summary>
        [Button("Skip")]
        public static void SkipCurrentCutscene()
        {
            if (_currentCutscene != null)
                _currentCutscene.OnSkipClick();
        }

        /// <summary>
        /// The onComplete callback runs after the fade-out in OnComplete, whether playback ended or
        /// was skipped.
        /// </summary>
        public void Show(Action onComplete)
        {
            _currentCutscene = this;
            
            gameObject.SetActive(true);
            _onComplete = onComplete;
            
            // Removing the listener before adding it keeps a single listener when Show is called
            // more than once on the same controller.
            _skipButton.onClick.RemoveListener(OnSkipClick);
            _skipButton.onClick.AddListener(OnSkipClick);

            _textOutput.gameObject.SetActive(true);
            _textOutput2.gameObject.SetActive(true);
            // Both subtitle outputs start invisible, and PlayCutscene fades in the one holding the
            // new text.
            _textOutput.alpha = 0;
            _textOutput2.alpha = 0;

            // The state is saved before the interface is hidden, so OnComplete can bring it back
            // with RestoreState.
            InterfaceController.Instance.MemoryzeState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(false, "");
            
            // The lock is held during the 0.2 second fade-in. It is released in the fade's
            // completion callback just before stage 0 starts.
            LockController.Instance.Lock(this);

            GetComponent<CanvasGroup>().DOFade(1, 0.2f).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                _coroutine = StartCoroutine(PlayCutscene(0));
            });
        }

        /// <summary>
        /// Called separately from Show. It calls Load on each stage's task set and skips stages
        /// whose Tasks is null.
        /// </summary>
        public void LoadTasks()
        {
            foreach (Stage stage in _stages)
            {
                if (stage.Tasks != null)
                {
                    stage.Tasks.Load();
                }
            }
        }

        /// <summary>
        /// Plays stage id, waits its Duration, then starts a coroutine for id + 1. With three
        /// stages, stages 0, 1 and 2 play, and PlayCutscene(3) calls OnComplete.
        /// </summary>
        private IEnumerator PlayCutscene(int id)
        {
            if (id >= _stages.Length)
            {
                OnComplete();
                yield break;
            }

            Stage stage = _stages[id];

            // Tasks are started without waiting for them, so the stage's length depends only on
            // Duration.
            stage.Tasks?.ExecuteTasks();

            if (stage.Picture != null)
            {
                stage.Picture.DOFade(1, 0.2f);
            }

            // The previous stage's picture fades out as this one fades in. The last stage's
            // picture stays until the whole canvas fades out.
            if (id != 0 && _stages[id - 1].Picture != null)
            {
                _stages[id - 1].Picture.DOFade(0, 0.2f);
            }

            if (stage.Voice != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayVoice(stage.Voice, true);
            }

            TMP_Text inoutText = _isOddText ? _textOutput2 : _textOutput;
            TMP_Text inputText = _isOddText ? _textOutput : _textOutput2;
            
            if (stage.SubtitleKey != "")
            {
                inputText.text = LocalizationController.GetLocalizedString("Voiceovers", stage.SubtitleKey);
            }
            else
            {
                inputText.text = "";
            }
            
            inputText.DOFade(1f, 0.2f);
            inoutText.DOFade(0f, 0.2f);

            yield return new WaitForSeconds(stage.Duration);

            _coroutine = StartCoroutine(PlayCutscene(id + 1));
        }

        /// <summary>
        /// Stops the running stage and all voices, then calls SkipTasks on every stage's tasks,
        /// including stages not yet reached, before finishing.
        /// </summary>
        private void OnSkipClick()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            StaticInstance<AudioSystem>.Instance.StopAllVoices();

            foreach (Stage stage in _stages)
            {
                if (stage.Tasks != null)
                {
                    stage.Tasks.SkipTasks();
                }
            }

            OnComplete();
        }

        /// <summary>
        /// Clearing _currentCutscene first turns further static skip requests into no-ops during
        /// the fade-out.
        /// </summary>
        private void OnComplete()
        {
            _currentCutscene = null;

            LockController.Instance.Lock(this);

            GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
            {
                // After the 0.2 second fade-out, the main camera is put back at (0, 0, -100) with
                // orthographic size 384. The object is then hidden and the saved interface state
                // restored.
                Camera mainCamera = StaticInstance<CameraController>.Instance.Camera;
                mainCamera.transform.position = new Vector3(0, 0, -100);
                mainCamera.orthographicSize = 384;

                gameObject.SetActive(false);

                InterfaceController.Instance.RestoreState();

                // The caller's callback runs while the lock is still held, and the unlock follows
                // it.
                _onComplete?.Invoke();

                LockController.Instance.UnLock(this);
            });
        }
    }
}
