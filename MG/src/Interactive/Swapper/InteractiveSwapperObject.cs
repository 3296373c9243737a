/*
 * Clickable piece of the swapper puzzle. It forwards clicks to its owning InteractiveSwapper once
 * Init has set the owner and its Id. It also shows or hides its focus highlight and toggles
 * whether it receives raycasts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interactive.Swapper
{
public class InteractiveSwapperObject : MonoBehaviour, IPointerClickHandler
{
    private InteractiveSwapper _interactiveManager;
    private PointerEnterHandler _pointerEnterHandler;
    private Image _image;

    private Image _focusImage;

    private int _id;

    public int Id
    {
        get { return _id; }
    }

    public void Init(InteractiveSwapper interactiveManager, int id)
    {
        _interactiveManager = interactiveManager;

        _pointerEnterHandler = GetComponent<PointerEnterHandler>();
        _image = GetComponent<Image>();

        _focusImage = _pointerEnterHandler.FocusObject.GetComponent<Image>();
        _id = id;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Clicks before Init are ignored.
        if (_interactiveManager != null)
        {
            _interactiveManager.OnObjectClick(this);
        }
    }

    /// <summary>
    /// True hides the focus image (transparent and inactive) and hands it back to the
    /// PointerEnterHandler. False shows it fully opaque and detaches it from the handler while the
    /// piece is selected.
    /// </summary>
    public void SetFocusObject(bool newState)
    {
        if (newState)
        {
            _focusImage.color = new Color(1, 1, 1, 0.0f);
            _pointerEnterHandler.FocusObject = _focusImage.gameObject;
            _focusImage.gameObject.SetActive(false);
        }
        else
        {
            _focusImage.color = new Color(1, 1, 1, 1.0f);
            _focusImage.gameObject.SetActive(true);

            _pointerEnterHandler.FocusObject = null;
        }
    }

    public void SetRaycast(bool newValue)
    {
        _image.raycastTarget = newValue;
    }
}
}
