using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
  /// <summary>
  /// Used to show preview of the image when player click preview button
  /// </summary>
  public class ShowLotPreviewWindow: MonoBehaviour
  {
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private Image _imgPreivew;
    [SerializeField]
    private Button _btnClose;
    [SerializeField]
    private TextMeshProUGUI _txtHeader;

    private void Awake()
    {
      _btnClose.onClick.AddListener(Hide);
    }

    /// <summary>
    /// Show preview window
    /// </summary>
    public void Show(Sprite sprite, string title)
    {
      if (sprite == null)
      {
        Debug.LogWarning($"Passed null sprite into preview window!");
        return;
      }

      _imgPreivew.sprite = sprite;
      _txtHeader.text = title;

      // Raycasts are switched at once while the alpha fades over 0.25 s, so input follows the
      // visible state without waiting for the tween.
      _canvasGroup.blocksRaycasts = true;
      _canvasGroup.DOFade(1, 0.25f);
    }

    /// <summary>
    /// Hide preview window
    /// </summary>
    public void Hide()
    {
      _canvasGroup.blocksRaycasts = false;
      _canvasGroup.DOFade(0, 0.25f);
    }
  }
}
