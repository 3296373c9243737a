/*
 * Runs a chain puzzle in which the player links circles in list order with arrows. _state counts
 * the arrows already placed, and arrow i must run from circle i to circle i + 1. A click on a
 * circle starts dragging the next arrow from it. A second click keeps the arrow when it joins the
 * right pair and fades it out otherwise. Placed arrows are re-fitted every frame, and Skip fades
 * the missing arrows in one after another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Obsolete]
public class MgDeduction1 : MgManager
{
    [SerializeField]
    private List<GameObject> _circles = default;    
    [SerializeField]
    private List<GameObject> _arrows = default;
    [SerializeField]
    private AudioClip _removeArrowAudio = default;


    /// <summary>
    /// The number of placed arrows, which is also the index of the arrow being drawn and of the
    /// circle it must start from.
    /// </summary>
    private int _state = default;    
    private bool _isArrowDrag = default;
    private bool _isMouseOverCircle = default;
    private GameObject _arrowStartObject = default;
    private GameObject _arrowEndObject = default;

    private Coroutine _dragCoroutine = default;
    /// <summary>
    /// Half the width of each circle, keyed by object name, so circle names must be unique:
    /// Dictionary.Add throws on a repeat.
    /// </summary>
    private Dictionary<string, float> _radiuses = new Dictionary<string, float>();

    #region #=========#CUSTOM_METHODS#=========#

    private void Start()
    {
        StartGame(true);

        if(PlayerInfo.Instance.IsStoryMode)
        {
            if (SaverAdapter.HasKey(_mgName))
            {
                // Only the arrow count is saved; arrows are rebuilt from it in LoadGame.
                _state = SaverAdapter.GetInt(_mgName);
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
                SaveState();
            }
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        

        // Radii are filled before LoadGame, because MakeArrowsStay runs its first pass inside
        // StartCoroutine and reads them.
        foreach (var item in _circles)
        {
            _radiuses.Add(item.name, item.GetComponent<RectTransform>().sizeDelta.x / 2);
        }

        LoadGame();
        CheckWin();

    }

    protected override void SetDefaultState()
    {
        _state = 0;
        _isArrowDrag = false;        
    }
    
    protected override void LoadGame()
    {
        for (int i = 0; i < _state; i++)
        {
            _arrows[i].SetActive(true);
        }

        StartCoroutine(MakeArrowsStay());
    }
    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetInt(_mgName, _state);
            SaverAdapter.Save();
        }
    }
    public override void SkipMg()
    {
        LockController.Instance.Lock(this);
        StartCoroutine(WaitCoroutine());
    }
    public override void ResetMg()
    {        
        // The loop uses <=, so it also fades the arrow being drawn at index _state; after a win
        // that index equals _arrows.Count and is skipped.
        for (int i = 0; i <= _state && i < _arrows.Count; i++)
        {
            StartCoroutine(RemoveArrow(_arrows[i]));
        }
        
        SetDefaultState();
        SaveState();
    }
    private void UpdateState()
    {        
        _state++;
        SaveState();
        CheckWin();
    }
    protected override void CheckWin()
    {
        if (_state == _arrows.Count)
        {
            Win();
        }
    }
    protected override void Win()
    {
        foreach (var item in _circles)
        {
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<PointerEnterHandler>().enabled = false;
        }
        
        EndGame();
    }

    public void ClickCircle(GameObject circle)
    {
        if (_isArrowDrag)
        {
            _isArrowDrag = false;
            // The arrow is kept only when the pointer is over a circle and the arrow goes from
            // circle _state to circle _state + 1; for example, with _state 2, from circle 2 to
            // circle 3.
            if (_arrowEndObject && _circles.IndexOf(_arrowStartObject) == _state && _circles.IndexOf(_arrowEndObject) == _state + 1)
            {
                StopCoroutine(_dragCoroutine);

                // The arrow stays active and, now below _state, is re-fitted by MakeArrowsStay.
                UpdateState();
            }
            else
            {
                StopCoroutine(_dragCoroutine);
                StartCoroutine(RemoveArrow(_arrows[_state]));
            }
        }
        else
        {
            // First click: the clicked circle becomes the start, and the drag coroutine shows
            // arrow _state.
            _isArrowDrag = true;
            _arrowStartObject = circle;
            _dragCoroutine = StartCoroutine(DragArrow());
        }
    }
    public void ArrowEnterCircle(GameObject circle)
    {
        _isMouseOverCircle = true;
        // Hovering the start circle does not count as an end.
        if (circle != _arrowStartObject)
        {
            _arrowEndObject = circle;            
        }
    }
    public void ArrowExitCircle()
    {
        _isMouseOverCircle = false;        
        _arrowEndObject = null;        
    }
    
    private Vector3 GetMousePos()
    {
        return (Vector3)DragDropHelpMethods.GetPointerPosition();
    }
    private Vector3 GetObjectPos(bool forArrowEnd)
    {        
        if (!forArrowEnd) return _arrowStartObject.transform.position; 
        return _arrowEndObject ? _arrowEndObject.transform.position : GetMousePos();
    }

    private void CalculateDragArrow(GameObject arrow)
    {
        float distance = Vector3.Distance(GetObjectPos(false), GetObjectPos(true));

        // A zero distance is skipped, because tg / ctg below would be 0 / 0 and give a NaN angle.
        if (distance != 0)
        {
            if (_arrowEndObject)
            {
                // Over an end circle the arrow spans edge to edge; while following the pointer no
                // radius is removed, so it runs from the start centre to the pointer.
                distance -= (_radiuses[_arrowEndObject.name] + _radiuses[_arrowStartObject.name]);
            }

            arrow.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, 50);

            Vector3 posStart = GetObjectPos(false);
            Vector3 posEnd = GetObjectPos(true);

            // The arrow is centred between the two points and rotated to point from start to end.
            arrow.transform.position = (posStart + posEnd) / 2;

            float tg = posStart.y - posEnd.y;
            float ctg = posStart.x - posEnd.x;
            float angle = Mathf.Atan(tg / ctg) * 180 / Mathf.PI;
            // Atan only covers -90 to 90 degrees, so 180 is added when the end lies to the left;
            // for example, start (0,0) and end (-1,1) give atan(-1 / 1) = -45, plus 180 = 135.
            angle = posStart.x > posEnd.x ? angle + 180 : angle;
            
            arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }
    private void CalculateStayArrow(GameObject arrow, int index)
    {

        Vector3 posStart = _circles[index].transform.position;
        Vector3 posEnd = _circles[index + 1].transform.position;

        float distance = Vector3.Distance(posStart, posEnd);
        
        distance -= (_radiuses[_circles[index].name] + _radiuses[_circles[index + 1].name]);

        arrow.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, 50);

        arrow.transform.position = (posStart + posEnd) / 2;

        float tg = posStart.y - posEnd.y;
        float ctg = posStart.x - posEnd.x;
        float angle = Mathf.Atan(tg / ctg) * 180 / Mathf.PI;
        angle = posStart.x > posEnd.x ? angle + 180 : angle;

        // Coincident circles give 0 / 0 and a NaN angle; every coroutine on this component is then
        // stopped, including MakeArrowsStay.
        if (float.IsNaN(angle))
        {
            StopAllCoroutines();
            return;
        }
        arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
        

        
    }

    private void Update()
    {
        // A press away from any circle during a drag cancels it and fades the unfinished arrow.
        if (_isArrowDrag && UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame && !_isMouseOverCircle)
        {
            _isArrowDrag = false;
            StopCoroutine(_dragCoroutine);
            StartCoroutine(RemoveArrow(_arrows[_state]));
        }
    }

    private IEnumerator DragArrow()
    {
        GameObject arrow = _arrows[_state];
        arrow.transform.position = _arrowStartObject.transform.position;
        arrow.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 50);
        CalculateDragArrow(arrow);
        
        arrow.SetActive(true);
        while (_isArrowDrag)
        {

            CalculateDragArrow(arrow);
            yield return null;
        }
    }
    private IEnumerator RemoveArrow(GameObject arrow)
    {
        LockController.Instance.Lock(this);

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_removeArrowAudio, false);

        var canvasGroup = arrow.GetComponent<CanvasGroup>();

        // Alpha falls at 4 per second, so the fade lasts about a quarter of a second.
        while (canvasGroup.alpha > 0f)
        {
            canvasGroup.alpha -= 4f * Time.deltaTime;            
            yield return null;
        }

        arrow.SetActive(false);
        // Alpha is restored after hiding, so the arrow appears at full opacity when drawn again.
        canvasGroup.alpha = 1f;

        LockController.Instance.UnLock(this);
    }


    private IEnumerator MakeArrowsStay()
    {
        // Runs for the component's lifetime, re-fitting each placed arrow between its circles
        // every frame.
        while (true)
        {
            
            for (int i = 0; i < _state && i < _arrows.Count; i++)
            {                
                CalculateStayArrow(_arrows[i], i);
            }
            yield return null;
        }
    }


    private IEnumerator SkipCoroutine(int arrow)
    {
        if (arrow == _arrows.Count)
        {
            LockController.Instance.UnLock(this);
            CheckWin();
            yield break;
        }
        else
        {
            // The post-increment fades the current arrow and passes the next index on; at 0.4 per
            // second each arrow takes about 2.5 seconds.
            CanvasGroup canvasGroup = _arrows[arrow++].GetComponent<CanvasGroup>();
            while (canvasGroup.alpha < 1f)
            {
                canvasGroup.alpha += 0.4f * Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = 1f;

            // Each arrow fades in only after the previous one finishes; the call with index
            // _arrows.Count unlocks and checks the win.
            StartCoroutine(SkipCoroutine(arrow));
        }
    }   
    private IEnumerator WaitCoroutine()
    {
        // Already complete: just save, unlock and let CheckWin end the game.
        if (_state == _arrows.Count)
        {
            SaveState();
            LockController.Instance.UnLock(this);
            CheckWin();
            yield break;
        }

        int arrow = _state;
        // _state jumps to the full count and is saved before the animation, so MakeArrowsStay
        // places the new arrows and an interrupted skip still counts as solved.
        _state = _arrows.Count;
        SaveState();

        yield return new WaitForSeconds(1.5f);

        // Example: with 5 arrows and _state 2, arrows 2, 3 and 4 become active but transparent,
        // then fade in one by one.
        for (int i = arrow; i < _arrows.Count; i++)
        {
            _arrows[i].GetComponent<CanvasGroup>().alpha = 0;
            _arrows[i].SetActive(true);
        }

        StartCoroutine(SkipCoroutine(arrow));
    }

    #endregion
}
