/*
 * Moves an aim marker to one of two points and shows the target on that side. The chosen side is
 * passed on to the aim controller. SetAimManager starts on the right side.
 */
using DG.Tweening;
using UnityEngine;

public class AimManager : MonoBehaviour
{
   [SerializeField] private Transform _p1;
   [SerializeField] private Transform _p2;
   [SerializeField] private Transform _aimTransform;
   [SerializeField] private GameObject _leftTarger;
   [SerializeField] private GameObject _rightTarger;
   [SerializeField] private AimController _aimController;
   
   private Transform _lastPoint;
   
   public void SetAimManager()
   {
      SetPosition(true);
      _aimController.SetAim();
   }
   public void SetPosition(bool setRight)
   {
      _leftTarger.SetActive(!setRight);
      _rightTarger.SetActive(setRight);
      
      // true picks _p2 and the right target; false picks _p1 and the left target.
      _lastPoint = setRight ? _p2 : _p1;
      
      // The marker glides to the chosen point over one second.
      _aimTransform.DOMove(_lastPoint.position, 1f).SetEase(Ease.InOutSine);
      _aimController.SetAim(setRight);
   }
   
   public void HideTargets()
   {
      _leftTarger.SetActive(false);
      _rightTarger.SetActive(false);
   }
}
