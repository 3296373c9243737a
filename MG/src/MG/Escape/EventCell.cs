/*
 * A board cell that can be triggered. Trap cells play their named animation with a sound and call
 * back after the clip's length; any other cell calls back at once, because it never gets an
 * animator.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MG.Escape
{
    public class EventCell : MonoBehaviour
    {
        [SerializeField] private CellType _type;
        [SerializeField] private string _animationName;
        [SerializeField] private SpriteRenderer _sprite;
        private Animator _animator;
        [SerializeField] private AudioClip _triggerSound;

        public CellType Type
        {
            get => _type;
            set => _type = value;
        }

        private void Start()
        {
            if (_type == CellType.trap)
            {
                // The animator stays disabled until the cell is triggered.
                _animator = GetComponent<Animator>();
                _animator.enabled = false;
            }
        }

        public void PlayAnimation(Action onComplete)
        {
            if (_animator != null)
            {
                _animator.enabled = true;
                // The clip is found by name so its length can time the callback; _animationName
                // must match a clip in the controller.
                var animationLength = Array.Find(_animator.runtimeAnimatorController.animationClips,
                    x => x.name == _animationName).length;

                //code for playing animation
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_triggerSound, false, 1f, 1f);
                _animator.Play(_animationName, 0, 0);
                StartCoroutine(DoAfterTime(animationLength,onComplete));
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public void SetInteracted()
        {
            if (_sprite != null) _sprite.color = Color.white;
        }

        IEnumerator DoAfterTime(float time, Action onComplete)
        {
            yield return new WaitForSeconds(time);
            // Switching the animator off again restores the state set in Start before the callback
            // runs.
            _animator.enabled = false;
            onComplete?.Invoke();
        }
    }
}
