/*
 * Shows one check mark for each passed stage. SetCheckMarks only switches marks on, so
 * ResetIndicator must run to clear them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MmgGameWithGhostStageIndicator : MonoBehaviour
{
    [SerializeField] private List<Image> _checkMarks;

    public void SetCheckMarks(int passedStage)
    {
        for (int i = 0; i < passedStage; i++)
        {
            _checkMarks[i].gameObject.SetActive(true);
        }
    }
    
    public void ResetIndicator()
    {
        foreach (var checkMark in _checkMarks)
        {
            checkMark.gameObject.SetActive(false);
        }
    }
}
