/*
 * Spawns stones one at a time and handles how each one ends. DestroyStone, the dodge, flings the
 * current stone to the aimed side, reports the dodge and queues the next stone. TakeDamage flashes
 * a damage overlay when a stone arrives. The aimed side alternates after each dodge and is shown
 * through the aim manager. Spawning is delayed by half a second and stops once four stones are
 * dodged.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StoneSpawner : MonoBehaviour
{
    [SerializeField] private StoneMovement _stoneMovement;
    [SerializeField] private Transform _spawnPoint;
    [SerializeField] private Transform _floorPoint;
    [SerializeField] private Transform _stonePoint;
    [SerializeField] private Transform _leftDodgePoint;
    [SerializeField] private Transform _rightDodgePoint;
    
    [SerializeField] private Image _damageImage;
    [SerializeField] private AimManager _aimManager;
    [SerializeField] private MgDodgingStonesManager _mgDodgingStonesManager;
    
    [SerializeField] private AudioClip _spawnSound;
    [SerializeField] private AudioClip _destroyStone;
    [SerializeField] private AudioClip _getHit;
    
    private StoneMovement _spawnedStone;
    /// <summary>
    /// Side for the current stone; flips after each dodge that spawns the next stone.
    /// </summary>
    private bool _isRight;
    /// <summary>
    /// Blocks further dodges for 1.5 s after one, and stays set when spawnNext is false.
    /// </summary>
    private bool _inputLocked;
    public Transform FloorPoint => _floorPoint;
    public Transform StonePoint => _stonePoint;
    
    public void SetStoneSpawner()
    {
       SpawnStone();
       _aimManager.SetAimManager();
    }
    
    public void SpawnStone()
    {
        StartCoroutine(SpawnDelay());
    }

    public void TakeDamage()
    {
        _aimManager.SetPosition(_isRight);
        // The overlay fades to 0.9 alpha and back, taking one second in total.
        _damageImage.DOFade(.9f, 0.5f).OnComplete(() =>
        {
            _damageImage.DOFade(0f, 0.5f);
        });
        
        AudioSystem.Instance.PlayEffectSound(_getHit);
    }

    public void DestroyStone(bool spawnNext = true)
    {
        // Nothing happens while locked or before the first stone exists.
        if (_inputLocked || _spawnedStone == null) return;
        _inputLocked = true;
        
        AudioSystem.Instance.PlayEffectSound(_destroyStone);
        
        _aimManager.SetPosition(_isRight);
        _mgDodgingStonesManager.StoneDodged(_isRight);

        _spawnedStone.StoneDodged = true;
        
        var dodgePosition = _isRight ? _rightDodgePoint.position : _leftDodgePoint.position;
      
        _spawnedStone.transform.DOKill();
        // A local copy makes the callback kill this stone even after _spawnedStone refers to the
        // next one.
        var dodgedStone = _spawnedStone;
        dodgedStone.transform.DOMove(dodgePosition, 0.5f).SetEase(Ease.Flash).OnComplete(() =>
        {
            dodgedStone.Kill();
        });

        if (!spawnNext) return;
        
        SpawnStone();
        // The side flips right away, while the next stone appears only after SpawnDelay's half
        // second.
        _isRight = !_isRight;
        
        StartCoroutine(UnlockInput());

    }
    private IEnumerator UnlockInput()
    {
        yield return new WaitForSeconds(1.5f);
        _inputLocked = false;
    }
    private IEnumerator SpawnDelay()
    {
        yield return new WaitForSeconds(0.5f);

        // Checked after the delay, so the dodge that reaches four does not create another stone.
        if (_mgDodgingStonesManager.StonesDodged >= 4) yield break;
        
        _spawnedStone = Instantiate(_stoneMovement, _spawnPoint.position, Quaternion.identity, transform);
        _spawnedStone.StoneSpawner = this;
        
        AudioSystem.Instance.PlayEffectSound(_spawnSound);
    }
}
