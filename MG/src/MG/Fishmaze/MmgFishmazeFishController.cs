/*
 * Drives the fish body in the maze. It watches 2D collisions to pick up the collectible and to
 * finish at the exit, and it plays start and stop sounds based on its vertical speed. Init must
 * run first: it receives the stage, the exit and collectible colliders and the clips, and enables
 * both colliders. The stage calls SetCollectible to restore the pickup after loading state, and
 * ChangeMovability to freeze or free the body when its zone closes or opens.
 */
using UnityEngine;

namespace MG.Fishmaze
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class MmgFishmazeFishController : MonoBehaviour
    {
        private Collider2D _exit;
        private Collider2D _collectible;
        private MmgFishmazeStage _mgManager;
        private AudioClip _fishStartsMovingSound;
        private AudioClip _fishStopsSound;

        private Rigidbody2D _rb;
        private bool _isMoving;
        private bool _wasInited = false;

        public void Init(MmgFishmazeStage mgManager, Collider2D exit, Collider2D collectible, AudioClip fishStartsMovingSound, AudioClip fishStopsSound)
        {
            _rb = GetComponent<Rigidbody2D>();
            _mgManager = mgManager;
            _fishStartsMovingSound = fishStartsMovingSound;
            _fishStopsSound = fishStopsSound;
            _exit = exit;
            _collectible = collectible;
            _exit.enabled = true;
            _collectible.enabled = true;
            _wasInited = true;
        }

        private void OnCollisionEnter2D(Collision2D col)
        {
            // Before Init, a collision only switches both goal colliders off and does nothing
            // else.
            if (!_wasInited)
            {
                _exit.enabled = false;
                _collectible.enabled = false;
                return;
            }
            if (col.collider == _collectible)
            {
                // The collectible becomes a child of the fish at its local origin and its collider
                // is turned off, so it travels with the fish and cannot be hit again.
                col.transform.SetParent(transform);
                col.collider.enabled = false;
                col.transform.localPosition = new Vector2(0, 0);
                _mgManager.SetGoalCollected();
            }
            else if (col.collider == _exit)
            {
                // The exit counts only once the goal is held; touching it earlier does nothing and
                // leaves its collider on.
                if (_mgManager.IsGoalCollected())
                {
                    col.collider.enabled = false;
                    _mgManager.ExitReachedWithCollectible();
                }
            }
        }

        public void SetCollectible(bool isCollected, Vector2 startCollectiblePosition)
        {
            _collectible.enabled = !isCollected;

            if (!isCollected)
            {
                _collectible.transform.SetParent(transform.parent);
                _collectible.transform.localPosition = startCollectiblePosition;
            }
            else
            {
                _collectible.transform.SetParent(transform);
                _collectible.transform.localPosition = new Vector3(0, 0);
            }
            _collectible.transform.localScale = Vector3.one;
        }

        void FixedUpdate()
        {
            if (!_wasInited) return;
            // Movement starts above 10 units/s of vertical speed and ends below 1, so speeds in
            // between never flip the flag or repeat a sound.
            if (!_isMoving && System.Math.Abs(_rb.velocity.y) > 10f)
            {
                _isMoving = true;
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_fishStartsMovingSound);
            }
            else
            {
                if (_isMoving && System.Math.Abs(_rb.velocity.y) < 1f)
                {
                    _isMoving = false;
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_fishStopsSound);
                }
            }
        }

        public void ChangeMovability(bool isDynamic)
        {
            // Frozen means no motion at all; dynamic still freezes X position and rotation, so the
            // fish can only move vertically.
            if (!isDynamic)
                _rb.constraints = RigidbodyConstraints2D.FreezeAll;
            else
                _rb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
        }
    }
}
