/*
 * Tracks which AimTarget the aim's trigger collider overlaps and wires the shoot button, so a
 * press while a target is overlapped destroys the spawner's stone and asks for the next one. The
 * bool overload only swaps the aim sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimController : MonoBehaviour
{
    [SerializeField]
    private StoneSpawner _setStoneSpawner;
    [SerializeField]
    private SpriteRenderer _aimRenderer;
    [SerializeField]
    private Sprite _leftAim;
    [SerializeField]
    private Sprite _rightAim;
    [SerializeField]
    private Button _shootButton;
    private AimTarget _setAim = default;
    public void SetAim()
    {
        _shootButton.onClick.AddListener(() =>
        {
            // The check runs when the button is pressed, so it sees whichever target is overlapped
            // at that moment.
            if (_setAim)
            {
                _setStoneSpawner.DestroyStone(spawnNext: true);
            }
        });
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        // TryGetComponent writes null into _setAim when the entered object has no AimTarget, so
        // entering any other collider clears the target.
        col.gameObject.TryGetComponent(out _setAim);
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        // The target is cleared only when the exiting object is the stored one, so leaving an
        // older overlap does not drop a newer target.
        if(other.gameObject.TryGetComponent(out AimTarget exited) && exited == _setAim)
        {
            _setAim = null;
        }
    }

    public void SetAim(bool isRight)
    {        
        _aimRenderer.sprite = isRight ? _rightAim : _leftAim;
    }

    private void OnDestroy()
    {
        _shootButton.onClick.RemoveAllListeners();
    }
}
