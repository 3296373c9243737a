/*
 * A clickable hexagon holding inspector-set start and center positions; Init must run first,
 * caching its Image and forwarding Button clicks as OnHexClick with itself. Marking it used turns
 * off the image's raycast target so it stops catching clicks.
 */
using System;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Sandstormghosts
{
    public class MgBreakWitchsProtectionHexagon : MonoBehaviour
    {
        [SerializeField] private Vector2 _startPos;
        [SerializeField] private Vector2 _centerPos;

        private Image _image;

        public event Action<MgBreakWitchsProtectionHexagon> OnHexClick;

        public Vector2 StartPos
        {
            get { return _startPos; }
        }

        public Vector2 CenterPos
        {
            get { return _centerPos; }
        }

        public void Init()
        {
            _image = GetComponent<Image>();
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        public void SetUsed(bool isUsed)
        {
            _image.raycastTarget = !isUsed;
        }

        private void OnClick()
        {
            OnHexClick?.Invoke(this);
        }
    }
}
