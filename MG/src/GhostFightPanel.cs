/*
 * Holds a panel's fill bars and pushes new values to them; the fight manager keeps the numbers and
 * calls FillRow after each change.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class GhostFightPanel : SerializedMonoBehaviour
{
    [SerializeField]
    private List<GhostFightRow> _rows;

    public List<GhostFightRow> Rows
    {
        get
        {
            return _rows;
        }
        set
        {
            _rows = value;
        }
    }

    /// <summary>
    /// Every row whose Type matches is updated, so rows sharing a type show the same value, and a
    /// type with no row changes nothing.
    /// </summary>
    public void FillRow(PieceType type, float amount)
    {
        foreach (GhostFightRow item in _rows)
        {
            if(item.Type == type)
            {
                item.SetValue(amount);
            }
        }
    }

}
