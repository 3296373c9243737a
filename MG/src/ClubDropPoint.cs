/*
 * A slot in the wire puzzle that holds one wire piece. A press shakes that piece and then hands
 * the slot to MgClubSecretsManager.SelectPiece, which pairs two slots and swaps their pieces. The
 * slot can also take back its correct piece or its initial piece, moving that piece onto the
 * slot's position and rotation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClubDropPoint : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private MgClubSecretsManager _mgClubSecrets;

    [SerializeField]
    private ClubWirePiece _correctClubWirePiece;

    [SerializeField]
    private ClubWirePiece _setClubWirePiece;

    [SerializeField]
    private ClubWirePiece _initialClubPiece;

    [SerializeField]
    private AudioClip _selectAudio;

    /// <summary>
    /// Set while the press shake plays, so repeated presses cannot select the same slot again
    /// before the first selection is passed on.
    /// </summary>
    private bool _isInTween;

    public ClubWirePiece SetClubWirePiece
    {
        get => _setClubWirePiece;
        set => _setClubWirePiece = value;
    }

    public ClubWirePiece CorrectClubWirePiece
    {
        get => _correctClubWirePiece;
        set => _correctClubWirePiece = value;
    }

    /// <summary>
    /// Set by the manager once the puzzle is solved, after which presses are ignored.
    /// </summary>
    public bool IsLocked { get; set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_isInTween || IsLocked)
            return;
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_selectAudio);
        _isInTween = true;
        _setClubWirePiece.transform.DOShakeScale(0.2f, new Vector3(1, 1, 0) * 0.2f, 2, 0)
            .OnComplete(() =>
            {
                _mgClubSecrets.SelectPiece(this);
                _isInTween = false;
            });
    }

    public void SetCorrectClubPiece()
    {
        _setClubWirePiece = _correctClubWirePiece;
        _setClubWirePiece.transform.DOMove(transform.position, 0.5f).SetEase(Ease.InOutSine);
        _setClubWirePiece.transform.DORotate(transform.rotation.eulerAngles, 0.5f);
    }

    public void ResetClubPiece()
    {
        _setClubWirePiece = _initialClubPiece;
        _setClubWirePiece.transform.DOMove(transform.position, 0.5f).SetEase(Ease.InOutSine);
        _setClubWirePiece.transform.DORotate(transform.rotation.eulerAngles, 0.5f);
    }
}
