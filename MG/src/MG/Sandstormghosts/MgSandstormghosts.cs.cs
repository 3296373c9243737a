/*
 * A rotatable hexagon carrying a stick image; Init caches both images and must run first. The
 * stage sets its z rotation and stick color, blocks its clicks once used, and asks which stick
 * type it shows at a given rotation count.
 */
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Sandstormghosts
{
    public class MgSandstormghostsHexagon : MonoBehaviour
    {
        public Transform Stick
        {
            get { return _stick; }
            private set { _stick = value; }
        }

        [SerializeField] private Transform _stick;
        [SerializeField] private int[] _typesRotation;

        private Image _image;
        private Image _stickImage;

        public void Init()
        {
            _image = GetComponent<Image>();
            _stickImage = _stick.GetComponent<Image>();
        }

        public void UpdateState(bool isUsed, int degree, Color color)
        {
            transform.localEulerAngles = new Vector3(0, 0, degree);
            SetUsed(isUsed, color);
        }

        public void SetUsed(bool isUsed, Color color)
        {
            _image.raycastTarget = !isUsed;
            _stickImage.color = color;
        }

        /// <summary>
        /// The rotation count indexes the table directly; the stage keeps it below 360 / angle
        /// step, so the table needs that many entries.
        /// </summary>
        public int GetCurrentType(int numberOfRotations)
        {
            return _typesRotation[numberOfRotations];
        }

        public void AnimateColor(Color newStickColor, float duration)
        {
            _stickImage.DOColor(newStickColor, duration);
        }
    }
}
