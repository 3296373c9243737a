/*
 * Shows a light-ray image only while its collider touches the board collider. It reports each show
 * and hide to the stage, which keeps a count of active rays. Init hides the image and activates
 * the object, and the _isInited flag makes collisions before Init do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MG.Signaltodorian
{
    [RequireComponent(typeof(Collider2D), typeof(Image))]
    public class MgSignaltodorianLightRay : MonoBehaviour
    {
        private Collider2D _collider;
        private Collider2D _boardCollider;
        private Image _image;

        private MgSignaltodorianStage _mgManager;
        private bool _isInited;

        public void Init(MgSignaltodorianStage mgManager, Collider2D boardCollider)
        {
            _mgManager = mgManager;
            _collider = GetComponent<Collider2D>();
            _image = GetComponent<Image>();
            _image.enabled = false;
            _boardCollider = boardCollider;
            this.gameObject.SetActive(true);
            _isInited = true;
        }

        public void SwitchCollider(bool isEnabled)
        {
            _collider.enabled = isEnabled;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (_isInited && collision.collider == _boardCollider)
            {
                SwitchRayImage(true);
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (_isInited && collision.collider == _boardCollider)
            {
                SwitchRayImage(false);
            }
        }

        /// <summary>
        /// Each enter adds one to the stage's active-ray count and each exit removes one, so enter
        /// and exit events must pair up for the count to stay right.
        /// </summary>
        private void SwitchRayImage(bool newValue)
        {
            _image.enabled = newValue;
            _mgManager.NotifyAboutLightRayActivation(newValue);
        }
    }
}
