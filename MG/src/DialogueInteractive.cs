/*
 * Keeps one integer score per scale and saves it as JSON under the dialog name plus
 * "_interactive". Start loads that saved state, or copies the defaults and saves them at once,
 * then shows each scale and fades the CanvasGroup in. UpdateState adds a change for each scale,
 * read from its own numbered int key, limits the result to the min/max range, animates the scales
 * and saves. FinishInteractive compares the first two scores with the last two and turns on the
 * win or the fail object.
 */
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

public class DialogueInteractive : MonoBehaviour
{
    [SerializeField] private string _dialogName;
    [SerializeField] private List<int> _defaultState;
    [SerializeField] private List<DialogueInteractiveScale> _scales;
    [SerializeField] private GameObject _winActionOnEnable;
    [SerializeField] private GameObject _failActionOnEnable;
    /// <summary>
    /// The max and min limits are applied only in UpdateState, so default or loaded values outside
    /// the range stay as they are until the next update.
    /// </summary>
    [SerializeField] private int _maxValue;
    [SerializeField] private int _minValue;

    private StateController _stateController;
    private string _saveName;
    
    private void Start()
    {
        _saveName = _dialogName + "_interactive";
        _stateController = new StateController();

        if (SaverAdapter.HasKey(_saveName))
        {
            // The loaded array replaces the defaults and must have at least _scales.Count entries,
            // because the loop below reads State[i] for each scale.
            _stateController = JsonConvert.DeserializeObject<StateController>(SaverAdapter.GetString(_saveName));    
        }
        else
        {
            SetDefaultState();
            SaveState();
        }
        
        for (var i = 0; i < _scales.Count; i++)
        {
            _scales[i].SetState(_stateController.State[i]);
        }
        
        gameObject.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetUpdate(true);
    }

    public void UpdateState()
    {
        int[] diffState = new int[_scales.Count];
        for (int i = 0; i < _scales.Count; i++)
        {
            // Each change has its own key, numbered from 1: with _dialogName "X", scale 0 reads
            // "X_interactive_1".
            diffState[i] = SaverAdapter.GetInt(_saveName + "_" + (i + 1));
            
            _stateController.State[i] += diffState[i];
            // Max is applied before min. For example, state 4 plus change 3 with max 5 gives 5. If
            // min were above max, min would win.
            _stateController.State[i] = _stateController.State[i] > _maxValue ? _maxValue : _stateController.State[i];
            _stateController.State[i] = _stateController.State[i] < _minValue ? _minValue : _stateController.State[i];

            _scales[i].UpdateState(_stateController.State[i]);
            
            Debug.Log(diffState[i]);
        }
        
        SaveState();
    }

    public void FinishInteractive()
    {
        if (IsWon())
        {
            _winActionOnEnable.SetActive(true);

        }
        else
        {
            _failActionOnEnable.SetActive(true);
        }
        
        gameObject.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetUpdate(true);
    }

    private bool IsWon()
    {
        var state = _stateController.State;

        // Needs at least four scores. [2,1,3,1] gives 3 < 4, which is a win, while a tie such as
        // [2,2,3,1] is a fail.
        return state[0] + state[1] < state[2] + state[3];
    }
    
    private void SetDefaultState()
    {
        // ToArray makes a new array, so later changes to the state leave _defaultState untouched.
        _stateController.State = _defaultState.ToArray();
    }

    private void SaveState()
    {
        // The whole controller is written as JSON, which is the form Start deserializes back.
        SaverAdapter.SetString(_saveName, JsonConvert.SerializeObject(_stateController));
        SaverAdapter.Save();
    }
    
    /// <summary>
    /// Json.NET writes public properties, so the array is saved through State and not through the
    /// private field.
    /// </summary>
    public class StateController
    {
        private int[] _state;

        public int[] State
        {
            get => _state;
            set => _state = value;
        }
    }
}
