/*
 * Handles clicks on an inventory icon that either toggles its linked inventory zone or, while it
 * holds a scene name, acts as a gate that switches to that scene. The zone, the icon sprites and
 * the scene name are all set from outside through the properties. TransformIntoGate is the only
 * method here that sets or clears the scene name. Hovering shows the loupe cursor only while the
 * icon is a gate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;



using DialogueSystem;


public class ComplexIconController : IconControllerBase, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{

    InvZoneController _invZone;
    List<Sprite> _icons;
    string _gateToScene;

    public List<Sprite> Icons { get => _icons; set => _icons = value; }
    public string GateToScene { get => _gateToScene; set => _gateToScene = value; }
    public InvZoneController InvZone { get => _invZone; set => _invZone = value; }

    public override void Init()
    {
        _isDragging = false;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (IsItCurrentlyGate())
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.LOUPE);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (IsItCurrentlyGate())
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Without a linked zone a click does nothing at all, not even hiding the popup.
        if (_invZone == null)
        {
            return;
        }
        InterfaceController.Instance.HidePopup();

        if (DialogueManagerWrapper.Instance.IsDialogueActive)
        {
            return;
        }

        // A gate destination takes priority, so a gate icon switches scenes and never toggles its
        // zone.
        if (!string.IsNullOrEmpty(_gateToScene))
        {
            SceneTransition.SwitchToScene(_gateToScene);
            return;
        }

        if (_invZone.IsTransitioning)
        {
            return;
        }

        // An inactive zone object counts as a closed zone, so this click opens it; an active one
        // is closed instead.
        if (!_invZone.gameObject.activeSelf)
        {
            var curNote = PlayerInfo.Instance.ActiveNote;
            if (curNote != null && curNote.NoteType == Notes.NoteType.OnLocation)
            {
                curNote.CloseNote();
            }

            // ActiveZone is repointed before anything closes. When another zone was active, only
            // its CloseZone runs here; this zone's OpenZone is called only when none was active.
            var oldZone = PlayerInfo.Instance.ActiveZone;
            PlayerInfo.Instance.ActiveZone = _invZone;

            _invZone.gameObject.SetActive(true);
            if (oldZone != null)
            {
                oldZone.CloseZone();
            }
            else
            {
                _invZone.OpenZone();
            }
        }
        else
        {
            _invZone.CloseZone();
        }

    }

    public void TransformIntoGate(bool transformIntoGate, string sceneName)
    {
        if (_invZone == null)
        {
            return;
        }

        // Turning the gate off clears the scene name, so IsItCurrentlyGate returns false and
        // clicks go back to toggling the zone.
        _gateToScene = (transformIntoGate)? sceneName : "";

        _invZone.IsItCurrentlyGate = transformIntoGate;
        _invZone.UpdatePlusActivity();

        // An icon that stops being a gate and whose zone holds no actions is removed from the
        // inventory.
        if (!transformIntoGate && _invZone.ActionsInZone.Count == 0)
        {
            Inventory.Instance.DeleteItemFromInventory(gameObject);
        }
    }

    public bool IsItCurrentlyGate()
    {
        return !string.IsNullOrEmpty(_gateToScene);
    }
}
