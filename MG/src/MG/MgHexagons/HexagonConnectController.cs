/*
 * Drives one connector graphic of a hexagon: a base image plus a light. AddConnection shows both
 * and marks the connector linked. AddRemainConection shows only the base image as a still-open
 * slot, and HideConnection clears both. TransitionTo fades only the parts that are currently in
 * use.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.MgHexagons
{
    [RequireComponent(typeof(Image))]
    public class HexagonConnectController : MonoBehaviour
    {
        [SerializeField] private Image _light;

        private Image _image;
        private bool _isConnected;

        private bool _isShown;

        public bool IsConnected { get { return _isConnected; } private set { _isConnected = value; } }

        public void Init()
        {
            _image = GetComponent<Image>();
        }

        public void AddConnection()
        {
            _isConnected = true;
            _isShown = true;
            _image.color = new Color(255, 255, 255, 255);
            _light.color = new Color(255, 255, 255, 255);
        }

        public void AddRemainConection()
        {
            _isShown = true;
            _image.color = new Color(255, 255, 255, 255);
        }

        public void HideConnection()
        {
            _isConnected = false;
            _isShown = false;
            _image.color = new Color(255, 255, 255, 0);
            _light.color = new Color(255, 255, 255, 0);
        }

        /// <summary>
        /// Parts that are not shown are skipped, so hidden connectors stay invisible when the board
        /// fades back in.
        /// </summary>
        public void TransitionTo(bool isShow)
        {
            if (_isConnected)
            {
                DOTweenModuleUI.DOFade(_light, isShow ? 1 : 0, 0.3f);
            }

            if (_isShown)
            {
                DOTweenModuleUI.DOFade(_image, isShow ? 1 : 0, 0.3f);
            }
        }
    }
}
