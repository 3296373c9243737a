/*
 * Shows a popup offering travel to a location and acts on the player's choice. ShowWindow fills in
 * the localized name and the mini background image, then shows the panel. The button plays a
 * sound, hides the panel and switches scenes only if the location is unblocked and is not the
 * current area. A press on the panel, or any scene load reported while subscribed, also hides it.
 * The Show override fades a CanvasGroup while holding a LockController lock.
 */
using System.Collections;
using Map;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogGoToLocationController : UIController, IPointerDownHandler
{
    [SerializeField] private Image _locationMiniBack;
    [SerializeField] private TextMeshProUGUI _locationName;

    private string _locationToGo;
    private bool _isInitialized;

    #region Hack

    public Image LocationMiniBack
    {
        get => _locationMiniBack;
        set => _locationMiniBack = value;
    }

    public TextMeshProUGUI LocationName
    {
        get => _locationName;
        set => _locationName = value;
    }

    #endregion

    /// <summary>
    /// Guarded so repeated calls subscribe only once. The scene-load handler is removed when the
    /// main menu is opened.
    /// </summary>
    public void Init()
    {
        if (_isInitialized)
            return;
        _isInitialized = true;

        Settings.Instance.OnGoToMainMenu += UnSubscribe;
        SceneTransition.OnSceneLoaded += OnChangeActiveScene;

    }

    void UnSubscribe()
    {
        SceneTransition.OnSceneLoaded -= OnChangeActiveScene;
    }

    void OnChangeActiveScene(string s)
    {
        Hide();
    }

    public void OnButtonClick()
    {
        AudioSystem.Instance.PlayEffectSound(CommonSounds.go_now);

        Hide();
        
        // The saved name from the last ShowWindow call is checked, so a blocked location or the
        // current area closes the popup without a scene change.
        if (MapManager.Instance.GetAllUnblockedLocations().Contains(_locationToGo) && LocationController.Current.AreaName != _locationToGo)
            SceneTransition.SwitchToScene(_locationToGo);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Hide();
    }

    public void ShowWindow(string locationName)
    {
        _locationToGo = locationName;
        _locationName.text = LocalizationController.GetLocalizedString("Locations", locationName);
        _locationMiniBack.sprite = MiniBackStorage.Instance.GetMiniBackImage(locationName);

        Show();
    }

    protected override IEnumerator Show(bool state, System.Action onComplete = null)
    {
        CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

        // Returning early when alpha already matches the request means no lock is taken and
        // onComplete is not invoked.
        if (state && cGroup.alpha >= 1 || !state && cGroup.alpha <= 0)
            yield break;


        LockController.Instance.Lock(this);

        if (state)
        {
            gameObject.SetActive(true);
        }

        // Alpha moves by 2 per second, so a full fade takes about half a second. The yield comes
        // first, so the first frame of the fade makes no change.
        while (state && cGroup.alpha < 1 || !state && cGroup.alpha > 0)
        {
            yield return null;

            float value = 2 * Time.deltaTime;
            cGroup.alpha += state ? value : -1 * value;
        }

        // Snaps to the exact end value, since the last step can overshoot 0 or 1.
        cGroup.alpha = state ? 1 : 0;

        if (!state)
        {
            gameObject.SetActive(false);
            // The panel is deactivated only after the fade out, and the sprite is cleared so the
            // next ShowWindow sets a fresh one.
            _locationMiniBack.sprite = null;
        }

        LockController.Instance.UnLock(this);

        onComplete?.Invoke();
    }
}
