/*
 * A clickable diary entry that the player can pick once. The pick is saved under a key the owning
 * page assigns, and the correct or incorrect image is shown. A correct pick asks the page to
 * recheck completion. A wrong pick shows the wrong-answer bbt. Both then report to DiaryManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DiaryInteractive : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private GameObject _correctImage;
    [SerializeField] private GameObject _incorrectImage;
    [SerializeField] private bool _isCorrect;
    public DiaryInteractivePage SetManager { get; set; }
    public string SetKey { get; set; }
    public bool IsCorrect => _isCorrect;
    public bool IsCompleted { get; set; } = false;

    private void Start()
    {
        // SetKey must already hold the key assigned by DiaryInteractivePage, or this lookup reads
        // the wrong saved flag.
        InitializeInteractiveState();
    }

    private void InitializeInteractiveState()
    {
        if (!SaverAdapter.GetBool(SetKey))
            return;

        if (_isCorrect)
            _correctImage.SetActive(true);
        else
            _incorrectImage.SetActive(true);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsCompleted)
            return;
        
        // Set before any other work so that a second press returns at the guard above.
        IsCompleted = true;
        
        
        // Saved at once, so a reload restores this pick through InitializeInteractiveState and the
        // page's CheckState.
        SaverAdapter.SetBool(SetKey, true);
        
        if (_isCorrect)
        {
            _correctImage.SetActive(true);
            SetManager.CheckState();
        }
        else
        {
            _incorrectImage.SetActive(true);
            InterfaceController.Instance.ShowBbtRequest("bbt_folder_conclusions_wrong");
        }
        
        DiaryManager.Instance.ShowConclusionBbt(_isCorrect);
    }

    /// <summary>
    /// Marks the entry done and shows its image without saving or notifying anyone; used when
    /// restoring from saved flags or finishing the page.
    /// </summary>
    public void SetState()
    {
        IsCompleted = true;
        
        if (_isCorrect)
            _correctImage.SetActive(true);
        else
            _incorrectImage.SetActive(true);
    }

}
