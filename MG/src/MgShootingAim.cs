/*
 * Tracks what the aim overlaps and shows it in the sprite. Entering a green target enables
 * shooting, stores the collider's parent as the target and shows sprite 0; entering a yellow one
 * only shows sprite 1. Leaving any collider clears the target and shows sprite 2, and state keeps
 * the last sprite index.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MgShootingAim : PointerEventsHandler
{
    [SerializeField] private Sprite[] _aimSprites;
    
    public bool canShoot;
    public GameObject target;
    private Image _aimImage;
    
    public int state;

    private void Awake()
    {
        _aimImage = GetComponent<Image>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.TryGetComponent(out MgShootingTarget trg))
        {
            switch (trg.type)
            {
                case TargetType.green:
                    canShoot = true;
                    target = collision.transform.parent.gameObject;
                    ChangeAim(0);
                    break;
                case TargetType.yellow:
                    ChangeAim(1);
                    break;
                default:
                    break;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        canShoot = false;
        target = null;
        ChangeAim(2);
    }

    public void ChangeAim(int idx)
    {
        state = idx;
        _aimImage.sprite = _aimSprites[idx];
    }

    public void ResetTarget()
    {
        // Passing null works because the exit handler never reads its argument.
        OnTriggerExit2D(null);
    }
}
