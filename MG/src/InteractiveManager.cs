/*
 * Base class for interactives that the hint system can query. While enabled and not yet won, an
 * interactive registers itself as PlayerInfo's ActiveInteractive; it counts as won once PlayerInfo
 * reports the _winAction event as done. The zone root, found once among the parents, decides
 * whether hints apply and what a hint points at.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Utilities;

public abstract class InteractiveManager : MonoBehaviour, IHintable, IDebuggable
{
     [SerializeField]
     protected GameObject _winAction;
     public GameObject WinAction => _winAction;
     
     protected ZoneControllerBase _hintableRoot;
     protected string _hintableRootName;
     protected bool _isHintableInited;
     protected string _hintableName;

     public ZoneControllerBase HintableRoot
     {
          get
          {
               HintableInit();
               return _hintableRoot;
          }
     }

     /// <summary>
     /// Возвращает подсказочный объект
     /// </summary>
     public abstract List<GameObject> GetHintObject();

     protected virtual void OnEnable()
     {
          if (!IsInteractiveWon())
          {
               PlayerInfo.Instance.ActiveInteractive = this;
          }
     }

     protected virtual void OnDisable()
     {
          // Clears the slot only if it still points at this instance, so another interactive that
          // registered in the meantime keeps it.
          if (PlayerInfo.Instance.ActiveInteractive == this)
          {
               PlayerInfo.Instance.ActiveInteractive = null;
          }
     }

     public bool IsInteractiveWon()
     {
          return PlayerInfo.Instance.IsEventDone(_winAction);
     }

     public string GetName()
     {
          if (_hintableName == null)
          {
               _hintableName = gameObject.name;
          }

          return _hintableName;
     }

     /// <summary>
     /// Runs the search only once. The flag is set even when no ZoneControllerBase parent is found,
     /// so a null root stays null and the root name falls back to this object's name.
     /// </summary>
     private void HintableInit()
     {
          if (!_isHintableInited)
          {
               _isHintableInited = true;
               _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
               _hintableRootName = _hintableRoot == null ? gameObject.name : _hintableRoot.name;
          }
     }

     /// <summary>
     /// Check is this IH activated(rootObj and objs in rootObj is activated, if InvZone, check is this in player inventory)
     /// </summary>
     public virtual bool IsHintable()
     {
          HintableInit();
          // && binds tighter than ||: true when the root exists and is active, or when there is no
          // root and this object is active. The interactive is then hintable if it is itself
          // active and not won.
          if (_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy || _hintableRoot == null && gameObject.activeInHierarchy)
          {
               return gameObject.activeSelf && !IsInteractiveWon();
          }
          // Root inactive: a ZZController whose Gate is inactive, or an InvZoneController whose
          // root name is not in the inventory, rules hints out. Any other case uses the same
          // active-and-not-won test.
          if ((_hintableRoot as ZZController != null && !((ZZController) _hintableRoot).Gate.activeInHierarchy) || 
              (_hintableRoot as InvZoneController != null && Inventory.Instance.FindObjectInInventory(_hintableRootName) == null))
          {
               return false;
          }
          return gameObject.activeSelf && !IsInteractiveWon();
     }

     /// <summary>
     /// Returns hint target
     /// </summary>
     public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
     {
          // Does not call HintableInit, so _hintableRoot is null here unless IsHintable or
          // HintableRoot ran first. For any root other than a ZZController, the target is the
          // inventory object named after the root.
          isResetHint = false;
          if (_hintableRoot == null)
          {
               Debug.LogWarning($"{GetType().Name}: {_hintableRootName} has no root and is inactive in hierarchy");
               return null;
          }

          if (_hintableRoot as ZZController != null)
          {
               return new List<GameObject>() {((ZZController) _hintableRoot).Gate};
          }

          return new List<GameObject>() {Inventory.Instance.FindObjectInInventory(_hintableRootName)};
     }

     public List<string> GetObjectsBlockedByThis()
     {
          return new List<string>();
     }
}
