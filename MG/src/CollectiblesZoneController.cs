/*
 * Detail panel for a found collectible that cross-fades with the collectible in the room. Open and
 * OpenCustomPrefab take a LockController lock owned by this panel, then fade the panel in while
 * the room object and its effects fade out; Close reverses this. Init must run first, to cache the
 * canvas group and start it hidden. The lock is released when the fade completes, or in OnDestroy
 * if the panel is destroyed mid-fade.
 */
using BonusRoom;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectiblesZoneController : MonoBehaviour
{
    #region INSPECTOR FIELDS

    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _descriptionText;
    [SerializeField] private Image _image;

    #endregion

    #region PRIVATE FIELDS

    private CanvasGroup _canvasGroup;
    private CollectiblesMechanicsBase _collectibleInRoom;
    private bool _isInTransition;

    #endregion

    private const float TWEEN_TIME = 0.5f;

    #region PUBLIC METHODS
    public void Init()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
    }

    public void Open(string name, string description, Sprite picture, CollectiblesMechanicsBase collectibleToHide)
    {
        LockController.Instance.Lock(this);
        _collectibleInRoom = collectibleToHide;

        _nameText.text = name;
        _descriptionText.text = description;
        _image.sprite = picture;
        // Resizes the image to the sprite's own pixel size.
        _image.SetNativeSize();

        gameObject.SetActive(true);
        ChangeZoneState(true);
    }

    //This method opens collectible zone controlled by custom prefab(Should have "CollectiblesZoneController" script)
    public void OpenCustomPrefab(CollectiblesMechanicsBase collectibleToHide)
    {
        LockController.Instance.Lock(this);
        _collectibleInRoom = collectibleToHide;

        gameObject.SetActive(true);
        ChangeZoneState(true);
    }

    public void Close()
    {
        // As with opening, the lock is held until the fade-out completes.
        LockController.Instance.Lock(this);
        ChangeZoneState(false);
    }

    private void ChangeZoneState(bool toOpen)
    {
        _isInTransition = true;

        _collectibleInRoom.SetCustomVfxActive(!toOpen);
        if (_collectibleInRoom.CanvasGroup != null)
            _collectibleInRoom.CanvasGroup.DOFade(toOpen ? 0 : 1, TWEEN_TIME);
        else
            _collectibleInRoom.SpriteRenderer.DOFade(toOpen ? 0 : 1, TWEEN_TIME);
            
        // When the fade ends, the panel is shown or hidden, stored in or cleared from
        // BonusRoomController.openZone, and the lock is released.
        _canvasGroup.DOFade(toOpen ? 1 : 0, TWEEN_TIME).OnComplete(() =>
        {
            _isInTransition = false;
            gameObject.SetActive(toOpen);
            BonusRoomController.openZone = toOpen ? this : null;
            LockController.Instance.UnLock(this); 
        });
    }

    private void OnDestroy()
    {
        // A finished fade has already released the lock, so only an interrupted one needs cleanup;
        // killing the tweens keeps OnComplete from running on a destroyed object.
        if (!_isInTransition) return;

        _canvasGroup.DOKill();
        if (_collectibleInRoom.CanvasGroup != null)
            _collectibleInRoom.CanvasGroup.DOKill();
        else
            _collectibleInRoom.SpriteRenderer.DOKill();

        if (LockController.Instance != null)
            LockController.Instance.UnLock(this);
    }

    #endregion
}
