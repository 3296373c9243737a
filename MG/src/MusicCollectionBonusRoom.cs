/*
 * Holds a bonus room's music track rows, plus the shared sprites and colors that mark a track as
 * playing or selected. StopAllTracks and DeselectAll reset every row to the play sprite and the
 * initial name color; they change only visuals.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicCollectionBonusRoom : MonoBehaviour
{
    #region INSPECTOR FIELDS

    [SerializeField] private List<MusicTrackBonusRoom> _musicTracks;
    [SerializeField] private Sprite _playSprite;
    [SerializeField] private Sprite _pauseSprite;
    [SerializeField] private Color _initialColor;
    [SerializeField] private Color _selectedColor;

    #endregion

    #region PUBLIC VARIABLES

    public List<MusicTrackBonusRoom> MusicTracks { get => _musicTracks; set => _musicTracks = value; }
    public Sprite PauseSprite => _pauseSprite;
    public Color SelectedColor => _selectedColor;

    #endregion

    #region PUBLIC METHODS

    public void StopAllTracks()
    {
        foreach(var track in _musicTracks)
        {
            track.PayButtonImage.sprite = _playSprite;
        }
    }

    public void DeselectAll()
    {
        foreach (var track in _musicTracks)
        {
            track.TrackName.color = _initialColor;
        }
    }    

    #endregion
}
