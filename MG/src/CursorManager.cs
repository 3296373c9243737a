/*
 * Chooses and drives the mouse cursor image for a cursor type, and keeps one instance alive across
 * scenes. ShowCursor decides in this order: NULL hides the cursor; outside the interface, with
 * cursor changes turned off, the default is used; with the OS-cursor option on, the platform
 * textures are used; otherwise a static texture, a frame animation or a moving arrow comes from
 * the inspector dictionaries. Animations run as coroutines, and every ShowCursor call stops them
 * first so only one runs. Settings events update the two option flags read from Settings.Instance.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Скрипт для изменения картинки курсора в зависимости от ситуации.
/// Порядок покаждого объекта ставится в инспекторе.
/// Назначение скрипта: включить необходимую анимацию карвинки курсора.
/// Решения понять, какую кратинку ставить, принимает InteractableObject, HotspotManager, CursorManager.
/// </summary>
public class CursorManager : SerializedMonoBehaviour
{
    public static CursorManager Instance;

    /// <summary>
    /// ShowCursor checks the static table first, then the frame-animated table, then the arrow
    /// table, so a type listed in several tables uses the first one that has it.
    /// </summary>
    [OdinSerialize]
    Dictionary<CURSORTYPE, Texture2D> _arrowCursors;
    [OdinSerialize]
    Dictionary<CURSORTYPE, Texture2D> _nonAnimatedCursors;
    [OdinSerialize]
    Dictionary<CURSORTYPE, List<Texture2D>> _frameAnimatedCursors;
    /// <summary>
    /// Hotspot per type; Start fills missing entries with zero so later lookups find an entry.
    /// </summary>
    [OdinSerialize]
    Dictionary<CURSORTYPE, Vector2> _cursorsHotspots;

    Dictionary<CURSORTYPE, Texture2D> _windowsCursors;
    Dictionary<CURSORTYPE, Texture2D> _macosCursors;

    [SerializeField]
    Texture2D _windowsUpCursor;
    [SerializeField]
    Texture2D _windowsHandCursor;
    [SerializeField]
    Texture2D _windowsSizeAllCursor;
    [SerializeField]
    Texture2D _macosHandCursor;
    [SerializeField]
    Texture2D _macosSizeAllCursor;

    /// <summary>
    /// Mirrors the ICONCHANGE game-mode option; when it is false, requests outside the interface
    /// fall back to the default cursor.
    /// </summary>
    bool _doesCursorChange = false;
    /// <summary>
    /// True when custom icons are turned off in the settings, which selects the platform cursor
    /// tables.
    /// </summary>
    bool _isOSCursor = false;

    #region Documentation
    public void ReadDocumentationOnConfluence() => Application.OpenURL(@"https://docs.example/wiki/spaces/PH/pages/378437635");
    #endregion

	public bool IsOverInterface { get => _isOverInterface; set => _isOverInterface = value; }

	private bool _isOverInterface;

    // Use this for initialization
    void Start()
    {
        // A second instance destroys its own GameObject, and the first one to reach Start is kept.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        _doesCursorChange = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.ICONCHANGE];
        Settings.Instance.OnGameModeSettingsChanged += OnCursorSettingsChanged;

        // Without current other settings, the OS-cursor flag stays false until the options change.
        if (Settings.Instance.OtherSettingsCurrent != null)
        {
            _isOSCursor = !Settings.Instance.OtherSettingsCurrent.CustomIcons;
        }
        Settings.Instance.OnOptionsChanged += OnOSCursorSettingChanged;

        // A null texture, as for DEFAULT, makes Cursor.SetCursor use the system cursor; a type
        // missing from these tables would throw KeyNotFoundException in SetOSCursor.
        _windowsCursors = new Dictionary<CURSORTYPE, Texture2D> {
                    { CURSORTYPE.UP, _windowsUpCursor },
                    { CURSORTYPE.DOWN, _windowsSizeAllCursor },
                    { CURSORTYPE.LEFT, _windowsSizeAllCursor },
                    { CURSORTYPE.RIGHT, _windowsSizeAllCursor },
                    { CURSORTYPE.DEFAULT, null},
                    { CURSORTYPE.LOUPE, _windowsSizeAllCursor },
                    { CURSORTYPE.GET, _windowsHandCursor },
                    { CURSORTYPE.FINGER, _windowsHandCursor },
                    { CURSORTYPE.QUESTION, _windowsSizeAllCursor },
                    { CURSORTYPE.USE, _windowsHandCursor },
                    { CURSORTYPE.DLG, _windowsSizeAllCursor },
                };

        _macosCursors = new Dictionary<CURSORTYPE, Texture2D> {
                    { CURSORTYPE.UP, _macosSizeAllCursor },
                    { CURSORTYPE.DOWN, _macosSizeAllCursor },
                    { CURSORTYPE.LEFT, _macosSizeAllCursor },
                    { CURSORTYPE.RIGHT, _macosSizeAllCursor },
                    { CURSORTYPE.DEFAULT, null},
                    { CURSORTYPE.LOUPE, _macosSizeAllCursor },
                    { CURSORTYPE.GET, _macosHandCursor },
                    { CURSORTYPE.FINGER, _macosHandCursor },
                    { CURSORTYPE.QUESTION, _macosSizeAllCursor },
                    { CURSORTYPE.USE, _macosHandCursor },
                    { CURSORTYPE.DLG, _macosSizeAllCursor }
                };

        // Must run before SetDefaultCursor, which reads the hotspot table.
        CheckHotspots();

        SetDefaultCursor();
    }

    /// <summary>
    /// Устанавливает курсор определенного типа.
    /// </summary>
    /// <param name="cursorType">Тип курсора.</param>
    /// <param name="isInterface">Находится ли курсор над интерфейсом.</param>
    public void ShowCursor(CURSORTYPE cursorType = CURSORTYPE.DEFAULT, bool isInterface = false)
    {
        // Stops any running frame or arrow animation so an old coroutine does not overwrite the
        // new cursor.
        StopAllCoroutines();

        if (cursorType == CURSORTYPE.NULL)
        {
            Cursor.visible = false;
            return;
        }

        Cursor.visible = true;

        if (!isInterface && !_doesCursorChange)
        {
            SetDefaultCursor();
            return;
        }

        if (_isOSCursor)
        {
            SetOSCursor(cursorType, isInterface);
            return;
        }

        if (_nonAnimatedCursors.ContainsKey(cursorType))
        {
            Cursor.SetCursor(_nonAnimatedCursors[cursorType], _cursorsHotspots[cursorType], CursorMode.ForceSoftware);
            return;
        }

        if (_frameAnimatedCursors.ContainsKey(cursorType))
        {
            StartCoroutine(SwitchCursorFrames(cursorType));
            return;
        }

        if (_arrowCursors.ContainsKey(cursorType))
        {
            StartCoroutine(MoveArrowCursor(cursorType));
        }
    }

    private IEnumerator SwitchCursorFrames(CURSORTYPE cursorType)
    {
        var frames = _frameAnimatedCursors[cursorType];
        var hotspot = _cursorsHotspots[cursorType];
        var index = -1;

        while (true)
        {
            // Starts at -1 so the first frame shown is frame 0, then wraps: with 3 frames the
            // order is 0, 1, 2, 0. The list must not be empty, since modulo by zero throws.
            // Realtime waits keep the animation running while the time scale is 0.
            index = (index + 1) % frames.Count;
            Cursor.SetCursor(frames[index], hotspot, CursorMode.ForceSoftware);

            yield return new WaitForSecondsRealtime(0.15f);
        }
    }

    private IEnumerator MoveArrowCursor(CURSORTYPE cursorType)
    {
        var cursorHotspot = _cursorsHotspots[cursorType];
        var texture = _arrowCursors[cursorType];
        Cursor.SetCursor(texture, cursorHotspot, CursorMode.ForceSoftware);

        var offset = 0;
        var direction = 1;
        while (true)
        {
            // Offset goes 1, 2, 3, 4, 0 and then, under C#'s signed modulo, -1, -2, -3, -4, 0,
            // with the direction flipping at each 0. The hotspot adds each offset, so it drifts 10
            // pixels over the first five steps and back 10 over the next five, returning to where
            // it started.
            offset = (offset + direction) % 5;
            if (offset == 0)
            {
                direction = -direction;
            }

            if (cursorType == CURSORTYPE.UP || cursorType == CURSORTYPE.DOWN)
            {
                cursorHotspot += new Vector2(0f, offset);
            }
            else
            {
                cursorHotspot += new Vector2(offset, 0f);
            }
            Cursor.SetCursor(texture, cursorHotspot, CursorMode.ForceSoftware);

            yield return new WaitForSecondsRealtime(0.07f);
        }
    }

    void OnCursorSettingsChanged() => _doesCursorChange = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.ICONCHANGE];
    void OnOSCursorSettingChanged()
    {
        // Unlike the game-mode handler, this one reapplies the default cursor immediately.
        _isOSCursor = !Settings.Instance.OtherSettingsCurrent.CustomIcons;
        SetDefaultCursor();
    }

    void SetDefaultCursor()
    {
        if (_isOSCursor)
        {
            // A null texture restores the system cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
            return;
        }

        if (_nonAnimatedCursors.ContainsKey(CURSORTYPE.DEFAULT))
        {
            Cursor.SetCursor(_nonAnimatedCursors[CURSORTYPE.DEFAULT], _cursorsHotspots[CURSORTYPE.DEFAULT], CursorMode.ForceSoftware);
            return;
        }

        if (_frameAnimatedCursors.ContainsKey(CURSORTYPE.DEFAULT))
        {
            StartCoroutine(SwitchCursorFrames(CURSORTYPE.DEFAULT));
            return;
        }

        if (_arrowCursors.ContainsKey(CURSORTYPE.DEFAULT))
        {
            StartCoroutine(MoveArrowCursor(CURSORTYPE.DEFAULT));
        }
    }

    void SetOSCursor(CURSORTYPE cursorType, bool isInterface)
    {
        var _os = SystemInfo.operatingSystem;
        // Only Windows and macOS are handled; on other systems the cursor is left as it is.
        if (_os.StartsWith("Windows"))
        {
            // With cursor changes off and the pointer not over the interface, null is passed so
            // the plain system cursor shows.
            Cursor.SetCursor((isInterface || _doesCursorChange) ? _windowsCursors[cursorType] : null, Vector2.zero, CursorMode.ForceSoftware);
        }
        else if (_os.StartsWith("Mac"))
        {
            Cursor.SetCursor((isInterface || _doesCursorChange) ? _macosCursors[cursorType] : null, Vector2.zero, CursorMode.ForceSoftware);
        }
    }

    void CheckHotspots()
    {
        foreach (CURSORTYPE type in Enum.GetValues(typeof(CURSORTYPE)))
        {
            // NULL is skipped because it only hides the cursor and never needs a hotspot.
            if (type == CURSORTYPE.NULL) continue;

            if (!_cursorsHotspots.ContainsKey(type))
            {
                Debug.LogWarning($"CursorManager: no hotspot found for {type} cursor.");
                _cursorsHotspots.Add(type, Vector2.zero);
            }
        }
    }
}
