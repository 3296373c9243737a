/*
 * Animates one monster from its spawn point to EndPosition while it grows from zero scale. On
 * arrival it raises OnMonsterPassed and fades itself out. ReturnMonster replaces that motion with
 * a move back to the world origin while shrinking, and destroys the object at the end. EndPosition
 * and Speed must be set before Start runs, because Start reads them once to build the tween.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MG.Darkcreatures
{
    public class MgDarkcreaturesMonster : MonoBehaviour
    {
        [SerializeField] private AudioClip _spawnSound;

        private Sequence _sequence;
        TweenParams _tParms = new TweenParams().SetEase(Ease.InSine);

        public Vector2 EndPosition { get; set; }
        public float Speed { get; set; }

        public event Action<MgDarkcreaturesMonster> OnMonsterPassed;

        private void Start()
        {
            transform.localScale = Vector2.zero;
            _sequence = DOTween.Sequence();
            // Both tweens last 1200 / Speed seconds; for example, Speed 400 gives 3 seconds.
            _sequence.Append(transform.DOMove(EndPosition, 1200 / Speed).SetAs(_tParms))
                .Join(transform.DOScale(1, 1200 / Speed).SetAs(_tParms))
                .OnComplete(() =>
                {
                    OnMonsterPassed?.Invoke(this);
                    DestroyThis();
                });

            if (_spawnSound)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_spawnSound, false, 1, 1);
            }
        }

        public void ReturnMonster()
        {
            // Killing the forward sequence first stops its OnComplete from reporting a pass while
            // the monster is returning.
            _sequence.Kill();   
            // The return time is the distance to the world origin divided by Speed; for example, a
            // monster at (300,400) with Speed 250 needs 500 / 250 = 2 seconds.
            float returnTime = transform.position.magnitude / Speed;
            _sequence = DOTween.Sequence();
            _sequence.Append(transform.DOMove(Vector2.zero, returnTime).SetAs(_tParms))
                .Join(transform.DOScale(0, returnTime).SetAs(_tParms))
                .OnComplete(() => Destroy(gameObject));
        }

        public void OnDestroy()
        {
            // Killing the sequence here keeps its tweens from running on a destroyed transform.
            _sequence.Kill();
        }

        public void DestroyThis()
        {
            // DestroyThis needs a CanvasGroup on the object and takes 0.2 seconds before the
            // object is destroyed.
            GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() => Destroy(gameObject));
        }
    }
}
