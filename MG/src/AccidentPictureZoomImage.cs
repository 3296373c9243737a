/*
 * Shows a sprite with a localized caption by scaling it up from a fifth of its size over one
 * second, and dismisses it on the next pointer press by shrinking and fading both out together.
 * ZoomImage enables the back collider so that press can reach this object; OnPointerDown turns it
 * off again and deactivates the image object when the fade sequence completes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class AccidentPictureZoomImage : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private SpriteRenderer _zoomedImage;

    [SerializeField]
    private TextMeshProUGUI _textField;

    [SerializeField]
    private BoxCollider2D _backCollider;

    private Sequence _sequence;

    public void ZoomImage(Sprite setImage, string passedKey)
    {
        // Stops a dismiss sequence that may still be running, so its completion cannot hide the
        // image that is being opened.
        _sequence.Kill();
        _textField.color = Color.white;
        _zoomedImage.color = Color.white;
        _backCollider.enabled = true;
        _zoomedImage.gameObject.SetActive(true);
        _zoomedImage.sprite = setImage;
        _textField.text = LocalizationController.GetLocalizedString("Additional", passedKey);
        _zoomedImage.transform.localScale = Vector3.one * 0.2f;
        _zoomedImage.transform.DOScale(Vector3.one, 1f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _sequence.Kill();
        _backCollider.enabled = false;

        _zoomedImage.transform.localScale = Vector3.one;
        _textField.color = new Color(_textField.color.r, _textField.color.g, _textField.color.b, 1);
        _zoomedImage.color = new Color(_zoomedImage.color.r, _zoomedImage.color.g, _zoomedImage.color.b, 1);
        _sequence = DOTween.Sequence();
        // SetDelay here applies to the whole sequence, so the shrink and both fades start 0.2
        // seconds after the press.
        _sequence.Append(_zoomedImage.transform.DOScale(Vector3.one * 0.2f, 1f)).SetDelay(0.2f);
        _sequence.Join(_textField.DOFade(0, 1f));
        _sequence.Join(_zoomedImage.DOFade(0, 1f));
        _sequence.OnComplete(() => _zoomedImage.gameObject.SetActive(false));
    }
}
