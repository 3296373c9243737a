/*
 * Drives a crossbow stage: sliders aim the crossbow and move the aim marker, and a click on the
 * aim shoots when it sits on a green target. Each target is 1 in the state while standing and 0
 * once hit. Init wires the sliders and the click, UpdateState restores target visibility and
 * centres the sliders, and CheckWin succeeds once no 1 remains. GetShotSequence holds the hit
 * animation shared by player shots and Skip, which shoots every remaining target in turn.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

public class MgShootingStage : AMgStageController<MgShootingStage.State>
{
    [SerializeField] private MgShootingAim _aim;
    [SerializeField] private GameObject _crossbow;
    [SerializeField] private GameObject _aimRotate;
    [SerializeField] private GameObject _arrow;
    [SerializeField] private GameObject[] _targets;
    /// <summary>
    /// Initial values by slider index; must be at least as long as _sliders.
    /// </summary>
    [SerializeField] private float[] _sliderValues;
    [SerializeField] private Slider[] _sliders;
    [SerializeField] private CanvasGroup _canvasGroup;

    [SerializeField] private string _bbtStartKey = "bbt_mg_shooting_";
    [SerializeField] private bool _isShowBbtOnShoot;
    
    private const float _moveTime = 0.5f;
    private const float _animTime = 1;
    
    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    /// <summary>
    /// The empty default handler keeps this event non-null.
    /// </summary>
    public override event Action OnStageFailed = () => { };

    public override void Init()
    {
        for (int i = 0; i < _sliders.Length; i++)
        {
            Slider slider = _sliders[i];
            // Slider i pairs with its mirror, so with three sliders 0 and 2 pair and 1 pairs with
            // itself.
            Slider pairSlider = _sliders[_sliders.Length-1 - i];
            slider.value = _sliderValues[i];
            // slider and pairSlider are loop-local, so each listener captures its own pair.
            slider.onValueChanged.AddListener((arg0 => SliderValueChange(slider, _moveTime, pairSlider)));
        }
        
        _aim.OnMouseClick += (PointerEventsHandler handler) => MakeShot(handler);
        
        _state = GetDefaultState() as State;
    }

    public override IMgStageState GetDefaultState()
    {
        State state = new State();
        state.Targets = new int[_targets.Length];
        
        for (int i = 0; i < _targets.Length; i++)
        {
            state.Targets[i] = 1;
            _targets[i].SetActive(true);
        }

        return state;
    }  

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
    }


    /// <summary>
    /// Locks input and queues, for each standing target, a move of the aim onto it followed by the
    /// shot; after a final pause it unlocks and raises OnStageCompleted. The coroutine ends after
    /// one frame while the tween keeps running.
    /// </summary>
    public override IEnumerator Skip(bool isChained)
    {
        LockController.Instance.Lock(this);
        Sequence seq = DOTween.Sequence();
        
        for (int i = 0; i < _targets.Length; i++)
        {
            if (_state.Targets[i] == 1)
            {
                GameObject target = _targets[i];
                seq.Append(_aim.transform.DOMove(target.transform.position, _moveTime));
                seq.Append(GetShotSequence(target));
            }
        }
        
        seq.AppendInterval(_moveTime).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
            OnStageCompleted?.Invoke();
        });
        
        yield return null;
    }

    public override void UpdateState(State state)
    {
        _state = state;
        
        for (int i = 0; i < _targets.Length; i++)
        {
            if (_state.Targets[i] == 0)
            {
                _targets[i].SetActive(false);
            }
            else
            {
                _targets[i].SetActive(true);
            }
        }
        
        for (int i = 0; i < _sliders.Length; i++)
        {
            Slider slider = _sliders[i];
            // Centred and applied with zero duration so the crossbow snaps into place on restore.
            slider.value = 0.5f;
            Slider pairSlider = _sliders[_sliders.Length-1 - i];
            SliderValueChange(slider, 0, pairSlider);
        }
    }

    public override bool CheckWin() => !_state.Targets.Contains(1);
    
    /// <summary>
    /// Uses the difference from the paired slider, or the slider's own value when paired with
    /// itself. Example: slider 0 at 0.8 and slider 2 at 0.2 give 0.6, turning the pivot to -45 - 27
    /// = -72 and the crossbow to -21; slider 2 gets -0.6 with flipped signs, so the same angles.
    /// Slider 1 sets local Y to 700 - 650*value, 375 at 0.5.
    /// </summary>
    private void SliderValueChange(Slider slider, float time, Slider slider2)
    {
        int index = Array.IndexOf(_sliders, slider);
        float val = slider.value - slider2.value;

        if (slider == slider2)
        {
            val = slider.value;
        }
        
        switch (index)
        {
            case 0:
                // The pivot tweens over _moveTime here; only the crossbow and aim height use the
                // passed duration.
                _aimRotate.transform.DOLocalRotate(new Vector3(0, 0,-45 + val * -45), _moveTime);
                _crossbow.transform.DOLocalRotate(new Vector3(0, 0, -15 + val * -10), time);
                break;
            case 1:
                _aim.transform.DOLocalMoveY(700 - slider.value * 650, time);
                break;
            case 2:
                _aimRotate.transform.DOLocalRotate(new Vector3(0, 0, -45 + val * 45), _moveTime);
                _crossbow.transform.DOLocalRotate(new Vector3(0, 0, -15 + val * 10), time);
                break;
            default :
                break;
        }
    }
    
    private void MakeShot(PointerEventsHandler data = null)
    {
        if (_isShowBbtOnShoot)
        {
            // The hint key ends with the aim's state index: 0, 1 or 2.
            InterfaceController.Instance.ShowBbtRequest(_bbtStartKey + _aim.state.ToString());
        }
        
        if (_aim.canShoot)
        {
            LockController.Instance.Lock(this);
            
            // Input stays locked for the whole shot, and the win check runs only after the hit has
            // updated the state.
            GetShotSequence(_aim.target).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }
    }

    /// <summary>
    /// The target must be an element of _targets, since its index is where the hit is recorded. The
    /// arrow flies and shrinks over one second, and the target shrinks over 0.2 s. The state is
    /// then updated, and both scales are restored so the objects can be reused.
    /// </summary>
    private Sequence GetShotSequence(GameObject target)
    {
        int index = Array.IndexOf(_targets, target);
        Vector3 arrowPos = _arrow.transform.position;
        Sequence seq = DOTween.Sequence();
        seq.Append(_arrow.transform.DOMove(target.transform.position, _animTime));
        seq.Join(_arrow.transform.DOScale(0.1f, _animTime));
        seq.Append(target.transform.DOScale(0, 0.2f));
        seq.AppendCallback(() =>
        {
            _state.Targets[index] = 0;
            OnStateUpdate?.Invoke(_state);
           
            _arrow.transform.localScale = Vector3.one;
            _arrow.transform.position = arrowPos;
        
            target.SetActive(false);
            target.transform.localScale = Vector3.one;
        });
        return seq;
    }

    /// <summary>
    /// Targets[i] is 1 while target i stands and 0 once hit.
    /// </summary>
    public class State : IMgStageState
    {
        public int[] Targets;
    }
}
