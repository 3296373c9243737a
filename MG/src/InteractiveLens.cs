/*
 * Runs an ordered click puzzle: the buttons in _rightTasks must be pressed in list order among all
 * the buttons in _allTasks. Progress is the count of correct clicks. It is saved under the
 * object's name and restored on enable, where solved buttons get their final look. Each step
 * raises the static ChangeTask event with the next task sprite. Reaching the end raises OnComplete
 * and shows the win object. While enabled it swaps the interface to a hint-only panel and restores
 * it on disable.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveLens : InteractiveManager
{
    [SerializeField] private List<InteractiveLensStruct> _rightTasks = new List<InteractiveLensStruct>();
    [SerializeField] private List<InteractiveLensButton> _allTasks = new List<InteractiveLensButton>();
    [SerializeField] private List<ActionStep> _stepsBeforeHideLens = new List<ActionStep>();
    [SerializeField] private Image _taskPanel;
    [SerializeField] private AudioClip _rightClickSound;
    [SerializeField] private AudioClip _wrongClickSound;

    private int _nextObjectToClick = 0;
    private string _interactiveName;
    private CanvasGroup _cGroup;

    public List<ActionStep> StepsBeforeHideLens { get => _stepsBeforeHideLens; private set => _stepsBeforeHideLens = value; }

    public event Action OnComplete;
    public static event Action<InteractiveLens, Sprite> ChangeTask;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (_cGroup == null)
        {
            _cGroup = GetComponent<CanvasGroup>();
        }

        _interactiveName = gameObject.name;
        // Saved progress that covers every task wins at once, skipping the interface setup and
        // button subscriptions.
        if (SaverAdapter.HasKey(_interactiveName))
        {
            _nextObjectToClick = SaverAdapter.GetInt(_interactiveName);

            if (CheckWin())
            {
                Win();
                return;
            }
        }

        // State is stored so OnDisable can restore it after the hint-only panel replaces it.
        InterfaceController.Instance.MemoryzeState();
        InterfaceController.Instance.ShowPanelWithButtonsRequest("", new List<string> { "hint" }, SetButtonMode.Override, true);

        for (int i = 0; i < _allTasks.Count; i++)
        {
            _allTasks[i].Init();
            _allTasks[i].OnClicked += ClickNumber;
        }

        for (int i = 0; i < _rightTasks.Count; i++)
        {
            // Buttons before the saved index were solved earlier; progress 2 marks the first two.
            if (_nextObjectToClick > i)
            {
                _rightTasks[i].Button.SetRigth();
            }
        }

        if (_nextObjectToClick < _rightTasks.Count)
        {
            ChangeTask?.Invoke(this, _rightTasks[_nextObjectToClick].Task);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        for (int i = 0; i < _allTasks.Count; i++)
        {
            _allTasks[i].OnClicked -= ClickNumber;
        }

        if (InterfaceController.Instance != null)
        {
            InterfaceController.Instance.RestoreState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(true, "InteractiveLensOnDisable");
        }
    }

    /// <summary>
    /// Valid only while a task remains; after a win the index equals the count and is out of range.
    /// </summary>
    public override List<GameObject> GetHintObject() => new List<GameObject> { _rightTasks[_nextObjectToClick].Button.gameObject };

    public void SwitchActive(bool state)
    {
        if (state == true)
        {
            gameObject.SetActive(true);

            // SetActive runs OnEnable first, so _cGroup is set before the fade.
            _cGroup.DOFade(1, 0.3f);

            if (CheckWin())
            {
                Win();
            }

            return;
        }

        _cGroup.DOFade(0, 0.3f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void ClickNumber(InteractiveLensButton number)
    {
        // Only the button expected at the current step counts; any other, including later right
        // buttons, is a wrong click.
        if (number == _rightTasks[_nextObjectToClick].Button)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rightClickSound);
            number.RightSelect();
            _nextObjectToClick++;

            if (CheckWin())
            {
                Win();
            }
            else
            {
                ChangeTask?.Invoke(this, _rightTasks[_nextObjectToClick].Task);
            }

            // Progress is saved after every right click, including the winning one, so a reload
            // resumes or wins at once.
            SaverAdapter.SetInt(_interactiveName, _nextObjectToClick);
            SaverAdapter.Save();
            return;
        }

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongClickSound);
        number.WrongSelect();
    }

    private bool CheckWin()
    {
        return _nextObjectToClick >= _rightTasks.Count;
    }

    private void Win()
    {
        OnComplete?.Invoke();
        _winAction.SetActive(true);
    }
}
