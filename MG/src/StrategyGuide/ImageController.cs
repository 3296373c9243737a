/*
 * Clickable thumbnail on a guide page. Pressing it makes the assigned BigImage open a zoomed copy,
 * and hovering switches the cursor to the loupe until the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StrategyGuide
{
    public class ImageController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _setImage;
        [SerializeField] private GameObject _backScreen;
        [SerializeField] private BigImage _setBigImage;
        public Image SetImage => _setImage;
        
        public GameObject BackScreen
        {
            set { _backScreen = value; }
        }
        public BigImage SetBigImage
        {
            get { return _setBigImage; }
            set { _setBigImage = value; }
        }
        private void Start()
        {
            // Falls back to the interface's notes backdrop only when neither the inspector nor
            // PageImageContainer.CreateImage assigned one.
            if (_backScreen == null)
            {
                _backScreen = InterfaceController.Instance.NotesBackScreen.gameObject;
            }
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            // Requires _setBigImage, set in the inspector or by CreateImage; this controller is
            // passed so the zoom view can animate from its position.
            _setBigImage.OpenImage(this);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.LOUPE, false);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
        }
    }
}
