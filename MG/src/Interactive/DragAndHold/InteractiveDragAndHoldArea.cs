/*
 * One hold area of InteractiveDragAndHold. When any 2D trigger enters its collider, its child
 * image fades in and scales up over the manager-given time; on completion the area marks itself
 * found and reports its index through SetFound. Leaving before completion tweens the image back to
 * transparent and zero scale, while exits after a find do nothing and the collider is disabled.
 * Init must run before SetState, because it caches the first child, its Image and the collider.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Interactive.DragAndHold
{
    [RequireComponent(typeof(Collider2D))]
    public class InteractiveDragAndHoldArea : MonoBehaviour
    {
        private Image _image;
        private Collider2D _collider;
        private Transform _scaleObject;

        private InteractiveDragAndHold _interactiveManager;
        private int _id;

        private float _tweenTime;

        private Tween _tweenAlpha;
        private Tween _tweenScale;
        private int _state;
        
        public void Init(InteractiveDragAndHold interactiveManager, int id, float tweenTime)
        {
            _id = id;
            _interactiveManager = interactiveManager;
            _tweenTime = tweenTime;
            _scaleObject = transform.GetChild(0);
            _image = _scaleObject.GetComponent<Image>();
            _collider = GetComponent<Collider2D>();
            _scaleObject.gameObject.SetActive(true);
        }

        public void SetState(int newState)
        {
            // The state value doubles as alpha and uniform scale: 0 gives an invisible, zero-size
            // image and 1 a full-size, opaque one that is no longer masked.
            _image.color = new Color(1f, 1f, 1f, newState);
            _image.maskable = newState != 1;
            _scaleObject.localScale = new Vector3(newState, newState, newState);
            _state = newState;
            _collider.enabled = newState != 1;
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            // Running tweens are killed first, so the enter and exit animations never run against
            // each other.
            _tweenAlpha.Kill();
            _tweenScale.Kill();
            _tweenAlpha = _image.DOFade(1f, _tweenTime);
            _tweenScale = _scaleObject.DOScale(1f, _tweenTime).OnComplete(()=> 
            {
                SetState(1);
                _interactiveManager.SetFound(_id);
            });
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (_state == 1)
                return;
            _tweenAlpha.Kill();
            _tweenScale.Kill();
            _tweenAlpha = _image.DOFade(0f, _tweenTime);
            _tweenScale = _scaleObject.DOScale(0f, _tweenTime);
        }
    }
}
