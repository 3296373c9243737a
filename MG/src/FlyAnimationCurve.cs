/*
 * Plays the attached particle system on Awake when special effects are on, and destroys its object
 * when the game returns to the main menu.
 */
using UnityEngine;

public class FlyAnimationCurve : MonoBehaviour
{
    [SerializeField] AnimationCurve _xCurve;

    public AnimationCurve XCurve { get => _xCurve; private set => _xCurve = value; }

    private void Awake()
    {
        Settings.Instance.OnGoToMainMenu += SelfDestroy;
        if (Settings.Instance.OtherSettingsCurrent.SpecialEffects)
        {
            GetComponent<ParticleSystem>().Play();
        }
    }

    private void SelfDestroy()
    {
        Destroy(gameObject);
    }
    private void OnDestroy()
    {
        // Unsubscribing stops the settings event from calling into a destroyed object.
        Settings.Instance.OnGoToMainMenu -= SelfDestroy;
    }
}
