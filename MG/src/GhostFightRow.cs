/*
 * One fight-panel bar: a piece type paired with an Image whose fill amount shows that type's
 * progress.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class GhostFightRow : MonoBehaviour
{
    [SerializeField]
    private Image _row;

    [SerializeField]
    private PieceType _type;

    public Image Row
    {
        get
        {
            return _row;
        }
        set
        {
            _row = value;
        }
    }

    public PieceType Type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    /// <summary>
    /// Tweens the fill over 0.4 seconds instead of jumping to the new value.
    /// </summary>
    public void SetValue(float value)
    {
        _row.DOFillAmount(value, 0.4f);
    }
}
