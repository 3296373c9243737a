/*
 * Zone-type collectible. Once found, it shows a loupe cursor, and a click opens a detail view.
 * That view is either the shared collectibles zone, with the localized name, description and big
 * image, or a custom zone prefab. Clicks before it is found do nothing.
 */
using BonusRoom;
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectiblesZonesMechanics : CollectiblesMechanicsBase, IPointerDownHandler
{
    #region INSPECTOR FIELDS

    [SerializeField] private Sprite _bigImage;

    //For alternative zone view
    [SerializeField] private bool _useCustomZonePrefab;
    [SerializeField] private GameObject _customZonePrefab;

    #endregion

    #region PRIVATE FIELDS

    private CollectiblesZoneController _customZoneController;

    #endregion

    #region PUBLIC VARIABLES

    public Sprite BigImage { get => _bigImage; set => _bigImage = value; }

    #endregion

    #region PUBLIC METHODS    

    protected override void PerformAfterSetFoundIterations()
    {
        _pointerEnterHandler.CursorType = CURSORTYPE.LOUPE;
    }

    #endregion

    #region INTERFACES IMPLEMENTATION   

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (_isFound)
        {
            if (!_useCustomZonePrefab)
                    BonusRoomInterfaceController.Instance.ShowCollectiblesZone(LocalizationController.GetLocalizedString("Collectibles", _name), LocalizationController.GetLocalizedString("Collectibles", _description), _bigImage, this);
            else
            {
                if (_customZoneController == null)
                {
                    // The custom prefab is created once, under the same parent as the shared zones
                    // object, and cached; later clicks reopen it.
                    var go = Instantiate(_customZonePrefab, BonusRoomInterfaceController.Instance.CollectiblesZones.transform.parent);
                    // Inserting at the shared object's index puts the copy right before it in
                    // sibling order, so the copy is drawn beneath it.
                    go.transform.SetSiblingIndex(BonusRoomInterfaceController.Instance.CollectiblesZones.transform.GetSiblingIndex());
                    _customZoneController = go.GetComponent<CollectiblesZoneController>();
                    // Init runs before the first open, so the canvas group starts at zero alpha.
                    _customZoneController.Init();
                    _customZoneController.OpenCustomPrefab(this);
                }
                else
                    _customZoneController.OpenCustomPrefab(this);
            }
        }
    }
    #endregion
}
