/*
 * Controls one movable piece in the ships stage. Init caches the focus object from its
 * PointerEnterHandler, its own Image and the shared tween duration. Focus and Unfocus toggle the
 * highlight, and ChangeAlpha fades the piece during resets. The stage passes the piece's array
 * index to Init, and that index becomes Id and indexes the state's positions array.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.Ships {
  public class MmgShipsMovingObjController : MonoBehaviour {
    [SerializeField] private MmgShipsDotController _startPosition;
    [SerializeField] private bool _isWinObj;
    [SerializeField] private MmgShipsDotController _winPosition;
    
    private int _id;

    public int Id => _id;
    public MmgShipsDotController StartPosition => _startPosition;
    public MmgShipsDotController WinPosition => _winPosition;
    public bool IsWinObj => _isWinObj;
    
    private Image _image;
    private PointerEnterHandler _pointerEnterHandler;
    private GameObject _focusObject;
    private Image _focusObjectImage;
    private float _tweenDuration;

    public void Init(int id, float tweenDuration) {
      _id = id;
      _pointerEnterHandler = GetComponent<PointerEnterHandler>();
      _focusObject = _pointerEnterHandler.FocusObject;
      _focusObjectImage = _focusObject.GetComponent<Image>();
      _image = GetComponent<Image>();
      _tweenDuration = tweenDuration;
    }
    
    /// <summary>
    /// Shows the highlight at full alpha and clears the handler's reference; Unfocus reverses this
    /// and gives the reference back.
    /// </summary>
    public void Focus() {
      _focusObjectImage.color = new Color(1, 1, 1, 1);
      _focusObject.SetActive(true);
      _pointerEnterHandler.FocusObject = null;
    }
    
    public void Unfocus() {
      _focusObjectImage.color = new Color(1, 1, 1, 0);
      _pointerEnterHandler.FocusObject = _focusObject;
      _focusObject.SetActive(false);
    }

    /// <summary>
    /// callback runs once the fade ends, so callers can wait on it.
    /// </summary>
    public void ChangeAlpha(float newValue, Action callback = null) {
      _image.DOFade(newValue, _tweenDuration).OnComplete(() => {
        callback?.Invoke();
      });
    }
  }
}
