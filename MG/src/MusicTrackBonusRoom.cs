/*
 * Inspector-assigned UI references for one track row: the title and author texts, a selection
 * button and the play/pause button image, read by MusicCollectionBonusRoom.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MusicTrackBonusRoom : MonoBehaviour
{
    #region INSPECTOR FIELDS

    [SerializeField] private TextMeshProUGUI _trackName;
    [SerializeField] private TextMeshProUGUI _authorName;
    [SerializeField] private Button _setSelectable;
    [SerializeField] private Image _payButtonImage;

    #endregion

    #region PUBLIC VARIABLES

    public TextMeshProUGUI TrackName => _trackName;
    public TextMeshProUGUI AuthorName => _authorName;
    public Button SetSelectable => _setSelectable;
    public Image PayButtonImage => _payButtonImage;

    #endregion
}
