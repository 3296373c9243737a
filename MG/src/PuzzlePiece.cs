/*
 * Lets a puzzle piece report pointer presses to its MgCrest, along with its Type and Id, and play
 * a sound when the pointer enters it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[System.Obsolete]
public class PuzzlePiece : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{
    /// <summary>
    /// Pieces can only swap with pieces of the same Type.
    /// </summary>
    [SerializeField]
    private int _type = default;
    public int Type
    {
        get => _type;
        private set => _type = value;
    }
    /// <summary>
    /// The index of this piece's entry in MgCrest's state array.
    /// </summary>
    [SerializeField]
    private int _id = default;
    public int Id
    {
        get => _id;
        private set => _id = value;
    }
    [SerializeField]
    private MgCrest _miniGameManager = default;
    public MgCrest MiniGameManager
    {
        get => _miniGameManager;
        private set => _miniGameManager = value;
    }

    [SerializeField]
    private AudioClip _pointerEnterAudio = default;

    #region #=========#SERVICE_METHODS#=========#    

    public void OnPointerDown(PointerEventData eventData)
    {
        _miniGameManager.ClickPuzzlePiece(_type, _id, this);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_pointerEnterAudio, false);
    }

    #endregion
}
