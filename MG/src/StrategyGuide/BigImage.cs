/*
 * Zoom view for guide thumbnails. OpenImage copies the clicked thumbnail's sprite, then grows this
 * view from the thumbnail's position to the world origin. At the same time it fades the thumbnail
 * out and fades a backdrop button in to 0.3 alpha. CloseImage reverses each tween and deactivates
 * the view and backdrop when shrinking finishes. Every tween uses DOTween's SetUpdate(true), which
 * makes it ignore Time.timeScale. _isLocked stops a pointer press from closing the view while it
 * is still opening.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace StrategyGuide
{
    public class BigImage : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private Image _setImage;
        [SerializeField] private Button _backImage;
        /// <summary>
        /// Static, so one duration in seconds is shared by every instance and used for every tween.
        /// </summary>
        private static float _animationTime = 0.5f;
        private ImageController _lastPassedImageController;
        private bool _isLocked;
        
        private void Awake()
        {
            _backImage.onClick.AddListener(CloseImage);
        }
        public void OpenImage(ImageController passedController)
        {
            // Stops tweens left over from an earlier open or close. Without this, a close still
            // running could deactivate the view after it reopens.
            KillCurrentTweens(passedController);
            
            _isLocked = true;
            _lastPassedImageController = passedController;
            _setImage.sprite = passedController.SetImage.sprite;
            passedController.SetImage.DOFade(0f, _animationTime).SetUpdate(true);
            // Called after the sprite is assigned, so the image takes that sprite's pixel size.
            _setImage.SetNativeSize();
            gameObject.SetActive(true);
            _backImage.gameObject.SetActive(true);
            _backImage.image.DOFade(0.3f, _animationTime).SetUpdate(true);
            // Starting at the thumbnail with zero scale makes the view appear to grow out of the
            // thumbnail toward the screen origin.
            transform.position = passedController.transform.position;
            transform.DOMove(Vector3.zero, _animationTime).SetUpdate(true);
            // Alpha is forced to 0 first, so the fade always starts from invisible even if a
            // previous close was cut short.
            _setImage.SetColor(RGBA.Alpha, 0f);
            _setImage.DOFade(1f, _animationTime).SetUpdate(true);
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, _animationTime).SetUpdate(true).OnComplete(() =>
            {
                _isLocked = false;
            });
        }
        public void CloseImage()
        {
            _backImage.image.DOFade(0f, _animationTime).SetUpdate(true);
            // This relies on OpenImage having run first, since the close animation returns to
            // _lastPassedImageController's position.
            transform.DOMove(_lastPassedImageController.transform.position, _animationTime).SetUpdate(true);
            _setImage.SetColor(RGBA.Alpha, 1f);
            _setImage.DOFade(0f, _animationTime).SetUpdate(true);
            transform.localScale = Vector3.one;
            _lastPassedImageController.SetImage.DOFade(1f, _animationTime).SetUpdate(true);
            // Deactivation waits for the scale tween to finish, so the shrink animation remains
            // visible.
            transform.DOScale(Vector3.zero, _animationTime).SetUpdate(true).OnComplete(() =>
            {
                _backImage.gameObject.SetActive(false);
                gameObject.SetActive(false);
            });
        }
        private void KillCurrentTweens(ImageController passedController)
        {
            transform.DOKill();
            _setImage.DOKill();
            _lastPassedImageController.DOKill();
            passedController.DOKill();
            _backImage.image.DOKill();
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            // Presses during the opening animation are ignored. Closing itself sets no lock.
            if (!_isLocked)
            {
                CloseImage();
            }
        }
        private void OnDestroy()
        {
            _backImage.onClick.RemoveListener(CloseImage);
        }
    }
}
