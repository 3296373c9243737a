/*
 * Moves one knot between linked PossibleKnotPaths points, and each point records its occupant in
 * SetKnot. A tap sends the knot to the first free neighbour of its current point, and every tap
 * ends with KnotPermutationStage.CheckComplete. The stage sets StagePassed once all knots sit on
 * their selected points, and taps are ignored after that.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

///<summary>
/// This script manages stage two of the Brick.
/// Each individual knot is linked to other buttons and can move between them, different combinations should get figured out.
///</summary>

public class KnotPermutation : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private PossibleKnotPaths _initialPath;
    [SerializeField]
    private PossibleKnotPaths _currentPathPoint;
    [SerializeField]
    private PossibleKnotPaths _selectedPath;
    [SerializeField]
    private KnotPermutationStage permutationStage;
    [SerializeField]
    private GameObject _highlight;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip _startMovement;
    [SerializeField]
    private AudioClip _noPathAvailable;
    [SerializeField]
    private AudioClip _endMovement;
    [SerializeField]
    private AudioClip _correctPlace;
    public bool StagePassed
    {
        get;
        set;
    }
    public PossibleKnotPaths CurrentPathPoint
    {
        get
        {
            return _currentPathPoint;
        }
    }
    public PossibleKnotPaths SelectedPath
    {
        get {
            return _selectedPath;         
        } }
    /// <summary>
    /// _isMoving is true only during an animated move, and it blocks taps until the tween
    /// completes.
    /// </summary>
    private bool _isMoving;
    private void Start()
    { 
        // Registering on the starting point lets other knots treat it as occupied from the first
        // tap.
        _currentPathPoint.SetKnot = this;    
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (_isMoving || StagePassed)
        {
            return;
        }

        bool canMove = false;

        // The knot moves to the first free neighbour in list order.
        foreach (PossibleKnotPaths path in _currentPathPoint.PossiblePaths)
        {   
            if (path.SetKnot == null)
            {
                canMove = true;
                SetPath(path);               
                break;
            }           
        }
       
        if (!canMove)
        {            
            StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_noPathAvailable, false, 1.0f); //No path available sound.
        }

        // SetPath has already updated the current point, so the check runs on the new position
        // before the tween ends.
        permutationStage.CheckComplete();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        _highlight.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        _highlight.SetActive(false);
    }
    public void ResetToInitial()
    {
    SetPath(_initialPath);
    }
    public void SetPath(PossibleKnotPaths passedPath, bool animateMovement = true)
    {
        // The old point is cleared before the new one is taken, so passing the current point
        // leaves it occupied by this knot.
        _currentPathPoint.SetKnot = null;
        _currentPathPoint = passedPath;
        _currentPathPoint.SetKnot = this;

        if (animateMovement)
        {
            _isMoving = true;
            StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_startMovement, false, 1.0f);//Move Sound
            transform.DOMove(passedPath.transform.position, 1.0f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_endMovement, false, 1.0f);
       
                // The extra clip marks arrival on this knot's own target point.
                if (_currentPathPoint == _selectedPath)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_correctPlace, false, 1.0f);
                }
            _isMoving = false;
            });
        }
        else
        {
            // Snapping leaves _isMoving unchanged and plays no sound.
            transform.position = passedPath.transform.position;
        }
    }
}
