/*
 * Runs a lane-dodging stage in which the player advances along a track each frame. Obstacles are
 * drawn in a pseudo-perspective view from their distance ahead and their lane offset. The left and
 * right buttons slide the player one lane over a fixed time. BeginStage starts UpdateCoroutine
 * once the base begin calls back; the coroutine moves the field, refreshes the buttons and
 * minimap, checks for crashes, and raises failure on zero health or completion on a win or Skip.
 * Health, the pause flag, the action lock and the post-hit invulnerability flag are shared by the
 * coroutine, the button handlers and the reset, and UpdateField uses the objects Init
 * instantiates, so Init has to run before the loop starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MG.Base;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace MG.Applymakeup
{
    public class MgOntheboatStage : AMgStageController<MgOntheboatStage.State>
    {
        /// <summary>
        /// Saved progress for this stage; the flag is set on reaching the end of the field or by
        /// Skip, and CheckWin reads it.
        /// </summary>
        public class State : IMgStageState
        {
            public bool IsOntheboatStageCompleted;
        }
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = delegate{};

        /// <summary>
        /// Growth rate of the back root scale as the player advances: UpdateField sets it to 1 +
        /// height / 90 * this value, e.g. 1 + 10 / 90 * 1.07 ≈ 1.12 at height 10.
        /// </summary>
        [SerializeField] private float _backRootScaleMultiply = 1.07f;

        /// <summary>
        /// Background layer shifted horizontally against the player's lane; MoveMultiply scales its
        /// travel, so layers can move by different amounts.
        /// </summary>
        [Serializable]
        public class MovableBack
        {
            public GameObject BackGameObject;
            public float MoveMultiply = 1f;
        }

        [Header("Back")]
        [SerializeField] private GameObject _backRootGameObject;
        [SerializeField] MovableBack[] _movableBacks;

        /// <summary>
        /// Faded to full and back during a reset to hide the jump back to the start values.
        /// </summary>
        [SerializeField] private CanvasGroup _blackScreen;

        /// <summary>
        /// Entries set in the inspector are kept, Init appends generated side scenery after them,
        /// and then one object is created per entry.
        /// </summary>
        [SerializeField] private List<Barrier> _barriersList = new List<Barrier>();

        /// <summary>
        /// PosHeight is the distance along the track and PosWidth the lane coordinate, both in the
        /// same units as the player's position; GameGameObject and Images are filled at runtime by
        /// Init.
        /// </summary>
        [Serializable]
        public class Barrier
        {
            public GameObject BarrierPrefab;

            [NonSerialized]
            public GameObject GameGameObject;
            [NonSerialized]
            public Image[] Images;

            public float PosHeight;
            public float PosWidth;

            /// <summary>
            /// One clip is picked at random when the barrier turns from hidden to visible; an empty
            /// array plays nothing.
            /// </summary>
            public AudioClip[] _appearanceSound = new AudioClip[0];
        }

        /// <summary>
        /// Spacing along the track between generated scenery entries; smaller values create more
        /// objects.
        /// </summary>
        [SerializeField] private float _forestFrequency = 0.2f;
        
        [Header("Game Variables")]
        [SerializeField] private float _moveFrontSpeed = 1;
        [SerializeField] private float _timeForChangeLine = 1.0f;
        [SerializeField] private float _fieldHeight = 10;
        /// <summary>
        /// Number of lanes: the player moves between 0 and _fieldWidth - 1 in steps of one.
        /// </summary>
        [SerializeField] private int _fieldWidth = 3;
        /// <summary>
        /// Starting lane coordinate, also restored on reset; 1 is the middle of three lanes.
        /// </summary>
        [SerializeField] private float _startPlayerPositionWidth = 1;
        [SerializeField] private int _startPlayerHealth = 3;

        /// <summary>
        /// A scales the horizontal spread, B sets how much that spread widens lower on screen, C
        /// scales the vertical distance curve, and D shifts every barrier vertically after the
        /// spread is computed.
        /// </summary>
        [Header("Barriers Transform Variables")]
        [SerializeField] private float _barriersPositionA = 350;
        [SerializeField] private float _barriersPositionB = 400;
        [SerializeField] private float _barriersPositionC = 80;

        [Header("Barriers")]
        [SerializeField] private Transform _barriersRoot;
        [SerializeField] private GameObject[] _forestPrefabs;

        [Header("Buttons")]
        [SerializeField] private Button _buttonLeft;
        [SerializeField] private Button _buttonRight;

        [Header("Actions")]
        [SerializeField] private List<ActionStep> _actionStepsGoLeft;
        [SerializeField] private List<ActionStep> _actionStepsGoRight;
        [SerializeField] private List<ActionStep> _actionStepsOnCrash;

        [SerializeField] private float _barriersPositionD;

        /// <summary>
        /// Thresholds on the distance ahead: up to A a barrier is hidden, from A to B it fades in,
        /// from B to C it is opaque, from C to D it fades out, and from D onward it is hidden.
        /// </summary>
        [Header("Barriers Alpha Variables")]
        [SerializeField] private float _barriersAlphaA;
        [SerializeField] private float _barriersAlphaB = 1;
        [SerializeField] private float _barriersAlphaC = 9;
        [SerializeField] private float _barriersAlphaD = 13;

        [Header("Health indicator")]
        [SerializeField] List<Image> _healthIndicators; 
        [SerializeField] CanvasGroup _badHealthScreen;

        [Header("Minimap indicator")]
        [SerializeField] Image _wayFillIndicator;
        [SerializeField] Transform _wayPlayerMovableIndicator;
        [SerializeField] Vector2 _wayPlayerMovableIndicatorStartPosition;
        [SerializeField] Vector2 _wayPlayerMovableIndicatorFinishPosition;

        [Header("Sound")]
        [SerializeField] AudioClip _loopSound;
        [SerializeField] AudioClip[] _crashSound = new AudioClip[0];
        [SerializeField] AudioClip[] _turnSound = new AudioClip[0];
        [SerializeField] AudioClip _resetSound;
        
        /// <summary>
        /// Progress along the track and lane coordinate; the lane value changes smoothly in
        /// ChangeLine, so it is fractional during a slide.
        /// </summary>
        private float _currentPlayerPositionWidth;
        private float _currentPlayerPositionHeight;
        private int _currentPlayerHealth = 3;

        /// <summary>
        /// _isPause freezes the loop during a reset, _isLocked is held while turn or crash action
        /// steps run and delays the win, _isUncrashable is the two-second window after a hit, and
        /// isLoopSoundPlayingNow records whether the loop sound was started.
        /// </summary>
        private bool _isPause;
        private bool _isLocked;
        private bool _isUncrashable;
        private bool isLoopSoundPlayingNow;

        /// <summary>
        /// The update loop starts only after the base begin calls back, and before the caller's
        /// onComplete runs.
        /// </summary>
        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(() => {
                StartCoroutine(UpdateCoroutine());

                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.IsOntheboatStageCompleted;
        }

        /// <summary>
        /// Buttons are hidden before the base end so that no lane change can be pressed while the
        /// stage closes.
        /// </summary>
        public override void EndStage(Action onComplete)
        {
            _buttonLeft.gameObject.SetActive(false);
            _buttonRight.gameObject.SetActive(false);

            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State(){IsOntheboatStageCompleted = false};
        }

        /// <summary>
        /// Generates scenery from 0 up to _fieldHeight + 20, so objects exist beyond the finish
        /// line; with height 10 and spacing 0.2 that is about 150 entries.
        /// </summary>
        public override void Init()
        {
            float yPosition = 0;

            while (yPosition < _fieldHeight + 20)
            {
                Barrier newBarrier = new Barrier();
                newBarrier.BarrierPrefab = _forestPrefabs[UnityEngine.Random.Range(0,_forestPrefabs.Length)];
                newBarrier.PosHeight = yPosition;
                newBarrier.PosWidth = UnityEngine.Random.Range(-1.5f,1.5f);

                // Random offsets are pushed outside the lanes. With three lanes, 0.5 becomes 0.5 +
                // 2 + 0.8 = 3.3, and -0.5 or 0 becomes -1.3 or -0.8. Every generated entry
                // therefore lies at least 0.8 from lanes 0 to _fieldWidth - 1, outside the 0.3
                // window that IsCrash checks.
                if (newBarrier.PosWidth > 0)
                {
                    newBarrier.PosWidth += _fieldWidth-1 + 0.8f;
                }
                else
                {
                    newBarrier.PosWidth -= 0.8f;
                }

                _barriersList.Add(newBarrier);

                yPosition += _forestFrequency;
            }

            foreach(Barrier barrier in _barriersList)
            {
                // Each object starts far off-screen until UpdateField places it.
                barrier.GameGameObject = GameObject.Instantiate(barrier.BarrierPrefab, transform);
                barrier.GameGameObject.transform.SetParent(_barriersRoot);
                barrier.GameGameObject.transform.localPosition = new Vector3(9999,9999,0);
                // Each new object is moved to the front of the sibling order, so later entries
                // draw behind earlier ones and farther generated scenery sits under nearer
                // scenery.
                barrier.GameGameObject.transform.SetAsFirstSibling();

                // Child images are cached once so UpdateField can set their alpha every frame
                // without searching.
                barrier.Images = barrier.GameGameObject.GetComponentsInChildren<Image>();
            }

            // Listeners are added on every Init call, so a second call adds a second pair.
            _buttonLeft.gameObject.SetActive(true);
            _buttonLeft.onClick.AddListener(PressButtonLeft);
            _buttonRight.gameObject.SetActive(true);
            _buttonRight.onClick.AddListener(PressButtonRight);

            _currentPlayerPositionHeight = 0;
            _currentPlayerPositionWidth = _startPlayerPositionWidth; 
            _currentPlayerHealth = _startPlayerHealth;

            // Indicators and the bad-health overlay are set without animation to match full
            // health.
            UpdateHealthIndicators(false);
        }

        /// <summary>
        /// Only the visible call does work. It pauses the loop, stops effects and hides the
        /// buttons, then behind a 0.5 s fade to black restores start position and health.
        /// UpdateField, which also adds one frame of forward movement, and WayPointUpdate redraw
        /// the scene. After a 0.5 s fade back the loop resumes and onComplete runs. The hidden call
        /// only invokes onComplete.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                _isPause = true;

                StaticInstance<AudioSystem>.Instance.StopAllEffects();

                if (_resetSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_resetSound, false);
                }

                _buttonLeft.gameObject.SetActive(false);
                _buttonRight.gameObject.SetActive(false);

                _blackScreen.DOFade(1, 0.5f).onComplete = ()=>
                {
                    _currentPlayerPositionHeight = 0;
                    _currentPlayerPositionWidth = _startPlayerPositionWidth; 
                    _currentPlayerHealth = _startPlayerHealth;

                    UpdateHealthIndicators(false);

                    UpdateField();
                    WayPointUpdate();

                    _blackScreen.DOFade(0, 0.5f).onComplete = ()=>
                    {
                        _isPause = false;
                        UpdateButtons();

                        onComplete?.Invoke();
                    };
                };
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Marks the stage complete and reports the state; the running update loop then sees
        /// CheckWin true, raises OnStageCompleted and stops.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.IsOntheboatStageCompleted = true;
            OnStateUpdate?.Invoke(_state);

            yield return null;
        }

        /// <summary>
        /// Only the state object is replaced; the scene is not redrawn here.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
        }

        private IEnumerator UpdateCoroutine()
        {
            while(true)
            {
                if (!_isPause)
                { 
                    UpdateField();
                    UpdateButtons();
                    WayPointUpdate();

                    // A hit costs one health, blinks the lost indicator and opens a two-second
                    // window in which IsCrash is skipped; the timer callback closes the window.
                    if(!_isUncrashable && IsCrash())
                    {
                        _currentPlayerHealth--;
                        UpdateHealthIndicators(true);
                        _isUncrashable = true;

                        ProgramAnimationsManager.StartTimer(2, () =>  {_isUncrashable = false;});

                        PlayCrashEffects();
                    }

                    // At zero health the input lock is held for one second before OnStageFailed is
                    // raised.
                    if (IsStageLose())
                    {
                        LockController.Instance.Lock(this);
                        yield return new WaitForSeconds(1);
                        LockController.Instance.UnLock(this);

                        OnStageFailed?.Invoke();
                    }
                    else if (IsStageWin())
                    {
                        // A win needs the end of the field and no running turn or crash steps.
                        // Setting the flag here lets the CheckWin below end the loop in the same
                        // frame.
                        StaticInstance<AudioSystem>.Instance.StopAllEffects();
                        _state.IsOntheboatStageCompleted = true;
                        OnStateUpdate?.Invoke(_state);
                    }
                }

                // This runs only when the pause state and the sound flag agree, which means they
                // are out of step. At start both are false, so the flag becomes true and the loop
                // sound starts. A reset pauses with the flag true, so the flag is cleared; the
                // reset's StopAllEffects has already stopped the sound. On unpause the sound
                // starts again.
                if(_isPause == isLoopSoundPlayingNow)
                {
                    isLoopSoundPlayingNow = !_isPause;

                    if(isLoopSoundPlayingNow)
                    {
                        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_loopSound, true);
                    }
                }

                // Reached after a win above or after Skip; raising OnStageCompleted ends the loop.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    break;
                }

                yield return null;
            }

            yield return null;
        }

        private void UpdateField()
        {
            _currentPlayerPositionHeight +=  _moveFrontSpeed * Time.deltaTime ;
            
            foreach (Barrier barrier in _barriersList)
            {
                // Distance of the barrier ahead of the player; it is negative once the barrier has
                // been passed.
                float deltaY = barrier.PosHeight - _currentPlayerPositionHeight;
                float yPos;

                // Barriers ahead are compressed with a 0.7 power, e.g. deltaY 1 gives 80 and
                // deltaY 8 gives about 343 with C = 80. Passed barriers drop linearly at 200 per
                // unit, e.g. -0.5 gives -100.
                if (deltaY > 0)
                {
                    yPos = Mathf.Pow(deltaY, 0.7f) * _barriersPositionC;
                }
                else
                {
                    yPos = deltaY * 200f;
                }

                // -384 moves the origin down. xPos is computed before D is added, so D shifts
                // barriers without changing their spread.
                yPos -= 384f;

                // Lower barriers spread wider. At deltaY 1, yPos is 80 - 384 = -304, the factor is
                // 1 + 304 / 400 = 1.76, and a barrier one lane to the right lands at 350 * 1.76 =
                // 616.
                float xPos = (barrier.PosWidth - _currentPlayerPositionWidth) * _barriersPositionA * (1 - yPos/ _barriersPositionB);
                yPos += _barriersPositionD;

                float _scale = barrier.GameGameObject.transform.localScale.x;

                // Scale falls with distance: deltaY 2 gives atan(3) * 0.8 ≈ 1.0, deltaY 6 about
                // 0.63, and deltaY 60 about 0.08. Passed barriers keep their last scale.
                if (deltaY > 0)
                {
                    _scale = Mathf.Atan(3 / deltaY * 2) * 0.8f;
                }

                // With defaults 0, 1, 9 and 13, deltaY 11 gives 1 - 2 / 4 = 0.5 and deltaY 0.5
                // gives 0.5. Because the middle checks are strict, a deltaY exactly equal to B or
                // C falls to the last branch and gets 0.
                float alpha;

                if (deltaY >= _barriersAlphaD)
                {
                    alpha = 0f;
                }
                else if (deltaY > _barriersAlphaC && deltaY < _barriersAlphaD)
                {
                    alpha = 1 - (deltaY - _barriersAlphaC) / (_barriersAlphaD - _barriersAlphaC);
                }
                else if (deltaY > _barriersAlphaB && deltaY < _barriersAlphaC)
                {
                    alpha = 1;
                }
                else if (deltaY > _barriersAlphaA && deltaY < _barriersAlphaB)
                {
                    alpha = (deltaY - _barriersAlphaA) / (_barriersAlphaB - _barriersAlphaA);
                }
                else
                {
                    alpha = 0;
                }

                // The appearance sound plays only on the frame a hidden barrier becomes visible
                // again.
                if (alpha != 0)
                {
                    if(!barrier.GameGameObject.activeInHierarchy)
                    {
                        barrier.GameGameObject.SetActive(true);
                        if(barrier._appearanceSound.Length != 0)
                        {
                            StaticInstance<AudioSystem>.Instance.PlayEffectSound(barrier._appearanceSound[UnityEngine.Random.Range(0,barrier._appearanceSound.Length)], false);
                        }
                    }

                    foreach(Image img in barrier.Images)
                    {
                        var color = img.color;
                        color.a = alpha;
                        img.color = color;
                    }

                    barrier.GameGameObject.transform.localPosition = new Vector3(xPos, yPos,0);

                    barrier.GameGameObject.transform.localScale = new Vector3(_scale, _scale, 1);
                }
                else
                {
                    // Deactivating here lets the next reappearance play the sound again.
                    barrier.GameGameObject.SetActive(false);
                }
            }

            foreach (MovableBack movableBack in _movableBacks)
            {
                Vector3 newPos = movableBack.BackGameObject.transform.localPosition;
                // With three lanes and MoveMultiply 1, lane 0 puts the layer at 150, lane 1 at 0
                // and lane 2 at -150.
                newPos.x = 150 - _currentPlayerPositionWidth / (_fieldWidth - 1) * 300 * movableBack.MoveMultiply;

                movableBack.BackGameObject.transform.localPosition = newPos;
            }

            float x = _currentPlayerPositionHeight;
            float x0 = 0;
            float x1 = 90;

            // This reduces to height / 90, e.g. 0 at the start and about 0.11 at height 10.
            float scaleFactor = 1 - (x1 - x)/(x1-x0);

            _backRootGameObject.transform.localScale = new Vector3(1 + scaleFactor * _backRootScaleMultiply, 1 + scaleFactor * _backRootScaleMultiply, 1);
        }

        /// <summary>
        /// Runs every frame, so during a slide from lane 1 to lane 0 the left button stays shown
        /// until the value reaches 0.
        /// </summary>
        private void UpdateButtons()
        {
            if (_currentPlayerPositionWidth <= 0)
            {
                _buttonLeft.gameObject.SetActive(false);
            } else
            {
                _buttonLeft.gameObject.SetActive(true);
            }

            if (_currentPlayerPositionWidth >= _fieldWidth - 1)
            {
                _buttonRight.gameObject.SetActive(false);
            } else
            {
                _buttonRight.gameObject.SetActive(true);
            }
        }

        private void WayPointUpdate()
        {
            // Fraction of the track done, e.g. 5 of 10 gives half fill and puts the marker midway
            // between the start and finish positions.
            float wayPart = _currentPlayerPositionHeight / _fieldHeight;

            _wayFillIndicator.fillAmount = wayPart;
            _wayPlayerMovableIndicator.localPosition = _wayPlayerMovableIndicatorStartPosition + (_wayPlayerMovableIndicatorFinishPosition - _wayPlayerMovableIndicatorStartPosition) * wayPart;
        }

        private void UpdateHealthIndicators(bool isWithAnim)
        {
            float timeAnim = 1.8f;

            // Indicator i is lit while health exceeds i, so health 2 with three indicators lights
            // the first two.
            for (int i = 0; i < _healthIndicators.Count;i++)
            {
                float targetImageValue = 0;
                if(_currentPlayerHealth > i)
                {
                    targetImageValue = 1;
                }

                // Only indicators whose alpha differs are changed, so a hit animates just the one
                // that was lost.
                if (_healthIndicators[i].color.a != targetImageValue)
                {
                    if(isWithAnim)
                    {
                        if (targetImageValue == 0)
                        {
                           Blink(_healthIndicators[i],false,timeAnim);
                        }
                        else
                        {
                           Blink(_healthIndicators[i],true,timeAnim); 
                        }
                    }
                    else
                    {
                        // Running tweens are killed first so an unfinished blink cannot overwrite
                        // the instant value.
                        _healthIndicators[i].DOKill();
                        Color color = _healthIndicators[i].color;

                        color.a = targetImageValue;

                        _healthIndicators[i].color = color;
                    }
                    
                }
            }

            // Overlay alpha for health 3, 2, 1 and 0 is 0, 0.33, 0.67 and 1; the animated fade
            // takes 1.8 / 9 = 0.2 s.
            float alpha = (3-_currentPlayerHealth)/3f;

            if(isWithAnim)
            {
                _badHealthScreen.DOFade(alpha,timeAnim / 9);
            }
            else
            {
                _badHealthScreen.alpha = alpha;
            }
        }

        /// <summary>
        /// Five fades of timeAnim / 5 each (0.36 s for 1.8) alternate and end on the requested
        /// state: visible runs 1, 0, 1, 0, 1 and hidden runs 0, 1, 0, 1, 0.
        /// </summary>
        private void Blink(Image image, bool visible, float timeAnim)
        {
            float finalVisibleValue = 0;
            float finalInvsibleValue = 1;

            if (!visible)
            {
                finalVisibleValue = 1;
                finalInvsibleValue = 0;
            }

            image.DOFade(finalInvsibleValue, timeAnim / 5).onComplete = () => {
                image.DOFade(finalVisibleValue, timeAnim / 5).onComplete = () => {
                    image.DOFade(finalInvsibleValue, timeAnim / 5).onComplete = () => {
                        image.DOFade(finalVisibleValue, timeAnim / 5).onComplete = () => {
                            image.DOFade(finalInvsibleValue, timeAnim / 5);
                        };
                    };
                };
            };
        }

        /// <summary>
        /// A crash is any barrier within 0.3 of the lane value and between 0 and 2 ahead. For a
        /// player at lane 1, a barrier at 1.2 and 1.5 ahead hits, while one at 1.4, or at 2.5
        /// ahead, does not. Every barrier is scanned.
        /// </summary>
        private bool IsCrash()
        {
            bool isCrash = false;

            foreach (Barrier barrier in _barriersList)
            {
                if (_currentPlayerPositionWidth > barrier.PosWidth - 0.3f && _currentPlayerPositionWidth < barrier.PosWidth + 0.3f)
                {
                    float deltaHeight = barrier.PosHeight - _currentPlayerPositionHeight;

                    if (deltaHeight > 0 && deltaHeight < 2)
                    {
                        isCrash = true;
                    }
                }
            }

            return isCrash;
        }

        /// <summary>
        /// The lock keeps a win from being taken while turn or crash action steps are still
        /// running.
        /// </summary>
        private bool IsStageWin()
        {
            return _currentPlayerPositionHeight >= _fieldHeight && !_isLocked;
        }

        private bool IsStageLose()
        {
            return _currentPlayerHealth <= 0;
        }

        /// <summary>
        /// Slides one lane left from the current value, even if that value is mid-slide.
        /// </summary>
        public void PressButtonLeft()
        {
            StartCoroutine(ChangeLine(_currentPlayerPositionWidth, _currentPlayerPositionWidth- 1, _timeForChangeLine));

            // Held until the left action steps call back.
            _isLocked = true;
            Executor.Execute(_actionStepsGoLeft, gameObject, () => { _isLocked = false; });

            if(_turnSound.Length != 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_turnSound[UnityEngine.Random.Range(0,_turnSound.Length)], false);
            }
        }

        public void PressButtonRight()
        {
            StartCoroutine(ChangeLine(_currentPlayerPositionWidth, _currentPlayerPositionWidth + 1, _timeForChangeLine));

            _isLocked = true;
            Executor.Execute(_actionStepsGoRight, gameObject, () => { _isLocked = false; ; });

            if(_turnSound.Length != 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_turnSound[UnityEngine.Random.Range(0,_turnSound.Length)], false);
            }
        }

        /// <summary>
        /// Holds _isLocked until the crash action steps finish and plays a random crash clip if any
        /// are set.
        /// </summary>
        public void PlayCrashEffects()
        {
            _isLocked = true;
            Executor.Execute(_actionStepsOnCrash, gameObject, () => { _isLocked = false; ; });

            if(_crashSound.Length != 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_crashSound[UnityEngine.Random.Range(0,_crashSound.Length)], false);
            }
        }

        /// <summary>
        /// Holds the input lock for the slide and moves at a constant speed. From 1 to 0 over 1 s
        /// the speed is -1 per second.
        /// </summary>
        private IEnumerator ChangeLine(float startValue, float endValue, float time)
        {
            LockController.Instance.Lock(this);

            _currentPlayerPositionWidth = startValue;

            var changeSpeed = (endValue - startValue)/time;

            while (time > 0)
            {
                _currentPlayerPositionWidth += Time.deltaTime * changeSpeed;
                time -= Time.deltaTime;

                yield return null;
            }

            // The last frame can overshoot, e.g. to -0.01, so the value snaps to the exact lane.
            _currentPlayerPositionWidth = endValue;
            LockController.Instance.UnLock(this);
        }
    }
}
