/*
 * Shows a line as complete or incomplete by cross-fading two optional images. A zero duration
 * applies the new alphas without a visible fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Mushrooms
{
  public class MmgMushroomsLine : MonoBehaviour
  {
    [SerializeField]
    private Image _complete;
    [SerializeField]
    private Image _unComplete;

    public void SetLine(bool complete, float duration = 0)
    {
      if (_complete != null)
        _complete.DOFade(complete ? 1 : 0, duration);
      if (_unComplete != null)
        _unComplete.DOFade(complete ? 0 : 1, duration);
    }
  }
}
