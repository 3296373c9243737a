/*
 * Shows a hover overlay on a Toggle, picking the checked or the unchecked overlay to match the
 * toggle's state. Awake picks the starting overlay and subscribes to value changes. Each change
 * swaps which overlay the pointer enter and exit handlers act on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class AdditiveOnHoverToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject AdditiveGOChecked;
    [SerializeField] private GameObject AdditiveGOUnchecked;

    private GameObject _currentAdditiveGO;
    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(OnValueChanged);
        if (_toggle.isOn)
        {
            _currentAdditiveGO = AdditiveGOChecked;
        }
        else
        {
            _currentAdditiveGO = AdditiveGOUnchecked;
        }
    }

    private void OnValueChanged(bool value)
    {
        // The overlay of the old state is hidden first, so only one of the two overlays stays
        // visible after a change.
        if (value)
        {
            _currentAdditiveGO = AdditiveGOChecked;
            AdditiveGOUnchecked.SetActive(false);
        }
        else
        {
            _currentAdditiveGO = AdditiveGOUnchecked;
            AdditiveGOChecked.SetActive(false);
        }
        // The new state's overlay is shown at once, so a click made under the pointer swaps the
        // visible overlay without waiting for another pointer enter.
        _currentAdditiveGO.SetActive(true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _currentAdditiveGO.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        _currentAdditiveGO.SetActive(false);
    }
}
