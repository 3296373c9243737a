/*
 * Drives one popup slot: it fills the icon and texts from an achievement or a collectible, slides
 * in, waits, slides back out, and then reports itself free through IsShown. Hovering pauses the
 * wait, and a click opens the BonusRoom scene or switches it to the matching tab. For achievements
 * it can also request the achievements tutorial and hold the popup until that tutorial reports
 * done.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AchievementsViewSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private TextMeshProUGUI _name;
    [SerializeField]
    private TextMeshProUGUI _description;

    private bool _isShown;
    /// <summary>
    /// Seconds the slot has stayed fully shown; it only advances while not paused.
    /// </summary>
    private float _timer;
    private bool _isPause;

    /// <summary>
    /// _mustShowTutorial means the tutorial is still due; _waitingForTutorial holds the timer while
    /// the tutorial is on screen.
    /// </summary>
    private bool _waitingForTutorial;
    private bool _mustShowTutorial;

    /// <summary>
    /// The BonusRoom tab a click opens; set by SetSlotValues and reset to DEFAULT when the slot
    /// hides.
    /// </summary>
    private BONUSROOMMODE _mode;

    private float _width;
    private float _startXposition;

    public bool IsShown { get => _isShown; private set => _isShown = value; }

    public void Init()
    {
        // The resting x and the width set the slide range, from _startXposition to _startXposition
        // + _width.
        _startXposition = transform.localPosition.x;
        _width = GetComponent<RectTransform>().rect.width;
        gameObject.SetActive(false);
    }

    public void Show(AchievementDataSlot data)
    {
        // Set before the coroutine runs, so AchievementsViewController skips this slot from now
        // on.
        _isShown = true;
        AudioSystem.Instance.PlayEffectSound(CommonSounds.achievement_show);
        if (data is AchievementData)
        {
            SetSlotValues(data as AchievementData);
        }
        else if (data is CollectibleData)
        {
            SetSlotValues(data as CollectibleData);
        }
        gameObject.SetActive(true);
        StartCoroutine(ShowCoroutine());
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isPause = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isPause = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        string sceneName = SceneTransition.Instance.CurrentSceneName;

        // Outside BonusRoom, the mode is stored for the room to open with before the scene switch.
        // Inside it, the tab changes only if it isn't already showing this mode.
        if (sceneName != "BonusRoom")
        {
            BonusRoom.BonusRoomController.LoadingMode = _mode;
            SceneTransition.SwitchToScene("BonusRoom", null, false);
        }
        else if (sceneName == "BonusRoom" && BonusRoom.BonusRoomController.LoadingMode != _mode)
        {
            if (_mode == BONUSROOMMODE.ACHIEVEMENTS)
            {
                BonusRoom.BonusRoomController.Instance.OnAchievementsButton();
            }
            else
            {
                BonusRoom.BonusRoomController.Instance.OnCollectiblesButton();
            }
        }
    }

    private void SetSlotValues(AchievementData data)
    {
        _mode = BONUSROOMMODE.ACHIEVEMENTS;
        _icon.sprite = data.Icon;
        _name.text = LocalizationController.GetLocalizedString("Achievements", data.Name);
        _description.text = LocalizationController.GetLocalizedString("Achievements", data.Description);
    }

    private void SetSlotValues(CollectibleData data)
    {
        _mode = BONUSROOMMODE.COLLECTIBLES;
        _icon.sprite = data.CollectibleIcon;
        _name.text = LocalizationController.GetLocalizedString("Collectibles", data.LocalizationKey);
        // The description is the localized prefix followed by the collectible count text.
        _description.text = LocalizationController.GetLocalizedString("Interface", "NewCollectible")
            + data.CollectiblesCountForPanel;

    }

    IEnumerator ShowCoroutine()
    {
        // Decided once per show: the tutorial is due if it hasn't been read and tutorials are
        // enabled in the settings.
        if (_mode == BONUSROOMMODE.ACHIEVEMENTS)
            _mustShowTutorial = !InterfaceController.Instance.Tutorials.IsTutorialRead("AchievementsTutorial")
                && Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.TUTORIAL];

        Vector3 offset = new Vector3(600.0f, 0.0f, 0.0f);
        Transform pos = gameObject.transform;
        _timer = 0.0f;

        Vector3 currentPosition = pos.localPosition;
        // Slides right at 600 units per second until the resting x plus the width is reached, then
        // snaps exactly there to remove any overshoot; a 300-wide slot takes about half a second.
        while (pos.localPosition.x < _startXposition + _width)
        {
            currentPosition = pos.localPosition;
            pos.localPosition = currentPosition + offset * Time.deltaTime;
            yield return null;
        }

        currentPosition.x = _startXposition + _width;
        pos.localPosition = currentPosition;
        // Stays for 2 seconds of counted time. Time under the pointer does not count, and for
        // achievements neither does time while the tutorial is open.
        while (_timer < 2.0f)
        {
            if (_mode == BONUSROOMMODE.ACHIEVEMENTS)
            {
                // The tutorial is requested only once per show, and OnTutorialDone clears both
                // flags, so later shows skip it.
                if (!_waitingForTutorial && _mustShowTutorial)
                {
                    _waitingForTutorial = true;
                    InterfaceController.Instance.ShowTutorialRequest("AchievementsTutorial");
                    ShowTutorialHandler.OnDone += OnTutorialDone;
                }
                if (!_isPause && !_waitingForTutorial)
                {
                    _timer += Time.deltaTime;
                }
            }
            else if (!_isPause)
            {
                _timer += Time.deltaTime;
            }
            yield return null;
        }
        AudioSystem.Instance.PlayEffectSound(CommonSounds.achievement_hide);
        // Slides back at the same speed and snaps to the resting x; only then is the slot marked
        // free and hidden.
        while (pos.localPosition.x > _startXposition)
        {
            currentPosition = pos.localPosition;
            pos.localPosition = currentPosition - offset * Time.deltaTime;
            yield return null;
        }

        currentPosition.x = _startXposition;
        pos.localPosition = currentPosition;
        _mode = BONUSROOMMODE.DEFAULT;
        _isShown = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Handler for ShowTutorialHandler.OnDone, subscribed in ShowCoroutine. A name starting with
    /// AchievementsTutorial releases the hold and unsubscribes the handler.
    /// </summary>
    private void OnTutorialDone(string tutorialName)
    {
        // Other tutorials finishing leave the wait and the handler in place.
        if (tutorialName.StartsWith("AchievementsTutorial"))
        {
            ShowTutorialHandler.OnDone -= OnTutorialDone;
            _waitingForTutorial = false;
            _mustShowTutorial = false;
        }
    }
}
