/*
 * Shared behaviour for collectibles placed in a bonus room. Each one caches its sprite renderer,
 * canvas group and animator in Init, is switched to found or unfound by its owner, and shows a
 * name popup on hover. Init must run before SetFound, SetUnfound or ShowJustFoundAnimation,
 * because those read the cached components. Subclasses set what else finding changes through
 * PerformAfterSetFoundIterations, and may override the pointer handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public enum COLLECTIBLESROOMTYPE { zones, popup, otherAssets, custom, notes }

public abstract class CollectiblesMechanicsBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region INSPECTOR FIELDS

    [SerializeField] protected string _name;
    [SerializeField] protected string _description;
    [SerializeField] protected PointerEnterHandler _pointerEnterHandler;
    [Tooltip("Show popup with name on pointer enter only if collectible is found.")]
    [SerializeField] protected bool _showPopupOnlyForCollected;
    [SerializeField] protected ParticleSystem[] _nonUiVfxToPlayIfCollected;
    [SerializeField] protected COLLECTIBLESROOMTYPE _mechanicsType;

    #endregion

    #region PUBLIC VARIABLES

    //Name is key in localization
    public string Name { get => _name; set => _name = value; }
    //which key to load as new description
    public string Description { get => _description; set => _description = value; }
    public SpriteRenderer SpriteRenderer => _spriteRenderer;
    public CanvasGroup CanvasGroup => _canvasGroup;
    public PointerEnterHandler PointerEnterHandler { get => _pointerEnterHandler; set => _pointerEnterHandler = value; }
    public COLLECTIBLESROOMTYPE MechanicsType { get => _mechanicsType; set => _mechanicsType = value; }

    #endregion

    #region PROTECTED VARIABLES

    /// <summary>
    /// Set by SetFound and read by the hover and click handlers; SetUnfound does not clear it.
    /// </summary>
    protected bool _isFound;
    protected SpriteRenderer _spriteRenderer;
    protected CanvasGroup _canvasGroup;
    protected Animator _animator;

    #endregion

    #region AWAKE/DESTROY METHODS

    public virtual void Init()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _animator = GetComponent<Animator>();
    }

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// The subclass hook runs before _isFound becomes true, so an override still sees the
    /// collectible as unfound.
    /// </summary>
    public void SetFound()
    {
        SetAlpha(1);
        SetCustomVfxActive(true);
        _pointerEnterHandler.FocusObject = null;
        PerformAfterSetFoundIterations();
        _isFound = true;
    }

    public void SetUnfound() 
    {
        SetAlpha(0);
        SetCustomVfxActive(false);
    }

    /// <summary>
    /// Uses the sprite renderer when there is one and the canvas group otherwise, so the object
    /// needs one of the two; the sprite color is also reset to white, which drops any tint.
    /// </summary>
    protected void SetAlpha(float newAlphaValue)
    {
        if (_spriteRenderer != null)
            _spriteRenderer.color = new Color(1, 1, 1, newAlphaValue);
        else
            _canvasGroup.alpha = newAlphaValue;
    }

    public void SetCustomVfxActive(bool isActive)
    {
        foreach (var vfx in _nonUiVfxToPlayIfCollected)
        {
            vfx.gameObject.SetActive(isActive);
        }
    }

    public void ShowJustFoundAnimation()
    {
        // Clearing the trigger first leaves exactly one pending NewlyFound trigger.
        _animator.ResetTrigger("NewlyFound");
        _animator.SetTrigger("NewlyFound");
    }

    protected abstract void PerformAfterSetFoundIterations();

    #endregion

    #region INTERFACES IMPLEMENTATION

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        // A null description makes the popup hide its description line.
        if (!_showPopupOnlyForCollected || _isFound)
            BonusRoom.BonusRoomInterfaceController.Instance.ShowCollectiblesPopup(LocalizationController.GetLocalizedString("Collectibles", _name), null);
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        BonusRoom.BonusRoomInterfaceController.Instance.HideCollectiblesPopup();
    }

    #endregion
}
