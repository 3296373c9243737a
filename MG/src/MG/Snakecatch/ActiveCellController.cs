/*
 * A clickable board cell that can hold the figurine or be blocked. Each change plays an Animator
 * state, and the callback runs after that state's clip length. A click locks input, blocks the
 * cell unless it holds the figurine, then raises OnClick and unlocks. Init must run before use to
 * cache the Animator, collider, clips and the cell's starting type, which Reset restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Snakecatch
{
    public class ActiveCellController : CellController, IPointerClickHandler
    {
        [SerializeField] private string _enterFirurineAnimationName;
        [SerializeField] private string _exitFirurineAnimationName;
        [SerializeField] private string _blockCellAnimationName;
        [SerializeField] private List<AudioClip> _clickSounds;

        private Animator _animator;
        private AnimationClip[] _clips;
        private AnimationClip _current;

        /// <summary>
        /// The type the cell had at Init; Reset returns to it, except that a starting figurine
        /// becomes empty, since the controller places the figurine from its state.
        /// </summary>
        private cellType _startType;
        private Collider2D _collider;

        public event Action<ActiveCellController> OnClick;
        public void Init()
        {
            _animator = GetComponent<Animator>();
            _collider = GetComponent<Collider2D>();
            _startType = _type;
            _clips = _animator.runtimeAnimatorController.animationClips;
        }
  
        public void EnterFigurine(Action onComplete = null)
        {
            // The type changes before the animation starts, so win and lose checks see the
            // figurine as soon as this is called.
            _type = cellType.figurine;
            PlayAnimation(_enterFirurineAnimationName, onComplete);
        }
        public void ExitFigurine(Action onComplete = null)
        {
            _type = cellType.empty;
            PlayAnimation(_exitFirurineAnimationName, onComplete);
        }
        public void BlockCell(Action onComplete = null)
        {
            // A cell holding the figurine isn't blocked and its callback runs at once, so the
            // controller still receives OnClick and handles the click on the figurine.
            if (_type != cellType.figurine)
            {
                SetInput(false);

                if (_clickSounds.Count > 0)
                {
                    // Picks a random click sound; integer Random.Range excludes its upper bound,
                    // so indexes 0 to Count - 1 can come up.
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSounds[UnityEngine.Random.Range(0, _clickSounds.Count)], false, 1, 1);
                }

                PlayAnimation(_blockCellAnimationName, onComplete);
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        public void SetInput(bool input)
        {
            // The collider is null before Init or on cells without one, and then input is left
            // unchanged.
            if (_collider != null)
            {
                _collider.enabled = input;
            }
        }

        public void Reset()
        {
            SetInput(true);
            _type = _startType == cellType.figurine ? cellType.empty : _startType;
            // Rebind returns the Animator to its default pose, clearing the blocked or figurine
            // look.
            _animator.Rebind();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            LockController.Instance.Lock(this);
            BlockCell(() =>
            {
                OnClick?.Invoke(this);
                LockController.Instance.UnLock(this);
            });
        }

        private void PlayAnimation(string name, Action onComplete = null)
        {
            // The state name passed to Play is also used to find the clip, so the state and its
            // clip must share that name to get the length.
            _current = Array.Find(_clips, x => x.name == name);
            _animator.Play(name, 0, 0);
            // The callback waits for the clip's length in seconds, measured from this call.
            StartCoroutine(ExecuteAfterTime(_current.length, onComplete));
        }

        private IEnumerator ExecuteAfterTime(float time, Action onEnd)
        {
            yield return new WaitForSeconds(time);
            onEnd?.Invoke();
        }
    }
}
