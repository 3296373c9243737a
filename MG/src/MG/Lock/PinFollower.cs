/*
 * Moves a physics body that chases a leader PinController. While following, a coroutine sets the
 * Rigidbody2D velocity every frame toward the leader, with each axis clamped to ±200. While the
 * body is inside any trigger, a random offset of up to ±200 per axis is added, which makes it
 * jitter. Trigger enter and exit update InTrigger and raise IsOnTriggerChange. Init must run
 * before Active, because both use the cached components.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace MG.Lock
{
    public class PinFollower : MonoBehaviour
    {
        [SerializeField] PinController _leader;

        [SerializeField] private Vector2 _startPosition;

        Coroutine _follow;

        Collider2D _collider;
        Rigidbody2D _body;
        
        private bool _inTrigger;

        Image _image; 

        public bool InTrigger { get => _inTrigger; set => _inTrigger = value; }
        public Vector2 StartPosition { get => _startPosition;  }

        public event Action<bool> IsOnTriggerChange;

        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _body = GetComponent<Rigidbody2D>();
            _image = GetComponent<Image>();
        }
        IEnumerator FollowRoutine()
        {
            Vector2 dir = new(0,0);
            while (true)
            {
                // The distance is measured from the collider's center (position plus offset). A
                // leader 500 units to the right gives x 200, and one 50 units to the right gives x
                // 50.
                dir.x = Normalize(_leader.transform.position.x - (transform.position.x + _collider.offset.x));
                dir.y = Normalize(_leader.transform.position.y - (transform.position.y + _collider.offset.y));
                if (_inTrigger)
                {
                    dir.x += UnityEngine.Random.Range(-200f, 200f);
                    dir.y += UnityEngine.Random.Range(-200f, 200f);
                } 
                // The clamped distance is used directly as velocity, so the body slows as it nears
                // the leader.
                _body.velocity = dir;
                yield return null;
            }
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            _inTrigger = true;
            IsOnTriggerChange?.Invoke(_inTrigger);
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            _inTrigger = false;
            IsOnTriggerChange?.Invoke(_inTrigger);
        }
        private float Normalize(float num)
        {
            if (num > 200)
                return 200;
            else if (num < -200)
                return -200;
            else return num;
        }

        /// <summary>
        /// Whether the follow routine starts or stops depends on whether one is already running,
        /// not on the state argument.
        /// </summary>
        public void Active(bool state)
        {
            if (state)
            {
                // The object is activated before the fade so the fade-in is visible. Deactivation
                // waits until the 0.3 s fade-out completes.
                gameObject.SetActive(true);
            }
            
            if (_follow != null)
            {
                StopCoroutine(_follow);
                _follow = null;
            }
            else
            {
                _follow = StartCoroutine(FollowRoutine());
            }

            _image.DOFade(state ? 1f : 0f, .3f).OnComplete(() =>
            {
                if (!state)
                {
                    gameObject.SetActive(false);
                }
            });
        }
    }
}
