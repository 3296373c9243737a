/*
 * Runs one lap made of two concentric rings that spin in opposite directions. The stage calls Init
 * once to build item records from the ring children, then StartPlayingLap or LoadLapAsFinished to
 * show the lap. A click on an outer item is judged by how closely the two rings' angles line up. A
 * match fades the item out and reports it through SetItemFound; a miss flashes a wrong overlay and
 * asks the stage for ResetLap, which calls UpdateState here. LockController locks are held during
 * the fades, and the rotation tweens are found again by their string ids.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Battlewithghostsneararch
{
    public class MgBattlewithghostsneararchLap : MonoBehaviour
    {
        public List<MgBattlewithghostsneararchItem> Items => _items;

        [SerializeField] private Transform _innerCircle;
        [SerializeField] private Transform _outerCircle;

        [SerializeField] private List<ActionStep> _lapWinSteps;
        [SerializeField] private List<ActionStep> _lapResetSteps;

        [SerializeField] private MgProgressBar _progressBar;

        private MgBattlewithghostsneararchStage _mgManager;
        private List<MgBattlewithghostsneararchItem> _items;
        private float _fullCircleTime;
        private float _possibleGap;
        private float _tweenDuration;
        private CanvasGroup _canvasGroup;
        private int _progressValue;
        private bool _isRotating;
        private int _rotationDirection;
        private AudioClip _correctClickAudio;
        private AudioClip _wrongClickAudio;

        public void Init(float fullCircleTime, float possibleGap, float tweenDuration, int rotationDirection, MgBattlewithghostsneararchStage mgManager,
            AudioClip correctClickAudio, AudioClip wrongClickAudio)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _fullCircleTime = fullCircleTime;
            _possibleGap = possibleGap;
            _tweenDuration = tweenDuration;
            _rotationDirection = rotationDirection;

            _mgManager = mgManager;

            _correctClickAudio = correctClickAudio;
            _wrongClickAudio = wrongClickAudio;

            _items = new List<MgBattlewithghostsneararchItem>();
            // Items pair by child index: outer child i must have an overlay at child index 1 and
            // inner child i a first child, so both rings need matching child counts and order.
            for (int i = 0; i < _outerCircle.childCount; i++)
            {
                MgBattlewithghostsneararchItem item = new()
                {
                    ItemToClick = _outerCircle.GetChild(i).GetComponent<Image>(),
                    WrongItemAdd = _outerCircle.GetChild(i).GetChild(1).GetComponent<Image>(),
                    CorrectPairAdd = _innerCircle.GetChild(i).GetChild(0).GetComponent<Image>()
                };

                // Overlays are made active but fully transparent, so later DOFade calls alone
                // decide what shows.
                item.WrongItemAdd.gameObject.SetActive(true);
                item.WrongItemAdd.color = new Color(1f, 1f, 1f, 0f);

                item.CorrectPairAdd.gameObject.SetActive(true);
                item.CorrectPairAdd.color = new Color(1f, 1f, 1f, 0f);

                _items.Add(item);
            }

            if (_progressBar != null)
            {
                _progressBar.Init(_items.Count, _tweenDuration);
            }
        }

        /// <summary>
        /// A state entry of 1 marks a found item and anything else an open one; progress is
        /// recounted from scratch. For example, {1,0,1} hides items 0 and 2, shows their inner
        /// pairs and sets progress to 2. The array must not be longer than the item list.
        /// </summary>
        public void UpdateState(int[] state)
        {
            _progressValue = 0;
            for (int i = 0; i < state.Length; i++)
            {
                if (state[i] == 1)
                {
                    _items[i].ItemToClick.gameObject.SetActive(false);
                    _items[i].CorrectPairAdd.color = new Color(1f, 1f, 1f, 1f);
                    _progressValue++;
                }
                else
                {
                    _items[i].ItemToClick.gameObject.SetActive(true);
                    _items[i].ItemToClick.color = new Color(1f, 1f, 1f, 1f);
                    _items[i].CorrectPairAdd.color = new Color(1f, 1f, 1f, 0f);
                }
            }

            if (_progressBar != null)
            {
                _progressBar.SetProgress(_progressValue);
            }
        }

        private void SetRandomStartAngle()
        {
            _innerCircle.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));
            _outerCircle.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));
        }

        public void StartPlayingLap(int[] state, bool animateAlpha)
        {
            UpdateState(state);
            SetRandomStartAngle();

            // The faded entry locks input until the canvas reaches full alpha; the plain path
            // shows the lap at once.
            if (animateAlpha)
            {
                LockController.Instance.Lock(this);
                _canvasGroup.alpha = 0f;
                gameObject.SetActive(true);
                _canvasGroup.DOFade(1f, _tweenDuration).OnComplete(() => { LockController.Instance.UnLock(this); });
            }
            else
            {
                _canvasGroup.alpha = 1f;
                gameObject.SetActive(true);
            }

            StartRotation();
        }

        private void StartRotation()
        {
            // Guard keeps a second call from stacking another pair of endless tweens on the rings.
            if (_isRotating) return;
            
            // Each ring turns a full 360 degrees per _fullCircleTime, the two in opposite
            // directions, looping forever with linear ease; the ids let StopRotation kill them by
            // name.
            _innerCircle.DOLocalRotate(new Vector3(0, 0, _innerCircle.localEulerAngles.z + 360 * _rotationDirection), _fullCircleTime, RotateMode.FastBeyond360)
                .SetLoops(-1)
                .SetEase(Ease.Linear)
                .SetId("inner");
            _outerCircle.DOLocalRotate(new Vector3(0, 0, _outerCircle.localEulerAngles.z - 360 * _rotationDirection), _fullCircleTime, RotateMode.FastBeyond360)
                .SetLoops(-1)
                .SetEase(Ease.Linear)
                .SetId("outer");

            _isRotating = true;
        }

        public void PlayWinSteps(Action onComplete = null)
        {
            Executor.Execute(_lapWinSteps, onComplete: onComplete);
        }

        public void LoadResetSteps()
        {
            Executor.Load(_lapResetSteps);
        }

        public void ResetProgressBar()
        {
            if (_progressBar != null)
            {
                _progressBar.SetProgress(0);
            }
        }

        public void StopRotation()
        {
            if (!_isRotating) return;
            
            DOTween.Kill("inner");
            DOTween.Kill("outer");

            _isRotating = false;
        }

        public void OnItemClick(Image clickedItem)
        {
            int clickedIndex = _items.FindIndex(i => i.ItemToClick == clickedItem);

            // DeltaAngle yields the shortest signed difference, so wrap-around is handled: inner
            // 355 and outer 3 differ by 8, which passes a 10 degree gap. The check compares the
            // rings as a whole, not the clicked item's position.
            if (Mathf.Abs(Mathf.DeltaAngle(_innerCircle.localEulerAngles.z, _outerCircle.localEulerAngles.z)) > _possibleGap)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongClickAudio);
                WrongPairFound(clickedIndex);
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctClickAudio);
                CorrectPairFound(clickedIndex);
                // Progress rises right away, before the fade ends, with the bar animating.
                _progressValue++;
                
                if (_progressBar != null)
                {
                    _progressBar.SetProgress(_progressValue, true);
                }
            }
        }

        private void CorrectPairFound(int itemIndex)
        {
            // The lock is released only in the fade's completion, after the stage has recorded the
            // item, which may end the lap.
            LockController.Instance.Lock(this);
            _items[itemIndex].CorrectPairAdd.DOFade(1f, _tweenDuration);
            _items[itemIndex].ItemToClick.DOFade(0, _tweenDuration)
                .OnComplete(() =>
                {
                    _items[itemIndex].ItemToClick.gameObject.SetActive(false);
                    _mgManager.SetItemFound(itemIndex);
                    LockController.Instance.UnLock(this);
                });
        }

        private void WrongPairFound(int itemIndex)
        {
            LockController.Instance.Lock(this);
            // The wrong overlay fades in and back out before the lap is reset, so the player sees
            // the miss first.
            _items[itemIndex].WrongItemAdd.DOFade(1f, _tweenDuration)
                .OnComplete(() =>
                {
                    _items[itemIndex].WrongItemAdd.DOFade(0, _tweenDuration)
                        .OnComplete(() =>
                        {
                            _mgManager.ResetLap();
                            LockController.Instance.UnLock(this);
                        });
                });
        }

        /// <summary>
        /// Shows a lap already passed: every item is marked found, and its win steps are loaded
        /// through Executor.Load instead of run with Execute.
        /// </summary>
        public void LoadLapAsFinished()
        {
            int[] allFinished = new int[_items.Count];
            for (int i = 0; i < allFinished.Length; i++)
            {
                allFinished[i] = 1;
            }

            UpdateState(allFinished);
            gameObject.SetActive(true);
            Executor.Load(_lapWinSteps);
        }

        /// <summary>
        /// Disabling the object kills its rotation tweens and clears the flag so a later
        /// StartRotation can start fresh.
        /// </summary>
        private void OnDisable()
        {
            StopRotation();
        }
    }
}
