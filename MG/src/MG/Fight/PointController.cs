/*
 * Wraps a UI Button as a symbol point: a click raises OnClicked with the point itself, and the
 * point shows or hides its passed image and keeps IsPassed in step.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Fight
{
    [RequireComponent(typeof(Button))]
    public class PointController : MonoBehaviour
    {
        public bool IsPassed { get; private set; }

        public event Action<PointController> OnClicked;

        [SerializeField] private GameObject _passedImage;

        /// <summary>
        /// Fades the passed image in from transparent over time seconds, instantly at 0. It also
        /// turns off the point's own Image raycast target so the point stops catching clicks.
        /// </summary>
        public void SetPassed(float time = 0)
        {
            IsPassed = true;
            _passedImage.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            _passedImage.GetComponent<Image>().DOFade(1, time);
            _passedImage.gameObject.SetActive(true);
            GetComponent<Image>().raycastTarget = false;
        }

        public void ResetPoint(float time = 0)
        {
            IsPassed = false;
            // The passed image is deactivated only after its fade-out ends.
            _passedImage.GetComponent<Image>().DOFade(0, time).OnComplete(() =>
            {
                _passedImage.gameObject.SetActive(false);
            });
            GetComponent<Image>().raycastTarget = true;
        }

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            OnClicked?.Invoke(this);
        }
    }
}
