/*
 * Shows and hides a localized text box by fading its CanvasGroup with DOTween, and fades it out
 * again when the pointer is pressed after it is fully shown. Init must run first, since it caches
 * the CanvasGroup and the table list used in warnings. ShowBbt activates the object, resolves the
 * text and fades in. IsShown only turns true when a fade-in completes, so presses during the fade
 * are ignored. Each new fade kills the running one, so a pending fade-out can no longer deactivate
 * a box that was just shown again.
 */
using System.Collections.ObjectModel;
using DG.Tweening;
using HintSystem;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;

public class BbtController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _textMeshPro;

    /// <summary>
    /// Searched in this order when no table is given, and the first table holding the key wins: a
    /// key in both bbt_level_2 and bbt_features shows the bbt_level_2 text.
    /// </summary>
    private static readonly ReadOnlyCollection<string> _bbtTables = new (new[]
    {
        "bbt_level_1",
        "bbt_level_2",
        "bbt_level_3",
        "bbt_level_4",
        "bbt_invzones",
        "bbt_features",
    });

    private bool _isShown;
    /// <summary>
    /// Set when a box that is already shown gets a new text; it lasts until the next Update, so a
    /// press seen then doesn't fade out the new text.
    /// </summary>
    private bool _isBreak;
    private CanvasGroup _canvasGroup;
    private string _allTablesNames;

    private const float TWEEN_DURATION = 0.4f;

    public event System.Action OnClickAfterShow;

    public bool IsShown => _isShown;

    public static ReadOnlyCollection<string> BbtTables => _bbtTables;

    public void Init()
    {
        _canvasGroup = GetComponent<CanvasGroup>();

        var orthographicSizeScaler = GetComponent<OrthographicSizeScaler>();
        if (orthographicSizeScaler != null)
        {
            orthographicSizeScaler.Init();
        }

        // Builds " bbt_level_1 bbt_level_2 ..." with a leading space, used only in the not-found
        // warning.
        _allTablesNames = string.Empty;
        foreach (var table in _bbtTables)
        {
            _allTablesNames += " " + table;
        }
    }

    private void Update()
    {
        if (_isShown && Pointer.current.press.wasPressedThisFrame)
        {
            if (!_isBreak)
            {
                _canvasGroup.DOKill();
                AnimateBbt(false);
            }
            // Raised on every press while shown, including a press whose fade-out was skipped
            // because of _isBreak.
            OnClickAfterShow?.Invoke();
        }

        _isBreak = false;
    }

    public void ShowBbt(string key, string table, bool isVoiceBbt)
    {
        gameObject.SetActive(true);

        SetText(key, table, isVoiceBbt);

        _canvasGroup.DOKill();

        if (_isShown)
        {
            _isBreak = true;
        }

        AnimateBbt(true);
    }

    public void HideBbt()
    {
        if (gameObject.activeSelf)
        {
            _canvasGroup.DOKill();

            AnimateBbt(false);
        }
    }

    private void AnimateBbt(bool toShow)
    {
        var finalAlpha = toShow ? 1f : 0f;

        _canvasGroup.DOFade(finalAlpha, TWEEN_DURATION)
            .SetUpdate(true) // ignore Time.timeScale = 0
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .OnComplete(() =>
            {
                gameObject.SetActive(toShow);
                _isShown = toShow;
            });
    }

    private void SetText(string key, string table, bool isVoiceBbt)
    {
        if (!string.IsNullOrEmpty(table))
        {
            // An explicit table is used without the existence check applied to the other branches.
            _textMeshPro.text = LocalizationController.GetLocalizedString(table, key);
        }
        else
        {
            if (isVoiceBbt)
            {
                if (CheckLocalizedString("Voiceovers", key))
                {
                    _textMeshPro.text = LocalizationController.GetLocalizedString("Voiceovers", key);
                }
                else
                {
                    Debug.LogWarning($"BbtController: Localization key '{key}' not found in table Voiceovers");
                    _textMeshPro.text = "NOT FOUND!";
                }
                
                return;
            }
            
            for (int i = 0; i < _bbtTables.Count; i++)
            {
                if (CheckLocalizedString(_bbtTables[i], key))
                {
                    _textMeshPro.text = LocalizationController.GetLocalizedString(_bbtTables[i], key);
                    return;
                }
            }

            Debug.LogWarning($"BbtController: Localization key '{key}' not found in tables:{_allTablesNames}");
            _textMeshPro.text = "NOT FOUND!";
        }
    }
    
    private bool CheckLocalizedString(string tableName, string key) 
    {
        var stringTable = LocalizationSettings.StringDatabase.GetTable(tableName);
        return stringTable != null && stringTable.GetEntry(key) != null;
    }
}
