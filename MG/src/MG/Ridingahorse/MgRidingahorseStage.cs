/*
 * Runs a riding stage. Init subscribes to the lane buttons, the start button, the road's final
 * event, the obstacle watcher and the helper buttons, then resets state. Start begins the road
 * scroll and collision checks, and picking a lane tweens the character to that lane's height. A
 * visible obstacle shows its helper button and, the first time, its dialogue. A hit costs a life
 * unless the helper was pushed, and no lives left raises OnStageFailed. Reaching the road's end,
 * or Skip, runs Win, which slides the character off to the right and raises OnStageCompleted.
 * Event animations play through either a Unity Animator or Spine.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;


namespace MG.Ridingahorse
{
    public class MgRidingahorseStage : AMgStageController<MgRidingahorseStage.State>
    {
        [SerializeField] private bool _isSpineAnimations;
        [SerializeField] private MgRidingahorseObstaclesWatcher _obstaclesWatcher;
        [SerializeField] private MgRidingahorseRoadView _roadView;
        [SerializeField] private ObstacleAdds[] _obstacleAdds;
        [SerializeField] private PointerEventsHandler _startButton;
        [SerializeField] private PointerEventsHandler[] _ways;
        [SerializeField] private Collider2D _characterCollider;
        [SerializeField] private Animator _characterAnimator;
        [SerializeField] private GameObject _characterAnimation;
        [SerializeField] private string _defaultCharacterAnimation;
        [SerializeField] private float _speed;
        [SerializeField] private int _lifesCount;
        [SerializeField] private EventView _failEvent;
        [SerializeField] private EventView[] _difficultObstacles;
        [SerializeField] private AudioClip _clickWaySound;
        [SerializeField] private AudioClip _startSound;
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Index into _ways of the lane the character is on; that lane's button stays hidden.
        /// </summary>
        int _currentWay = 1;
        private Transform _character;
        int _currentLifesCount = 0;
        bool _iconButtonPushed = false;
        float _fadeTime = 0.3f;
        bool _isWin;
        bool _isRiding;
        /// <summary>
        /// Index into _difficultObstacles, advanced by each non-ROCK hit.
        /// </summary>
        int _currentObstacle;
        int _staticCharacterFunction;


        public class State : IMgStageState
        {
        }
        [Serializable]
        public class EventView
        {
            public GameObject[] Animators;
            public string[] Functions;
            public AudioClip AudioClip;
            public bool IsChained;
            public string DefaultState;
        }
        [Serializable]
        public class ObstacleAdds
        {
            public MgRidingahorseDialogueWindow DialogueWindow;
            public MgRidingahorseIconButton Button;

            public bool DialogueWasShown;
            public OBSTACLESTYPE Type;
        }
        

        public override IMgStageState GetDefaultState() => new State();

        public override void UpdateState(State state)
        {
            _state = state;
            OnStateUpdate?.Invoke(_state);
        }

        public override void Init()
        {
            for (int i = 0; i < _ways.Length; i++)
            {
                // Each lambda needs its own copy of the index; capturing i would give every
                // handler the same final value.
                int wayIndex = i;
                _ways[i].OnMouseClick += (a) => { OnWayClick(wayIndex); };
            }
            _startButton.OnMouseClick += (a) => { OnStartClick(); };
            _roadView.OnFinal += Win;
            _obstaclesWatcher.OnIntersect += (a) => { OnIntersectObstacles(a); };
            _obstaclesWatcher.OnVisible += (a) => { OnObstacleInVision(a); };
            foreach (var addObstacle in _obstacleAdds)
            {
                addObstacle.Button.OnClick += (a) => { OnIconButtonPush(a); };
            }
            
            _character = _characterCollider.transform;
            
            ResetAll();
        }

        public override bool CheckWin() => _isWin;

        
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Order for showing: stop riding, show the start button, hide lanes, return to lane 1
            // and reset, then reset the road. After the road resets, obstacle animators go back to
            // their default states, the character fades in, and only then does onComplete run.
            if (isVisible)
            {
                StopRide();
                _startButton.GetComponent<CanvasGroup>().DOFade(1f, 0.3f);
                _startButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
                foreach (var way in _ways)
                {
                    way.gameObject.SetActive(false);
                }

                _currentWay = 1;
                ResetAll();
                if (!_isSpineAnimations)
                {
                    _characterAnimator.SetBool("IsIdle", true);
                }
                _roadView.ResetRoad(() =>
                {
                    for (var i = 0; i < _difficultObstacles.Length; i++)
                    {
                        var obstacle = _difficultObstacles[i];
                        for (var index = 0; index < obstacle.Animators.Length; index++)
                        {
                            var animator = obstacle.Animators[index];
                            // The character's own animator is left alone.
                            if (animator.TryGetComponent(out Animator anim) && _characterAnimator != null &&
                                animator != _characterAnimator.gameObject)
                            {
                                anim.Play(obstacle.DefaultState);
                            }

                        }
                    }

                    _character.GetComponent<CanvasGroup>().DOFade(1f, _fadeTime).OnComplete(() => { onComplete?.Invoke(); });
                });
            }
            else
                _character.GetComponent<CanvasGroup>().DOFade(0f, _fadeTime).OnComplete(() => { onComplete?.Invoke(); });
            
        }

        public override IEnumerator Skip(bool isChained)
        {
            if (!_isSpineAnimations)
            {
                _characterAnimator.SetBool("IsIdle", false);
            }
            StopRide();
            Win();
            yield return null;
        }

        private void StopRide()
        {
            // The guard stops the watcher and the road only while a ride is running.
            if (_isRiding)
            {
                _isRiding = false;
                _obstaclesWatcher.StopCheckInteractions();
                _roadView.StopRide();
            }
        }

        private void OnStartClick()
        {
            for (int i = 0; i < _ways.Length; i++)
            {
                // Every lane button except the current lane's is shown.
                if (_currentWay != i)
                {
                    _ways[i].gameObject.SetActive(true);
                }
            }

            _startButton.GetComponent<CanvasGroup>().DOFade(0f, 0.3f);
            _startButton.GetComponent<CanvasGroup>().blocksRaycasts = false;

            _roadView.StartRide(_speed);
            _obstaclesWatcher.StartCheckInteractions(_characterCollider);
            _isRiding = true;
            if (!_isSpineAnimations)
            {
                _characterAnimator.SetBool("IsIdle", false);
            }

            if (_startSound)
                AudioSystem.Instance.PlayEffectSound(_startSound, false);
        }

        private void OnWayClick(int id)
        {
            // Input stays locked while the character moves. The duration is distance / _speed, so
            // 200 units at speed 400 takes 0.5 s.
            LockController.Instance.Lock(this);
            // The previous lane's button is shown again before the new lane's button is hidden.
            _ways[_currentWay].gameObject.SetActive(true);
            _currentWay = id;
            var way = _ways[id];
            way.gameObject.SetActive(false);
            var newPosY = way.transform.position.y;
            var deltaDistance = Math.Abs(newPosY - _character.position.y);
            _character.DOMoveY(newPosY, deltaDistance / _speed).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
            });

            if (_clickWaySound)
                AudioSystem.Instance.PlayEffectSound(_clickWaySound, false);
        }
        

        private void Win()
        {
            LockController.Instance.Lock(this);
            _isWin = true;
            foreach (var way in _ways)
            {
                way.gameObject.SetActive(false);
            }

            // The target x is half the screen width plus the character's width. For a 1920 px
            // screen and a 100 px character that is 1060, reached in 1060 / _speed / 1.2 seconds.
            float width = Screen.width / 2 + _character.GetComponent<RectTransform>().rect.width;

           _character.DOMoveX(width, (width / _speed)/1.2f).OnComplete(() =>
           {
               LockController.Instance.UnLock(this);
               OnStageCompleted?.Invoke();
           });
        }

        private void ResetAll()
        {
            // Lives are refilled, helper buttons are hidden, dialogues are stopped, and the
            // character is snapped to the current lane's height.
            _currentLifesCount = _lifesCount;
            foreach (var button in _obstacleAdds)
            {
                button.DialogueWasShown = false;
                button.Button.SetActive(false);
                button.DialogueWindow.Stop();
            }

            _iconButtonPushed = false;
            _currentObstacle = 0;
            _character.position = new Vector2(_character.position.x, _ways[_currentWay].transform.position.y);
            _ways[_currentWay].gameObject.SetActive(false);
        }

        private void PlayEvent(EventView view)
        {
            if (view.AudioClip)
                AudioSystem.Instance.PlayEffectSound(view.AudioClip, false);
            // Chained events play one after another, each waiting its clip length. Otherwise all
            // start together, and completion fires after the last entry's length, not the longest
            // one.
            if (view.IsChained)
            {
                StartCoroutine(PlayAnimations(view));
                return;
            }

            for (int i = 0; i < view.Animators.Length; i++)
            {
                int index = i;
                // Functions needs at least as many entries as Animators.
                PlayAnimation(view.Animators[i], view.Functions[i], out var length, () =>
                {
                    // The lambda captures a per-iteration copy of the loop variable.
                    if (index >= view.Animators.Length - 1)
                        OnAnimationsComplete();
                });
            }
        }

        private void OnAnimationsComplete()
        {
            if (_isSpineAnimations)
            {
                // Returns the character's Spine track to the default animation, looping and
                // starting from its beginning.
                _characterAnimation.TryGetComponent(out Spine.Unity.IAnimationStateComponent anim);
                if(Utilities.SpineUtils.TryFindAnimation(anim, _defaultCharacterAnimation, out var trackAnim, _character.gameObject))
                {
                    var trackEntry = anim.AnimationState.SetAnimation(0, trackAnim, true);
                    trackEntry.TrackTime = trackEntry.AnimationStart;
                }
            }
        }
        
        IEnumerator PlayAnimations(EventView view)
        {
            for (int i = 0; i < view.Animators.Length; i++)
            {
                PlayAnimation(view.Animators[i], view.Functions[i], out var length);
                yield return new WaitForSeconds(length);
            }

            OnAnimationsComplete();
        }

        private void PlayAnimation(GameObject animatorGO, string func, out float length, Action onComplete = null)
        {
            if (animatorGO.TryGetComponent(out Animator animator))
            {
                animator.enabled = true;
                // The controller needs a clip whose name equals func. Its length is read from that
                // clip, and Play restarts it on layer 0 from the beginning.
                var anim = Array.Find(animator.runtimeAnimatorController.animationClips, (c) => c.name == func);
                length = anim.length;
                animator.Play(func, 0, 0);
            }
            else
            {
                if (animatorGO.TryGetComponent(out Spine.Unity.IAnimationStateComponent anim))
                {
                    if(Utilities.SpineUtils.TryFindAnimation(anim, func, out var trackAnim, animatorGO))
                    {
                        var trackEntry = anim.AnimationState.SetAnimation(0, trackAnim, false);
                        trackEntry.TrackTime = trackEntry.AnimationStart;
                        // For Spine, the reported length is the entry's AnimationEnd; when the
                        // animation isn't found, the length is 0.
                        length = trackEntry.AnimationEnd;
                    }
                    else
                    {
                        Log.Warning(Log.LogType.All, $"not found {func}in Spine Animation", animatorGO);
                        length = 0;
                    }
                }
                else
                {
                    Log.Warning(Log.LogType.All, $"not found unity animator or Spine on GameObject", animatorGO);
                    length = 0;
                }
            }

            if (onComplete != null)
            {
                var delay = length;
                // Completion is scheduled with a DOTween delayed call after length seconds.
                DOVirtual.DelayedCall(delay, () => onComplete());
            }
        }

        /// <summary>
        /// A ROCK hit always costs a life; any other type costs one only if its helper button was
        /// not pushed since the last obstacle.
        /// </summary>
        private void OnIntersectObstacles(OBSTACLESTYPE type)
        {
            if(type == OBSTACLESTYPE.ROCK)
            {
                _currentLifesCount--;
                PlayEvent(_failEvent);
            }
            else
            {
                // Single needs exactly one ObstacleAdds entry per obstacle type.
                _obstacleAdds.Single(x => x.Type == type).Button.SetActive(false);
                if (!_iconButtonPushed)
                {
                    _currentLifesCount--;
                    PlayEvent(_failEvent);
                }

                // One push of the helper covers only the next non-ROCK hit.
                _iconButtonPushed = false;

                _currentObstacle++;
            }

            // The check follows every hit, so each further hit at zero or fewer lives raises
            // OnStageFailed again.
            if(_currentLifesCount <= 0)
            {
                OnStageFailed?.Invoke();
            }
        }

        private void OnObstacleInVision(OBSTACLESTYPE type)
        {
            var addButton = _obstacleAdds.Single(x => x.Type == type);
            addButton.Button.SetActive(true);
            // The dialogue appears only the first time each type is seen after a reset; the button
            // appears every time.
            if (!addButton.DialogueWasShown)
            {
                addButton.DialogueWasShown = true;
                addButton.DialogueWindow.Show();
            }
        }

        private void OnIconButtonPush(OBSTACLESTYPE type)
        {
            // Each push replays the event for the current obstacle index.
            PlayEvent(_difficultObstacles[_currentObstacle]);
            _iconButtonPushed = true;
        }
    }
}
