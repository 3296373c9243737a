/*
 * A diary page that owns a list of interactive entries. It gives each entry a save key and a
 * back-reference, then restores saved picks. Once every correct entry has a saved pick, it marks
 * all entries done, shows the conclusions object and asks DiaryManager to unlock the exit.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiaryInteractivePage : DiaryPage
{
    [SerializeField] private List<DiaryInteractive> _setInteractives;
    [SerializeField] private GameObject _setConclusions;
    [SerializeField] private string _pageKey;

    private void Start()
    {
        int index = 0;
        foreach (var setInteractive in _setInteractives)
        {
            setInteractive.SetManager = this;
            // Keys follow list order, for example a page key of "p" gives "p_0", "p_1" and so on.
            // Reordering the list therefore moves saved picks to different entries.
            setInteractive.SetKey = _pageKey + "_" + index;
            index++;
        }

        CheckState();
    }

    public void CheckState()
    {
        foreach (var setInteractive in _setInteractives)
        {
            if (SaverAdapter.GetBool(setInteractive.SetKey))
                setInteractive.SetState();
        }
        
        // Leaves early while any correct entry is unsaved. Unsaved incorrect entries never block
        // completion.
        foreach (var setInteractive in _setInteractives)
        {
            if (!SaverAdapter.GetBool(setInteractive.SetKey) && setInteractive.IsCorrect)
                return;
        }

        // On completion the incorrect entries are revealed as well.
        foreach (var setInteractive in _setInteractives)
        {
            setInteractive.SetState();
        }
        
        _setConclusions.SetActive(true);
        
        DiaryManager.Instance.UnlockExit();
    }
    
    public override List<GameObject> GetHintObject()
    {
        var toReturn = new List<GameObject>();
        
        // Shows the hint bbt, then returns only the correct entries not yet picked, for
        // highlighting.
        DiaryManager.Instance.DiaryHint();
        
        foreach (var setInteractive in _setInteractives)
        {
            if(setInteractive.IsCorrect && !setInteractive.IsCompleted)
                toReturn.Add(setInteractive.gameObject);
        }

        
        return toReturn;
    }
}
