/*
 * Shows unlocked photos two per page while game time is paused. Start reads each photo's unlocked
 * flag from its room's camera-interactive save key, then draws the first page. Arrow clicks move
 * by whole pages and redraw, and the back button resumes time and closes the album.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class WIAlbumController : MonoBehaviour
{
    [SerializeField] private List<WIPhotoInfo> _photos;
    [SerializeField] private List<Sprite> _pageEnumerators;
    [SerializeField] private Image _leftImage;
    [SerializeField] private Image _rightImage;
    [SerializeField] private LocalizeStringEvent _leftText;
    [SerializeField] private LocalizeStringEvent _rightText;
    [SerializeField] private Image _pageCounter;
    [SerializeField] private GameObject _leftButton;
    [SerializeField] private GameObject _rightButton;

    private int _curPage = 0;

    /// <summary>
    /// Pausing here as well as in Start covers reopening the album, since Start runs only once per
    /// object.
    /// </summary>
    private void OnEnable()
    {
        TimeManager.Pause = true;
    }


    public void Start()
    {
        TimeManager.Pause = true;
        for (int i = 0; i < _photos.Count; i++)
        {
            // A photo with no saved key keeps its serialized isEnable value.
            if (SaverAdapter.HasKey(_photos[i].room + "_camera_interactive"))
            {
                var info = _photos[i];
                info.isEnable = SaverAdapter.GetBool(_photos[i].room + "_camera_interactive");
                _photos[i] = info;
            }
        }
        // A direction of zero redraws the current page without moving.
        OnArrowButtonClick(0);
    }

    public void OnArrowButtonClick(int direction)
    {
        LockController.Instance.Lock(this);
        _curPage += direction;
        
        // Page p shows photos 2p and 2p+1, so page 1 shows photos 2 and 3.
        var leftImageIndex = _curPage + _curPage;
        var rightImageIndex = _curPage + _curPage + 1;
        
        
        // Both sides start hidden and are shown only for a photo that exists and is enabled.
        _leftImage.gameObject.SetActive(false);
        _leftText.gameObject.SetActive(false);

        _rightImage.gameObject.SetActive(false);
        _rightText.gameObject.SetActive(false);

        if (leftImageIndex < _photos.Count && _photos[leftImageIndex].isEnable)
        {
            _leftImage.sprite = _photos[leftImageIndex].image;
            _leftText.StringReference = _photos[leftImageIndex].localizationId;
            _leftImage.gameObject.SetActive(true);
            _leftText.gameObject.SetActive(true);
        }

        if (rightImageIndex < _photos.Count && _photos[rightImageIndex].isEnable)
        {
            _rightImage.sprite = _photos[rightImageIndex].image;
            _rightText.StringReference = _photos[rightImageIndex].localizationId;
            _rightImage.gameObject.SetActive(true);
            _rightText.gameObject.SetActive(true);
        }

        // The counter sprite changes only while the page has an entry in _pageEnumerators.
        if (_curPage < _pageEnumerators.Count)
        {
            _pageCounter.sprite = _pageEnumerators[_curPage];
        }

        UpdateArrowButtons();
        LockController.Instance.UnLock(this);
    }

    public void OnBackButtonClick()
    {
        TimeManager.Pause = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The last page is taken from the number of counter sprites, not from the number of photos,
    /// and the right arrow hides on index count minus one.
    /// </summary>
    private void UpdateArrowButtons()
    {
        if (_curPage == 0)
        {
            _leftButton.SetActive(false);
        }
        else
        {
            _leftButton.SetActive(true);
        }

        if (_curPage == (_pageEnumerators.Count - 1))
        {
            _rightButton.SetActive(false);
        }
        else
        {
            _rightButton.SetActive(true);
        }
    }
}
