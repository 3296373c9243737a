/*
 * Base diary page: a hint request closes the diary and returns nothing to highlight.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiaryPage : InteractiveManager
{
    public override List<GameObject> GetHintObject()
    {
        DiaryManager.Instance.SetDiaryState(false);

        return new List<GameObject>();
    }
}
