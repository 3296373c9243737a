/*
 * Runs the paper-archive puzzle. Each paper holds pieces that must be dragged onto it, and papers
 * are solved one at a time in list order. Progress is CurrentLevel, the index of the active paper,
 * plus the ids of pieces already placed on it, saved as JSON in story mode. When every piece of
 * the current paper is placed, the paper's action steps run, the next paper's collider is enabled
 * and a win is checked. LoadGame rebuilds the scene from this state, and SkipMg and ResetMg jump
 * to the end or back to the start.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MmgHolmesarchive : MgManager
{
    private MmgHolmesarchiveStateController _stateController;
    public MmgHolmesarchiveStateController StateController { get => _stateController; private set => _stateController = value; }

    [SerializeField] private List<GameObject> _papers;
    public List<GameObject> Papers { get => _papers; private set => _papers = value; }


    [SerializeField] private AudioClip _startDragAudio;
    [SerializeField] private AudioClip _rightDropAudio;

    private void Awake()
    {
        // Papers without the paper component are skipped. Every listed piece must carry
        // PuzzleHolmesarchive, since Init is called on it directly.
        foreach (var paperObj in _papers)
        {
            var paper = paperObj.GetComponent<PaperHolmesarchive>();
            if (paper == null) continue;
            foreach (var puzzleObj in paper.Puzzles)
            {
                var puzzle = puzzleObj.GetComponent<PuzzleHolmesarchive>();
                puzzle.Init();
                puzzle.OnBeginDrag += OnPuzzleBeginDrag;
                puzzle.OnEndDrag += OnPuzzleEndDrag;
            }
        }
    }

    private void OnPuzzleBeginDrag(APuzzleBase piece)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragAudio);
    }

    private void OnPuzzleEndDrag(APuzzleBase piece, bool isCorrect)
    {
        if (isCorrect)
        {
            // Only correct drops change progress; a wrong drop is handled by the piece itself.
            UpdateState(piece.Id);
        }
    }
    private void OnEnable()
    {
        StartGame(false);
        _stateController = new MmgHolmesarchiveStateController();
        // Saved state is restored only in story mode when a save exists. Otherwise the start sound
        // plays and the default state is set and saved, and saving itself happens only in story
        // mode.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<MmgHolmesarchiveStateController>(SaverAdapter.GetString(_mgName));
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        LoadGame();
        // Ends the game at once when the loaded level is already past the last paper.
        CheckWin();
    }

    protected override void SetDefaultState()
    {
        _stateController.CurrentLevel = 0;
        _stateController.State = new List<int>();
    }

    protected override void LoadGame()
    {
        for (int i = 0; i < _papers.Count; i++)
        {
            var paperObj = _papers[i];
            paperObj.SetActive(true);
            // Every paper's BoxCollider2D is disabled here, and only the current paper's is
            // enabled again after the loop.
            paperObj.GetComponent<BoxCollider2D>().enabled = false;
            var puzzles = paperObj.GetComponent<PaperHolmesarchive>().Puzzles;

            // Earlier papers are hidden with all their pieces marked placed. On the current paper
            // only recorded pieces are placed. Later papers keep every piece loose. Example:
            // CurrentLevel 1 with State {4} hides paper 0, shows piece 4 as placed on paper 1, and
            // leaves papers 2 onward loose.
            if (i < _stateController.CurrentLevel)
            {
                paperObj.SetActive(false);
                foreach (var puzzle in puzzles)
                {
                    SetPuzzleState(paperObj, puzzle, false);
                }
            }
            else if (i == _stateController.CurrentLevel)
            {
                foreach (var puzzle in puzzles)
                {
                    puzzle.SetActive(true);
                    if (_stateController.State.Contains(puzzle.GetComponent<PuzzleHolmesarchive>().Id))
                    {
                        SetPuzzleState(paperObj, puzzle, false);
                    }
                    else
                    {
                        SetPuzzleState(paperObj, puzzle, true);
                    }
                }
            }
            else if (i > _stateController.CurrentLevel)
            {
                foreach (var puzzle in puzzles)
                {
                    SetPuzzleState(paperObj, puzzle, true);
                }
            }
        }

        if (_stateController.CurrentLevel < _papers.Count)
        {
            _papers[_stateController.CurrentLevel].GetComponent<BoxCollider2D>().enabled = true;
        }
    }

    private void SetPuzzleState(GameObject paperObj, GameObject puzzleObj, bool isActive)
    {
        // True shows the piece's container and hides its drawings on the paper. False does the
        // reverse, which marks the piece as placed. In both cases the paper's collider becomes the
        // drop target.
        puzzleObj.transform.parent.gameObject.SetActive(isActive);

        var puzzle = puzzleObj.GetComponent<PuzzleHolmesarchive>();
        var paperCollider = paperObj.GetComponent<Collider2D>();

        puzzle.SetTargetCollider(paperCollider);

        foreach (var objOnPaper in puzzle.ObjectsOnPaper)
        {
            objOnPaper.SetActive(!isActive);
        }
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    public override void SkipMg()
    {
        LockController.Instance.Lock(this);
        // Marks every remaining piece as placed, then runs all remaining papers' action steps as
        // one batch in paper order.
        for (int i = _stateController.CurrentLevel; i < _papers.Count; i++)
        {
            var puzzles = _papers[i].GetComponent<PaperHolmesarchive>().Puzzles;
            foreach (var puzzle in puzzles)
            {
                puzzle.transform.parent.gameObject.SetActive(false);
                var objectsOnPaper = puzzle.GetComponent<PuzzleHolmesarchive>().ObjectsOnPaper;
                foreach (var objectOnPaper in objectsOnPaper)
                {
                    objectOnPaper.SetActive(true);
                }
            }
        }

        var skipSteps = new List<ActionStep>();

        for (int i = _stateController.CurrentLevel; i < _papers.Count; i++)
        {
            _papers[i].GetComponent<ActionList>().ActionSteps.ForEach(p => { skipSteps.Add(p); });
        }

        Executor.Execute(skipSteps, gameObject);

        // CurrentLevel equal to the paper count is the finished state that CheckWin looks for.
        _stateController.CurrentLevel = _papers.Count;
        _stateController.State = new List<int>();
        SaveState();
        LockController.Instance.UnLock(this);
        CheckWin();
    }

    public override void ResetMg()
    {
        SetDefaultState();
        SaveState();
        Executor.Execute(GetComponent<ActionList>().ActionSteps, gameObject);
        // CurrentLevel is 0 after the reset, so every paper's pieces become clickable and move
        // back to their container's origin.
        for (int i = _stateController.CurrentLevel; i < _papers.Count; i++)
        {
            var paper = _papers[i].GetComponent<PaperHolmesarchive>();
            foreach (GameObject puzzleObj in paper.Puzzles)
            {
                if (puzzleObj.TryGetComponent(out PuzzleHolmesarchive puzzle))
                {
                    puzzle.SetClickable(true);
                }
                puzzleObj.transform.localPosition = new Vector3(0, 0, 0);
            }
        }

        LoadGame();
    }

    public void UpdateState(int id)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rightDropAudio);
        
        _stateController.State.Add(id);
        var paperObj = _papers[_stateController.CurrentLevel];
        var paper = paperObj.GetComponent<PaperHolmesarchive>();
        // Completion compares the number of recorded ids with the paper's piece count. For
        // example, a third id on a three-piece paper completes it.
        if (_stateController.State.Count == paper.Puzzles.Count)
        {

            if (_stateController.CurrentLevel < _papers.Count)
            {
                Executor.Execute(paperObj.GetComponent<ActionList>().ActionSteps, gameObject);
            }

            paperObj.GetComponent<BoxCollider2D>().enabled = false;
            _stateController.CurrentLevel++;
            _stateController.State.Clear();
            SaveState();
            if (_stateController.CurrentLevel < _papers.Count)
            {
                _papers[_stateController.CurrentLevel].GetComponent<BoxCollider2D>().enabled = true;
            }
            // Wins only when CurrentLevel has reached the paper count.
            CheckWin();
        }
        else
        {
            SaveState();
        }
    }

    protected override void CheckWin()
    {
        if (_stateController.CurrentLevel == _papers.Count)
        {
            Win();
        }
    }

    protected override void Win()
    {
        EndGame();
    }
}
