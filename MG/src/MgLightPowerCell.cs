/*
 * A clickable node in the light-power puzzle. It counts the lines attached to it, shows one dot
 * per line, and shows one marker for exactly the required count and another for too many. Clicks
 * go to the stage through OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MgLightPowerCell : MonoBehaviour, IPointerClickHandler
{
  [SerializeField] private int _maxLineCount;
  [SerializeField] private GameObject _add;
  [SerializeField] private GameObject _right;
  [SerializeField] private GameObject _overcup;
  [SerializeField] private GameObject[] _dots;

  /// <summary>
  /// Not clamped: ConnectionCreated can push it above _maxLineCount.
  /// </summary>
  private int _lineCount;

  public event Action<MgLightPowerCell> OnClick;

  public int LineCount
  {
    get => _lineCount;
    set
    {
      _lineCount = value;
      UpdateView();
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    // A cell over its limit ignores clicks, so it can't be selected or given more lines; its lines
    // can still be removed by clicking them.
    if (_lineCount > _maxLineCount)
    {
      return;
    }
    
    OnClick?.Invoke(this);
  }

  public void SelectCell(bool value)
  {
    _add.SetActive(value);
  }

  public void ConnectionCreated()
  {
    _lineCount++;
    UpdateView();
  }

  public void ConnectionDestroyed()
  {
    _lineCount--;
    UpdateView();
  }

  /// <summary>
  /// The stage counts as won only when this is true for every cell.
  /// </summary>
  public bool IsCorrectLineCount() => _lineCount == _maxLineCount;

  public void ResetCell()
  {
    _lineCount = 0;
    UpdateView();
  }

  public void SetMaxLines()
  {
    _lineCount = _maxLineCount;
    UpdateView();
  }

  /// <summary>
  /// Example with a maximum of 2: a count of 2 shows the right marker, 3 shows the over marker, and
  /// in both cases the first count dots, up to the dots array length, are active.
  /// </summary>
  private void UpdateView()
  {
    if (_lineCount == _maxLineCount)
    {
      _right.SetActive(true);
      _overcup.SetActive(false);
    }
    else if (_lineCount > _maxLineCount)
    {
      _overcup.SetActive(true);
      _right.SetActive(false);
    }
    else
    {
      _right.SetActive(false);
      _overcup.SetActive(false);
    }
    

    for (int i = 0; i < _dots.Length; i++)
    {
      _dots[i].SetActive(i < _lineCount);
    }
  }
}
