/*
 * Makes a clickable swap control. A pointer click raises OnMouseClick, plays a click sound, takes
 * an input lock and turns the object 180 degrees on z from its base angle over 0.3 s, then raises
 * OnEndOfAnimation. Init must run first so that the base angle is captured. Only SetStartRotation
 * snaps the object back and releases the lock, so a listener has to call it after the animation
 * ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.MmgNewassignment
{
  public class SwapObject : MonoBehaviour, IPointerClickHandler
  {
    public int TopCellIndex
    {
      get => _topCellIndex;
      private set => _topCellIndex = value;
    }
    
    public int BottomCellIndex
    {
      get => _bottomCellIndex;
      private set => _bottomCellIndex = value;
    }
    
    public GameObject Up
    {
      get => _up;
      set => _up = value;
    }
    public GameObject Down
    {
      get => _down;
      set => _down = value;
    }

    public event Action<SwapObject> OnMouseClick;
    public event Action<SwapObject> OnEndOfAnimation;

    [SerializeField]
    private int _topCellIndex;
    [SerializeField]
    private int _bottomCellIndex;
    [SerializeField]
    private GameObject _up;
    [SerializeField]
    private GameObject _down;
    [SerializeField]
    private AudioClip _clickSound;

    private float _baseAngle;

    public void Init()
    {
      _baseAngle = transform.rotation.eulerAngles.z;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      OnMouseClick?.Invoke(this);
      
      AudioSystem.Instance.PlayEffectSound(_clickSound);

      LockController.Instance.Lock(this);
      // The target is the captured angle minus 180, not the current angle minus 180, so every
      // click ends at the same pose.
      transform.DOLocalRotate(new Vector3(0, 0, _baseAngle - 180), 0.3f).OnComplete(() =>
      {
        OnEndOfAnimation?.Invoke(this);
      });
    }

    public void SetStartRotation()
    {
      transform.rotation = Quaternion.Euler(0, 0, _baseAngle);
      LockController.Instance.UnLock(this);
    }
  }
}
