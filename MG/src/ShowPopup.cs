/*
 * While the pointer hovers, InterfaceController shows a popup containing a localized string looked
 * up by table and key. The popup is hidden on pointer exit and when the component is disabled, so
 * it does not remain after deactivation during a hover.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowPopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private string _localizationKey;
    [SerializeField] private string _localizationTable;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Both the key and the table must be set, or nothing is shown; exit still calls HidePopup
        // either way.
        if (!string.IsNullOrEmpty(_localizationKey) && !string.IsNullOrEmpty(_localizationTable))
            InterfaceController.Instance.ShowPopup(LocalizationController.GetLocalizedString(_localizationTable, _localizationKey));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        InterfaceController.Instance.HidePopup();
    }

    private void OnDisable()
    {
        InterfaceController.Instance.HidePopup();
    }
}
