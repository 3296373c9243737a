/*
 * A single falling circle. It tweens toward the inner circle for 2.4 seconds and then reports
 * itself as passed with its good/bad flag. A tap instead reports removal and destroys it. The
 * tween is killed first, so a tapped circle never also reports a pass. The spawn sound plays half
 * a second after Start, unless the circle has been destroyed by then.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Ardentfight
{
    public class MgArdentfightCircle : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool _isGood;
        [SerializeField] private AudioClip _destroySound;
        [SerializeField] private AudioClip _spawnSound;
        public event Action<MgArdentfightCircle, bool> OnCirclePassed;
        public event Action<MgArdentfightCircle> OnCircleRemove;
        /// <summary>
        /// The spawning stage sets this right after Instantiate, before Start runs, because Start
        /// reads its position.
        /// </summary>
        public GameObject InnerCircle { get; set; }
        

        private void Start()
        {
            transform.DOMove(InnerCircle.transform.position, 2.4f).OnComplete(() =>
            {
                OnCirclePassed?.Invoke(this, _isGood);
                Destroy(gameObject);
            });
            
            StartCoroutine(PlaySpawnSoundRoutine());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnCircleRemove?.Invoke(this);
            DestroyThis();

            // The sound plays after Destroy has been requested. The clip goes through AudioSystem,
            // not through this object.
            if (_destroySound)
            {
                AudioSystem.Instance.PlayEffectSound(_destroySound);
            }
        }

        public void DestroyThis()
        {
            // Killing the tween drops its OnComplete callback, so StopCircles and taps do not fire
            // OnCirclePassed.
            transform.DOKill();
            Destroy(gameObject);
        }
        
        private IEnumerator PlaySpawnSoundRoutine()
        {
            yield return new WaitForSeconds(.5f);
            if (_spawnSound)
            {
                AudioSystem.Instance.PlayEffectSound(_spawnSound);
            }
            
        }
    }
}
