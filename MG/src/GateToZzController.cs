/*
 * Opens a zoom zone on press. On enable it fetches the ZZController from the assigned zone and
 * calls CheckGateOnLoad. A press is ignored while the zone is transitioning; otherwise input is
 * locked on that controller and the zone is opened.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

public class GateToZzController : GateController, IPointerDownHandler
{
    [SerializeField] private GameObject _zoomZone;
    private ZZController _zzController;

    public GameObject ZoomZone
    {
        get => _zoomZone;
        set => _zoomZone = value;
    }

    void OnEnable()
    {
        _zzController = _zoomZone.GetComponent<ZZController>();
        _zzController.CheckGateOnLoad();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_zzController.IsTransitioning)
            return;

        LockController.Instance.Lock(_zzController);
        _zzController.OpenZone();
    }
}
