/*
 * Activates or deactivates a set of effect GameObjects to match the special-effects option,
 * syncing in Awake and on every options change until destroyed.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SpecialEffectsParticles : SettingsListener
{
    [SerializeField] private GameObject[] _fxGameObjects;

    public GameObject[] FXGameObjects
    {
        get { return _fxGameObjects; }
        set { _fxGameObjects = value; }
    }

    private void Awake()
    {
        if (_fxGameObjects == null || _fxGameObjects.Length == 0)
        {
            Debug.LogWarning("SpecialEffectsParticles has an empty array. Add elements to the list or delete the object.", this.gameObject);
        }
        // Listens to OnOptionsChanged rather than the game-mode event, and applies the current
        // value at once.
        Settings.Instance.OnOptionsChanged += UpdateState;
        UpdateState();
    }

    protected override void OnSettingsChanged()
    {
        UpdateState();
    }

    public override void UpdateState()
    {
        bool isActive = Settings.Instance.OtherSettingsCurrent.SpecialEffects;
        foreach (GameObject fxObject in _fxGameObjects)
        {
            // Objects already in the wanted state are left alone.
            if (fxObject.activeSelf != isActive)
            {
                fxObject.SetActive(isActive);
            }
        }
    }


    private void OnDestroy()
    {
        Settings.Instance.OnOptionsChanged -= UpdateState;
    }
}
