/*
 * Shows a dragged object's sprite in a UI tile and lets a click clear it again. SetImage compares
 * the object with the tile's expected one, shows its right or wrong sprite, and turns off input on
 * a correct match. SetImage and ClearCell both hold LockController's lock for the whole fade. They
 * raise OnValueChange only once the fade ends, with null after a clear. Init must run first
 * because it caches the Image that both methods use.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace MG.MgSecretpassage {
    [RequireComponent(typeof(Image))]
    public class TileController : MonoBehaviour, IPointerDownHandler {
        public event Action<TileController, DragObject> OnValueChange;
        [SerializeField] DragObject _right;
        [SerializeField] AudioClip _clearSound;
        public DragObject Right { get { return _right; } private set { _right = value; } }

        public DragObject Current { get { return _current; } private set { _current = value; } }

        private Image _image;
        private DragObject _current;

        public void Init() {
            _image = GetComponent<Image>();
            _right.Init();
        }
        /// <summary>
        /// isLoading restores a saved value without raising OnValueChange. The tile still fades to
        /// full alpha, because a clear leaves it at zero.
        /// </summary>
        public void SetImage(DragObject newOne, bool isLoading = false) {
            LockController.Instance.Lock(this);
            _current = newOne;
            if (_current == _right) {
                _image.sprite = _right.Right;
                // A correct match also blocks raycasts on the expected object and on this tile, so
                // it can no longer be cleared by a click.
                SetInput(false);
            } else {
                _image.sprite = _current.Wrong;
            }
            _image.SetNativeSize();

            _image.DOFade(1f, 0.5f).OnComplete(() => {
                if (!isLoading)
                    OnValueChange?.Invoke(this, newOne);
                LockController.Instance.UnLock(this);
            });
        }
        public virtual void OnPointerDown(PointerEventData eventData) {
            ClearCell();
        }

        public void ClearCell() {
            // An empty tile ignores clicks and takes no lock.
            if (_current == null) return;
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clearSound, false);

            // Fades out, back up to 0.7, then out again as a blink. The value is dropped at the
            // midpoint, before listeners hear null.
            _image.DOFade(0, 0.3f).OnComplete(() => {
                _image.DOFade(0.7f, 0.3f).OnComplete(() => {
                    _current = null;
                    _image.DOFade(0, 0.3f).OnComplete(() => {
                        OnValueChange?.Invoke(this, null);
                        LockController.Instance.UnLock(this);
                    });
                });
            });

        }
        public void SetInput(bool state) {
            _image.raycastTarget = state;
            _right.SetInput(state);
        }
    }
}
