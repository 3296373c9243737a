/*
 * Popup-type collectible. Hovering shows its localized name, and adds its localized description
 * only once it is found. Nothing is shown when the popup is limited to collected items and this
 * one is not yet found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectiblesPopupMechanics : CollectiblesMechanicsBase
{
    #region PUBLIC METHODS  

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (_showPopupOnlyForCollected && !_isFound)
            return;

        var description =  _isFound ? LocalizationController.GetLocalizedString("Collectibles", _description): null;
        BonusRoom.BonusRoomInterfaceController.Instance.ShowCollectiblesPopup(LocalizationController.GetLocalizedString("Collectibles", _name),  description);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        BonusRoom.BonusRoomInterfaceController.Instance.HideCollectiblesPopup();
    }

    /// <summary>
    /// Finding changes nothing beyond the base alpha and effects.
    /// </summary>
    protected override void PerformAfterSetFoundIterations() { }

    #endregion
}
