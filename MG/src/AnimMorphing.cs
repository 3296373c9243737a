/*
 * Cross-fades objects between a shown and a hidden state on a repeating timer. In Single mode only
 * the first object fades in and out; in Swap mode a second object always takes the opposite alpha,
 * so the two trade places. Awake gathers the faded components, picks the starting state, applies
 * the alpha at once and starts MainCoroutine, which toggles the state forever and tweens the
 * alphas. The first time each state is reached after a toggle, an optional list of action steps
 * runs once the fade has had time to finish. StopAnimAndReset ends the cycle and leaves the first
 * object visible and the second hidden.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Object = UnityEngine.Object;

public class AnimMorphing : MonoBehaviour
{
    public enum StartStateMode
    {
        ShownFirst,
        HiddenFirst,
        Random
    }

    public enum MorphingMode
    {
        Single,
        Swap
    }

    /// <summary>
    /// Holds the sprite renderers, UI images and TextMeshPro texts found on an object and its
    /// children, so all of them can be faded together. Init must run before the other methods,
    /// since the arrays stay null until it does; GetComponentsInChildren skips inactive children by
    /// default, so components under inactive children at that moment are never faded.
    /// </summary>
    public class MorphingGameObjectComponents
    {
        private SpriteRenderer[] spriteRenderers;
        private Image[] images;
        private TextMeshProUGUI[] texts;

        public void Init(GameObject gameObject)
        {
            if (gameObject != null)
            {
                spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
                images = gameObject.GetComponentsInChildren<Image>();
                texts = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
            }
        }

        /// <summary>
        /// Applies the alpha immediately, with no tween.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].SetColor(RGBA.Alpha, alpha);
            }
            for (int i = 0; i < images.Length; i++)
            {
                images[i].SetColor(RGBA.Alpha, alpha);
            }
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].SetColor(RGBA.Alpha, alpha);
            }
        }

        /// <summary>
        /// Starts a DOTween fade on every component over the given seconds; tweens already running
        /// are not stopped first.
        /// </summary>
        public void SetAlphaAnim(float alpha, float time)
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].DOFade(alpha, time);
            }
            for (int i = 0; i < images.Length; i++)
            {
                images[i].DOFade(alpha, time);
            }
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].DOFade(alpha, time);
            }
        }

        /// <summary>
        /// DOFade tweens use their component as target, so killing by component stops the fades
        /// started by SetAlphaAnim.
        /// </summary>
        public void StopAnims()
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                DOTween.Kill(spriteRenderers[i]);
            }
            for (int i = 0; i < images.Length; i++)
            {
                DOTween.Kill(images[i]);
            }
            for (int i = 0; i < texts.Length; i++)
            {
                DOTween.Kill(texts[i]);
            }
        }
    }

    /// <summary>
    /// Sets the state after Awake: true means the first object is visible and the second hidden.
    /// </summary>
    [SerializeField] private StartStateMode _startStateMode = StartStateMode.Random;
    [SerializeField] private float _minShowTime=4f;									//минимальное время постоянного отображения
    [SerializeField] private float _maxShowTime=6f;									//максимальное время постоянного отображения
    [SerializeField] private float _minHideTime=4f;									//минимальное время неотображения
    [SerializeField] private float _maxHideTime=6f;                                 //максимальное время неотображения
    [SerializeField] private float _changeAnimTime = 1f;							//время перехода между состояниями
    /// <summary>
    /// The second object is only read in Swap mode; in Single mode it is ignored and its wrapper
    /// stays null.
    /// </summary>
    [SerializeField] private MorphingMode _mode;
    [SerializeField] private GameObject _gameObject1;
    [SerializeField] private GameObject _gameObject2;
    [SerializeField] private List<ActionStep> _firstShowSteps;
    [SerializeField] private List<ActionStep> _firstHideSteps;

    /// <summary>
    /// These flags are never cleared, not even by StopAnimAndReset, so each step list runs at most
    /// once per component.
    /// </summary>
    private bool _isFirstShowStepsExecuted;
    private bool _isFirstHideStepsExecuted;

    private MorphingGameObjectComponents _morphingGameObjectComponents1;
    private MorphingGameObjectComponents _morphingGameObjectComponents2;

    private float _showTime;										   // текущее время постоянного отображения
    private float _hideTime;										   // текущее время неотображения

    private bool _state;                                               // состояние

    void Awake()
    {
        // GameObject1
        if (_gameObject1 != null)
        {
            _morphingGameObjectComponents1 = new MorphingGameObjectComponents();
            _morphingGameObjectComponents1.Init(_gameObject1);
        }
        else
        {
            Debug.LogWarning("_gameObject1 is null!", this);
        }

        // GameObject2
        if (_mode == MorphingMode.Swap)
        {
            if (_gameObject2 != null)
            {
                _morphingGameObjectComponents2 = new MorphingGameObjectComponents();
                _morphingGameObjectComponents2.Init(_gameObject2);
            }
            else
            {
                Debug.LogWarning("_gameObject2 is null!", this);
            }
        }

        // Первое состояние
        if (_startStateMode == StartStateMode.ShownFirst)
        {
            _state = true;
        }
        else if (_startStateMode == StartStateMode.HiddenFirst)
        {
            _state = false;
        }
        else if (_startStateMode == StartStateMode.Random)
        {
            // The integer overload excludes the upper bound, so this yields 0 or 1, a 50/50
            // choice.
            _state = Random.Range(0, 2) == 1;
        }

        // Durations are drawn once and reused for every later cycle of this instance.
        _showTime = Random.Range(_minShowTime, _maxShowTime);
        _hideTime = Random.Range(_minHideTime, _maxHideTime);

        if (_morphingGameObjectComponents1 != null)
        {
            _morphingGameObjectComponents1.SetAlpha(_state ? 1 : 0);
        }

        // The second object always gets the opposite alpha of the first; in Single mode the
        // wrapper is null and this is skipped.
        if (_morphingGameObjectComponents2 != null)
        {
            _morphingGameObjectComponents2.SetAlpha(_state ? 0 : 1);
        }

        // Сдвигаем start анимации у всех повторяющихся анимаций с этим скриптом
        StartCoroutine(MainCoroutine());
    }

    /// <summary>
    /// Stopping the coroutine ends all further toggles. The alphas are forced to first shown,
    /// second hidden, whatever _state holds, and _state itself is left as it was.
    /// </summary>
    public void StopAnimAndReset()
    {
        StopAllCoroutines();

        if (_morphingGameObjectComponents1 != null)
        {
            _morphingGameObjectComponents1.StopAnims();
            _morphingGameObjectComponents1.SetAlpha(1);
        }

        if (_morphingGameObjectComponents2 != null)
        {
            _morphingGameObjectComponents2.StopAnims();
            _morphingGameObjectComponents2.SetAlpha(0);
        }
    }

    /// <summary>
    /// The initial delay is random between 0 and the current state's duration, so many objects
    /// using this script do not switch in step. With _state true and _showTime 5, the first toggle
    /// comes after 0 to 5 seconds.
    /// </summary>
    IEnumerator MainCoroutine()
    {
        // Задержка
        yield return new WaitForSeconds(Random.Range(0f, _state ? _showTime : _hideTime));

        while (true)
        {
            // Переключаем состояние
            _state = !_state;

            if (_morphingGameObjectComponents1 != null)
            {
                _morphingGameObjectComponents1.SetAlphaAnim(_state ? 1 : 0, _changeAnimTime);
            }

            if (_morphingGameObjectComponents2 != null)
            {
                _morphingGameObjectComponents2.SetAlphaAnim(_state ? 0 : 1, _changeAnimTime);
            }

            // Steps run only on a toggle into the matching state, so the starting state chosen in
            // Awake never triggers them by itself.
            if (_state && !_isFirstShowStepsExecuted && _firstShowSteps != null && _firstShowSteps.Count != 0)
            {
                _isFirstShowStepsExecuted = true;

                // The steps are handed to the timer with a delay of _changeAnimTime, so they start
                // once the fade has had its full time, and they get no completion callback.
                ProgramAnimationsManager.StartTimer(_changeAnimTime, () =>
                {
                    Executor.Execute(_firstShowSteps, gameObject, null);
                });
            }
            else if (!_state && !_isFirstHideStepsExecuted && _firstHideSteps != null && _firstHideSteps.Count != 0)
            {
                _isFirstHideStepsExecuted = true;

                ProgramAnimationsManager.StartTimer(_changeAnimTime, () =>
                {
                    Executor.Execute(_firstHideSteps, gameObject, null);
                });
            }

            // The wait includes the fade time, so with _showTime 5 and _changeAnimTime 1 the
            // object fades for 1 second and then stays fully shown for 5 before the next toggle.
            yield return new WaitForSeconds(_state ? _showTime + _changeAnimTime : _hideTime + _changeAnimTime);
        }
    }
}
