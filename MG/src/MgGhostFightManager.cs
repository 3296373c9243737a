/*
 * Runs a match-3 fight in which each popped piece adds 0.1 to the player's and/or the enemy's bar
 * for that piece type, and triggers attack animations, particles and sounds. Progress lives in a
 * serializable controller that is restored from saved data or saved in story mode. The player wins
 * when every player bar reaches 1. When three or more enemy bars reach 1, the board and bars reset
 * and a fail animation plays. LoadGame turns on board input and the pop subscription; Win and
 * ResetMg remove the subscription.
 */
using Newtonsoft.Json;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MgGhostFightManager : MgManager
{
    [SerializeField]
    private GhostFightPanel _enemyPanel;

    [SerializeField]
    private GhostFightPanel _playerPanel;

    [SerializeField]
    private Board _match3Board;

    [Header("SkeletalAnimations")]

    [SerializeField]
    private SkeletonAnimation _playerAnimation;

    [SerializeField]
    private string _playerAttackName;

    [SerializeField]
    private string _playerAttackedName;

    [SerializeField]
    private string _playerStaticName;

    [SerializeField]
    private SkeletonAnimation _enemyAnimation;

    [SerializeField]
    private string _enemyAttackName;

    [SerializeField]
    private string _enemyAttackedName;

    [SerializeField]
    private string _enemyStaticName;

    [SerializeField]
    [Header("SkeletalAnimations")]
    private SkeletonAnimation _failSkeleton;

    [SerializeField]
    private string _failAttackName;

    [SerializeField]
    private string _failStaticName;

    [Header("Visual Effects")]

    [SerializeField]
    private ParticleSystem _playerParticle;

    [SerializeField]
    private ParticleSystem _enemyParticle;

    [Header("Audio Effects")]

    [SerializeField]
    private AudioClip _playerAttackSound;

    [SerializeField]
    private AudioClip _enemyAttackSound;

    /// <summary>
    /// Holds setPieces and the two per-type fill dictionaries; this whole object is what gets saved
    /// as JSON.
    /// </summary>
    private MgGhostFightController _stateController;

    /// <summary>
    /// Shared lock for all skeleton animations: while it is set, PlayAnimation starts nothing, and
    /// AnimationRoutine clears it when the switch time passes.
    /// </summary>
    private bool isAnimationPlaying;

    private void Start()
    {
        StartGame(true);

        _stateController = new MgGhostFightController();
        
        // In story mode a saved controller replaces the fresh one. Otherwise, and on the first
        // story run, a default state is built and saved, and the start sound plays.
        if(PlayerInfo.Instance.IsStoryMode)
        {
            if (SaverAdapter.HasKey(_mgName))
            {
                _stateController = JsonConvert.DeserializeObject<MgGhostFightController>(SaverAdapter.GetString(_mgName));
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

        // LoadGame must run after the state is chosen, because it adds missing rows to whichever
        // dictionaries are in use.
        LoadGame();
        CheckWin();
    }

    private void OnPiecePopped(List<GamePiece> pieces)
    {
        foreach (GamePiece item in pieces)
        {
            // A piece type can be a key in both dictionaries; then both branches run for the same
            // piece.
            if (_stateController.playerPanel.ContainsKey(item.SetPieceType))
            {
                _stateController.playerPanel[item.SetPieceType] += 0.1f;
                _playerPanel.FillRow(item.SetPieceType, _stateController.playerPanel[item.SetPieceType]);

                // The local flag records whether either animation started, and copying it to the
                // field blocks further animations until AnimationRoutine clears it.
                bool isAnimationPlaying = false;
                isAnimationPlaying |= PlayAnimation(_playerAnimation, _playerAttackName, _playerStaticName, false, 1f);
                isAnimationPlaying |= PlayAnimation(_enemyAnimation, _enemyAttackedName, _enemyStaticName, false, 1f);
                this.isAnimationPlaying = isAnimationPlaying;

                PlayVFX(_playerParticle);

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerAttackSound);
            }
                

            if (_stateController.enemyPanel.ContainsKey(item.SetPieceType))
            {
                _stateController.enemyPanel[item.SetPieceType] += 0.1f;
                _enemyPanel.FillRow(item.SetPieceType, _stateController.enemyPanel[item.SetPieceType]);

                bool isAnimationPlaying = false;
                isAnimationPlaying |= PlayAnimation(_enemyAnimation, _enemyAttackName, _enemyStaticName, false, 1f);
                isAnimationPlaying |= PlayAnimation(_playerAnimation, _playerAttackedName, _playerStaticName, false, 1f);
                this.isAnimationPlaying = isAnimationPlaying;

                PlayVFX(_enemyParticle);

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enemyAttackSound);
            }
            // Each piece is popped after its bars are updated; saving and the win check run once
            // for the whole batch.
            item.Pop();
        }
        SaveState();
        CheckWin();
    }

    private void PlayVFX(ParticleSystem effect)
    {
        if (isAnimationPlaying)
        {
            return;
        }

        StartCoroutine(PlayVFXRoutine(effect));
    }

    private IEnumerator PlayVFXRoutine(ParticleSystem effect)
    {
        effect.gameObject.SetActive(true);
        // Keeps the effect active for its main duration plus half a second, then hides it again.
        yield return new WaitForSeconds(effect.main.duration + 0.5f);
        effect.gameObject.SetActive(false);
    }

    /// <summary>
    /// This overload waits for the animation's own length from the skeleton data before switching
    /// back to the idle pose; CheckWin uses it for the fail animation.
    /// </summary>
    private bool PlayAnimation(SkeletonAnimation setAnimation, string name, string staticName, bool isLooped)
    {
        if (setAnimation == null || isAnimationPlaying)
        {
            return false;
        }

        StartCoroutine(AnimationRoutine(setAnimation, name, staticName, isLooped, setAnimation.Skeleton.Data.FindAnimation(name).Duration));
        return true;
    }


    /// <summary>
    /// Returns true only when the coroutine was started, which tells callers whether the animation
    /// lock should be taken.
    /// </summary>
    private bool PlayAnimation(SkeletonAnimation setAnimation, string name, string staticName, bool isLooped, float timeToSwitch)
    {
        if (setAnimation == null || isAnimationPlaying)
        {
            return false;
        }

        StartCoroutine(AnimationRoutine(setAnimation, name, staticName, isLooped, timeToSwitch));
        return true;
    }

    private IEnumerator AnimationRoutine(SkeletonAnimation setAnimation, string name, string staticName, bool isLooped, float timeToSwitch)
    {
        setAnimation.state.SetAnimation(0, name, isLooped);

        yield return new WaitForSeconds(timeToSwitch);

        // Goes back to the static animation, looping on track 0, and releases the animation lock.
        setAnimation.state.SetAnimation(0, staticName, true);
        isAnimationPlaying = false;
    }

    protected override void SaveState()
    {
        // Outside story mode nothing is saved, so a non-story session always starts from the
        // default state.
        if(PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    /// <summary>
    /// Empties the dictionaries; LoadGame then adds a 0 entry for each panel row.
    /// </summary>
    protected override void SetDefaultState()
    {
        _stateController.setPieces = new Dictionary<int, int>();
        _stateController.playerPanel = new Dictionary<PieceType, float>();
        _stateController.enemyPanel = new Dictionary<PieceType, float>();
    }

    protected override void LoadGame()
    {
        foreach (var item in _playerPanel.Rows)
        {
            // Saved data may lack a type that a row now has, so a missing key is added at 0 before
            // the row is filled.
            if(!_stateController.playerPanel.ContainsKey(item.Type))
            {
                _stateController.playerPanel.Add(item.Type, 0f);
            }

            _playerPanel.FillRow(item.Type, _stateController.playerPanel[item.Type]);
        }

        foreach (var item in _enemyPanel.Rows)
        {
            if (!_stateController.enemyPanel.ContainsKey(item.Type))
            {
                _stateController.enemyPanel.Add(item.Type, 0f);
            }

            _enemyPanel.FillRow(item.Type, _stateController.enemyPanel[item.Type]);
        }

        // ResetMg also calls this, which is why ResetMg unsubscribes first.
        _match3Board.IsPlayerInputEnabled = true;
        _match3Board.OnPiecesPopped += OnPiecePopped;
    }

    /// <summary>
    /// Sets every player bar to 1 and saves, so CheckWin ends the game, unless three enemy bars are
    /// already full, since that check runs first.
    /// </summary>
    public override void SkipMg()
    {
        foreach (var item in _playerPanel.Rows)
        {
            _stateController.playerPanel[item.Type] = 1;
            _playerPanel.FillRow(item.Type, _stateController.playerPanel[item.Type]);
        }

        SaveState();
        CheckWin();
    }

    public override void ResetMg()
    {
        // Unsubscribing here, before LoadGame subscribes again, keeps OnPiecePopped attached only
        // once.
        _match3Board.OnPiecesPopped -= OnPiecePopped;
        StartCoroutine(_match3Board.ResetBoard());
        SetDefaultState();
        LoadGame();
        SaveState();
    }


    protected override void CheckWin()
    {
        // Example: enemy values 1, 1.05, 1 and 0.4 give three full bars, so the game resets and no
        // win check is made.
        if(_stateController.enemyPanel.Values.Where(enemyPanel => enemyPanel >= 1).Count() >= 3)
        {
            ResetMg();
            // The fail animation starts after the reset and is skipped if another animation still
            // holds the lock.
            PlayAnimation(_failSkeleton, _failAttackName, _failStaticName, false);
            return;
        }

        // Any player bar under 1 stops the check. If there are no player entries, the loop passes
        // and Win runs.
        foreach (var item in _stateController.playerPanel.Values)
        {
            if(item < 1)
            {
                return;
            }
        }

        Win();
    }

    protected override void Win()
    {
        _match3Board.IsPlayerInputEnabled = false;
        _match3Board.OnPiecesPopped -= OnPiecePopped;

        // Stops this component's coroutines, including pending effect and animation-switch
        // routines, before the board's own routines are stopped.
        StopAllCoroutines();
        _match3Board.StopRoutines();

        EndGame();
    }
}
