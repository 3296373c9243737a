/*
 * One diary layer with its own pages, open and close buttons, and a dictionary of note objects
 * keyed by note text. Page movement is capped by a saved per-layer index read from
 * "<SetName>_lastAvailablePage". DiaryManager raises that index when notes arrive. The current
 * page lives only in memory. The layer shows one page at a time and shows or hides the next and
 * previous buttons to match its position.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class DiaryLayer : SerializedMonoBehaviour
{
    [SerializeField] private Button _openButton;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _nextPage;
    [SerializeField] private Button _previousPage;
    [SerializeField] private DiaryName _setName;
   
    [SerializeField] private List<DiaryPage> _diaryPages;
    /// <summary>
    /// Keyed by the note text that DiaryManager.AddNote receives; each value gives the object to
    /// reveal and the page it sits on.
    /// </summary>
    [OdinSerialize] private Dictionary<string, DiaryObject> _setObjects;
    
    /// <summary>
    /// In-memory position; starts at 0 and is not saved.
    /// </summary>
    private int _setPage;

    public Dictionary<string, DiaryObject> SetObjects
    {
        get => _setObjects;
        set => _setObjects = value;
    }

    public Button OpenButton
    {
        get => _openButton;
        set => _openButton = value;
    }

    public Button CloseButton
    {
        get => _closeButton;
        set => _closeButton = value;
    }

    public List<DiaryPage> DiaryPages
    {
        get => _diaryPages;
        set => _diaryPages = value;
    }

    public DiaryName SetName
    {
        get => _setName;
        set => _setName = value;
    }
    
    private void OnEnable()
    {
        SetButtons();
        SetPages();
    }

    private void SetButtons()
    {
        if (_nextPage == null || _previousPage == null)
            return;
        
        // Clearing first keeps a single listener per button, even though OnEnable runs on every
        // activation.
        _nextPage.onClick.RemoveAllListeners();
        _previousPage.onClick.RemoveAllListeners();

        _nextPage.onClick.AddListener(()=> MovePage(1));
        _previousPage.onClick.AddListener(()=> MovePage(-1));
    }

    private void MovePage(int increment)
    {
        // Only the upper limit is checked here. SetPages hides the previous button on page 0, so
        // the UI does not offer a step to -1.
        if (_setPage + increment > SaverAdapter.GetInt(_setName + "_lastAvailablePage"))
            return;
            
        _setPage += increment;
        
        // Button visibility is updated for the new page before the page itself is swapped in.
        SetPages();

        foreach (var diaryPage in _diaryPages)
        {
            diaryPage.gameObject.SetActive(false);
        }
        
        _diaryPages[_setPage].gameObject.SetActive(true);
    }

    public void MoveLastAvailable()
    {
        // Jumps straight to the saved last page, ignoring where the reader was.
        _setPage = SaverAdapter.GetInt(_setName + "_lastAvailablePage");
        
        SetPages();

        foreach (var diaryPage in _diaryPages)
        {
            diaryPage.gameObject.SetActive(false);
        }
        
        _diaryPages[_setPage].gameObject.SetActive(true);
    }

    public DiaryPage GetLastAvailable()
    {
        return  _diaryPages[SaverAdapter.GetInt(_setName + "_lastAvailablePage")];
    }

    public void SetPages()
    {
        int lastAvailable = SaverAdapter.GetInt(_setName + "_lastAvailablePage");

        if (_nextPage == null || _previousPage == null)
            return;
        
        // Example with lastAvailable 2: page 0 shows only next, page 1 shows both, page 2 shows
        // only previous. With lastAvailable 0, both buttons are hidden.
        if (lastAvailable == 0)
        {
            _nextPage.gameObject.SetActive(false);
            _previousPage.gameObject.SetActive(false);
        }
        else if (_setPage == lastAvailable)
        {
            _nextPage.gameObject.SetActive(false);   
            _previousPage.gameObject.SetActive(true);
        }
        else if(_setPage == 0)
        {
            _nextPage.gameObject.SetActive(true);
            _previousPage.gameObject.SetActive(false);   
        }
        else
        {
            _nextPage.gameObject.SetActive(true);   
            _previousPage.gameObject.SetActive(true);  
        }

    }
}

/// <summary>
/// A note's object and the index of the page it belongs to within its layer's DiaryPages list.
/// </summary>
[Serializable]
public class DiaryObject
{
   public GameObject setObject;
   public int setPage;
}
