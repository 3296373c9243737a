/*
 * Shows progress as a row of bar sprites: FillTill activates the first value bars and Reset hides
 * all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MgConversationWithDonalIndicator : MonoBehaviour
{
    [SerializeField] private List<SpriteRenderer> _indicatorBars;

    public List<SpriteRenderer> IndicatorBars
    {
        get { return _indicatorBars; }
        set { _indicatorBars = value; }
    }

    /// <summary>
    /// Never hides bars beyond value, and a value above the bar count throws.
    /// </summary>
    public void FillTill(int value)
    {
        for (int i = 0; i < value; i++)
        {
            _indicatorBars[i].gameObject.SetActive(true);
        }
    }
    
    public void Reset()
    {
        foreach (SpriteRenderer spriteRenderer in _indicatorBars)
        {
            spriteRenderer.gameObject.SetActive(false);
        }
    }
}
