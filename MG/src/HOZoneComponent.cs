using System.Collections.Generic;
using UnityEngine;
 /// <summary>
 /// Links a small note or zoom-zone gate to its big zone and to the zones nested inside it.
 /// </summary>
 public class HOZoneComponent : MonoBehaviour
 {
     public GameObject BigZone;
     public HOZoneComponent[] ChildHOZoneComponents;
     public HOZoneComponent ParentHOZoneComponents;
     
     /// <summary>
     /// A gate component takes precedence over a small note when both are present.
     /// </summary>
     public void Init()
     {
         if (TryGetComponent(out GateToZzController gateToZzController))
         {
             BigZone = gateToZzController.ZoomZone;
         }
         else if (TryGetComponent(out HOSmallNoteController hoSmallNoteController))
         {
             BigZone = hoSmallNoteController.BigNote;
         }

         if (BigZone != null)
         {
             // GetComponentsInChildren also returns a component on BigZone itself, if there is
             // one.
             ChildHOZoneComponents = BigZone.GetComponentsInChildren<HOZoneComponent>();

             foreach (var childHOZoneComponent in ChildHOZoneComponents)
             {
                 childHOZoneComponent.ParentHOZoneComponents = this;
             }
         }
         else
         {
             Debug.LogWarning($"This in not HONote and not ZZ - {gameObject.name}");
         }
     }

     /// <summary>
     /// if all objects in gameObject is in this zone return true, else return false
     /// </summary>
     /// <param name="gameObjects"></param>
     /// <returns></returns>
     public bool IsGameObjectsInThisZone(List<GameObject> gameObjects)
     {
         var b = true;
                 
         foreach (var t in gameObjects)
         {
             if (!t.transform.IsChildOf(BigZone.transform))
             {
                 b = false;
                 break;
             }
         }

         return b;
     }
 
     /// <summary>
     /// if all objects in gameObject is in this zone or one of child zones return true, else return false
     /// </summary>
     /// <param name="gameObjects"></param>
     /// <returns></returns>
     public bool IsGameObjectsInThisZoneAndChildZones(List<GameObject> gameObjects)
     {
         var b = false;

         if (IsGameObjectsInThisZone(gameObjects))
         {
             b = true;
         }
         else
         {
             foreach (var childHOZoneComponents in ChildHOZoneComponents)
             {
                 if (childHOZoneComponents.IsGameObjectsInThisZone(gameObjects))
                 {
                     b = true;
                     break;
                 }
             }
         }

         return b;
     }
 }
