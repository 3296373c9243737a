/*
 * Runs the wire puzzle, in which the player swaps the pieces held by pairs of ClubDropPoint slots
 * until every slot holds its correct piece. Presses arrive through SelectPiece: the first is
 * remembered, and the second swaps both pieces with tweens, saves the layout and schedules a win
 * check. The layout is stored as slot index to piece index, saved as JSON only in story mode and
 * reapplied on start. After each move, sparks play on a piece whose correct neighbours sit beside
 * it, provided all slots up to it are correct.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MgClubSecretsManager : MgManager
{
    [SerializeField]
    private List<ClubDropPoint> _clubWirePoints;

    [SerializeField]
    private List<ClubWirePiece> _clubWirePieces;

    [SerializeField]
    private AudioClip _replaceAudio;

    [SerializeField]
    private AudioClip _matchAudio;

    private ClubDropPoint _firstPoint;
    private ClubDropPoint _secondPoint;

    private MgClubSecretsController _stateController;

    private void Start()
    {
        StartGame(false);

        _stateController = new MgClubSecretsController();
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<MgClubSecretsController>(
                SaverAdapter.GetString(_mgName));
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }

        LoadGame();
        CheckWin();
    }

    public void SelectPiece(ClubDropPoint passedPiece)
    {
        if (passedPiece == null)
            return;

        // The first selected slot waits for a partner; selecting the same slot twice pairs it with
        // itself and moves nothing.
        if (_firstPoint == null)
        {
            _firstPoint = passedPiece;
            return;
        }

        _secondPoint = passedPiece;
        // Positions and rotations are read before any tween starts, so each piece moves to where
        // the other one stood.
        var firstPosition = _firstPoint.SetClubWirePiece.transform.position;
        var firstQuaternion = _firstPoint.SetClubWirePiece.transform.rotation;

        var secondPosition = _secondPoint.SetClubWirePiece.transform.position;
        var secondQuaternion = _secondPoint.SetClubWirePiece.transform.rotation;

        // Slot indices are read now because both fields are cleared before the tweens complete.
        var firstIndex = _clubWirePoints.IndexOf(_firstPoint);
        var secondIndex = _clubWirePoints.IndexOf(_secondPoint);

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_replaceAudio);
        _firstPoint.SetClubWirePiece.transform.DOMove(secondPosition, 0.5f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            CheckSpark(firstIndex);
        });
        _firstPoint.SetClubWirePiece.transform.DORotate(secondQuaternion.eulerAngles, 0.5f);

        _secondPoint.SetClubWirePiece.transform.DOMove(firstPosition, 0.5f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            CheckSpark(secondIndex);
        });
        _secondPoint.SetClubWirePiece.transform.DORotate(firstQuaternion.eulerAngles, 0.5f);

        (_firstPoint.SetClubWirePiece, _secondPoint.SetClubWirePiece) =
            (_secondPoint.SetClubWirePiece, _firstPoint.SetClubWirePiece);
        // The tuple assignment above has already exchanged the held references, so the save
        // records the new layout while the pieces are still moving.
        SetSave();
        _firstPoint = null;
        _secondPoint = null;

        // CheckWin runs after one second, once both half-second moves have finished.
        Invoke(nameof(CheckWin), 1);
    }

    private void SetSave()
    {
        foreach (var point in _clubWirePoints)
        {
            // Keys are slot positions in _clubWirePoints and values are positions in
            // _clubWirePieces, the same indices LoadGame reads back.
            var pointNumber = _clubWirePoints.IndexOf(point);
            if (!_stateController.setPieces.ContainsKey(pointNumber))
            {
                _stateController.setPieces.Add(pointNumber, _clubWirePieces.IndexOf(point.SetClubWirePiece));
            }
            else
            {
                _stateController.setPieces[pointNumber] = _clubWirePieces.IndexOf(point.SetClubWirePiece);
            }
        }

        SaveState();
    }

    private void CheckSpark(int index)
    {
        // Sparks show only when every slot from 0 up to index holds its correct piece; for index
        // 2, slots 2, 1 and 0 must all match.
        for (var i = index; i >= 0; i--)
        {
            if (_clubWirePoints[i].SetClubWirePiece != _clubWirePoints[i].CorrectClubWirePiece)
                return;
        }

        // The left spark needs a slot at index - 1 whose piece is this piece's correct left
        // neighbour.
        if (index - 1 >= 0 && (_clubWirePoints[index].SetClubWirePiece.CorrectToTheLeft ==
                               _clubWirePoints[index - 1].SetClubWirePiece))
        {
            _clubWirePoints[index].SetClubWirePiece.LeftSpark();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_matchAudio);
        }

        // The bound keeps the right lookup in range; with 5 slots, index 4 has no right neighbour.
        if (index + 1 <= _clubWirePoints.Count - 1 && (_clubWirePoints[index].SetClubWirePiece.CorrectToTheRight ==
                                                       _clubWirePoints[index + 1].SetClubWirePiece))
        {
            _clubWirePoints[index].SetClubWirePiece.RightSpark();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_matchAudio);
        }
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName,
                JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    protected override void SetDefaultState()
    {
        _stateController.setPieces = new Dictionary<int, int>();
    }

    protected override void LoadGame()
    {
        // Only saved slots are moved; slots absent from the dictionary keep their scene piece.
        foreach (var piece in _stateController.setPieces)
        {
            _clubWirePoints[piece.Key].SetClubWirePiece = _clubWirePieces[piece.Value];
            _clubWirePoints[piece.Key].SetClubWirePiece.transform.position =
                _clubWirePoints[piece.Key].transform.position;
            _clubWirePoints[piece.Key].SetClubWirePiece.transform.rotation =
                _clubWirePoints[piece.Key].transform.rotation;
        }
    }

    public override void SkipMg()
    {
        StartCoroutine(SkipCoroutine());
    }

    public override void ResetMg()
    {
        StartCoroutine(ResetCoroutine());
    }

    protected override void CheckWin()
    {
        // Every slot has to match; then all slots are locked against further presses.
        foreach (var point in _clubWirePoints)
        {
            if (point.SetClubWirePiece != point.CorrectClubWirePiece)
                return;
        }

        foreach (var point in _clubWirePoints)
        {
            point.IsLocked = true;
        }

        Win();
    }

    protected override void Win()
    {
        EndGame();
    }

    #region Debug

    private IEnumerator SkipCoroutine()
    {
        LockController.Instance.Lock(this);
        foreach (var point in _clubWirePoints)
        {
            point.SetCorrectClubPiece();
        }

        yield return new WaitForSeconds(1);
        Win();
    }

    private IEnumerator ResetCoroutine()
    {
        LockController.Instance.Lock(this);
        foreach (var point in _clubWirePoints)
        {
            point.ResetClubPiece();
        }

        // An empty dictionary makes LoadGame move nothing, so after a reset the initial pieces
        // stay in place.
        SetDefaultState();
        SaveState();
        yield return new WaitForSeconds(1f);
        LockController.Instance.UnLock(this);
    }

    #endregion
}
