/*
 * Base for one stage of the escape-trap minigame. Subclasses restore their state from a substage
 * map. Finishing a stage plays a sound, fades the stage's sprites over one second and asks the
 * manager to advance.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public abstract class EscapeTrapStage : MonoBehaviour
{
   [SerializeField] protected string mgInfo;
   [SerializeField] protected MgEscapeTrapManager _escapeTrapManager;
   [SerializeField] protected List<SpriteRenderer> stageChangeSprites;
   
   [Header("Audio")]
   [SerializeField] protected AudioClip _winStage;
   [SerializeField] protected AudioClip _skipStage;
   [SerializeField] protected AudioClip _resetStage;

   public abstract void LoadStage(Dictionary<int, int> setStageState);

   protected virtual void Start()
   {
      // Only a non-empty info text is sent to the minigame panel.
      if (mgInfo != "")
        InterfaceController.Instance.Panels.Mg.SetMgInfo(mgInfo);
   }

   public virtual void SetComplete()
   {
      AudioSystem.Instance.PlayEnvironmentSound(_skipStage);
      
      // Every listed sprite fades to transparent while the manager begins its timed stage change.
      foreach (var sprite in stageChangeSprites)
      {
         sprite.DOFade(0, 1f);
      }
      
      _escapeTrapManager.MoveToNextStage();
   }

   public virtual void ResetStage()
   {
      AudioSystem.Instance.PlayEnvironmentSound(_resetStage);
   }

   #region Test

   [ContextMenu("Set All Sprites")]
   public void SetPositions()
   {
      // Editor context-menu helper that refills the fade list with every SpriteRenderer under this
      // object.
      stageChangeSprites = GetComponentsInChildren<SpriteRenderer>().ToList();
   }
   #endregion
}
