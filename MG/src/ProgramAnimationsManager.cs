/*
 * A persistent singleton MonoBehaviour that hosts coroutines for linear tweens of alpha, position,
 * anchored position, scale and rotation, plus a plain timer. Each public static method starts a
 * coroutine on Instance. The coroutine first sets the target to fromValue and computes a
 * per-second rate of (toValue - fromValue) / time. Each frame it adds rate times Time.deltaTime
 * until time runs out, then sets the target exactly to toValue and invokes functionEnd. If the
 * target is destroyed mid-tween, the coroutine ends quietly and the callback never runs. The
 * manager survives scene loads until Settings raises OnGoToMainMenu, and destroying it also stops
 * every running tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameSystems;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used to set alfa, pos, scale, rot to program animations. Use it inside a MonoBehaviour from program animation.
/// </summary>
public class ProgramAnimationsManager : MonoBehaviour, IGameSystem
{
    /// <summary>
    /// Every static method dereferences this, so tweens need a manager to have run Awake first.
    /// Unity's null check treats a destroyed manager as null, so a manager created later takes
    /// over.
    /// </summary>
    public static ProgramAnimationsManager Instance;

    public bool IsInitialized { get; private set; }
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Initialize then Load run here, so both flags are true before any Start runs.
    /// </summary>
    private void Awake()
    {
        ((IGameSystem) this).Initialize();
        ((IGameSystem) this).Load();
    }

    private void OnDestroy()
    {
        ((IGameSystem) this).Unload();
    }

    void IGameSystem.Initialize()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Runs even for a second manager that did not become Instance, so that one also persists
        // across scenes.
        DontDestroyOnLoad(gameObject);
        IsInitialized = true;
    }

    void IGameSystem.Load()
    {
        IsLoaded = true;
    }

    void IGameSystem.Unload()
    {
        IsLoaded = false;
    }

    void Start()
    {
        // Requires Settings.Instance to exist by the time this Start runs.
        Settings.Instance.OnGoToMainMenu += DestroyProgramAnimationsManager;
    }

    public void DestroyProgramAnimationsManager()
    {
        // Unsubscribing before destruction keeps the event from calling back into a destroyed
        // object.
        Settings.Instance.OnGoToMainMenu -= DestroyProgramAnimationsManager;
        Destroy(gameObject);
    }

    /// <summary>
    /// Fades every SpriteRenderer, Image and TextMeshProUGUI found by GetComponentsInChildren on go
    /// and its children. The per-element tweens get no callback.
    /// </summary>
    public static void AnimateGameObjectAlpha(GameObject go, float fromValue, float toValue, float time, Action functionEnd = null)
    {
        var spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
        foreach (var spriteRenderer in spriteRenderers)
        {
            AnimateSpriteAlpha(spriteRenderer, fromValue, toValue, time, null);
        }

        Image[] images = go.GetComponentsInChildren<Image>();
        foreach (var image in images)
        {
            AnimateImageAlpha(image, fromValue, toValue, time, null);
        }

        TextMeshProUGUI[] texts = go.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (var text in texts)
        {
            AnimateTextAlpha(text, fromValue, toValue, time, null);
        }

        // functionEnd is driven by a separate timer of the same length, so it still fires if some
        // faded elements are destroyed midway.
        StartTimer(time, functionEnd);
    }

    public static void AnimateSpriteAlpha(SpriteRenderer sprite, float fromValue, float toValue, float time, Action functionEnd = null)
    {
        Instance.StartCoroutine(AnimateSpriteAlphaCoroutine(sprite, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateSpriteAlphaCoroutine(SpriteRenderer sprite, float fromValue, float toValue, float time, Action functionEnd)
    {
        Color color = sprite.color;
        color.a = fromValue;
        sprite.color = color;
        // With time 0 or less the loop below is skipped, so a possibly infinite or NaN rate is
        // never used and the value jumps straight to toValue.
        float changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            // Unity's overloaded null check is true for a destroyed renderer; the tween stops
            // without calling functionEnd.
            if (sprite == null)
            {
                yield break;
            }

            // color is the copy taken at the start, so any tint applied elsewhere during the fade
            // is overwritten with the starting RGB.
            color.a += Time.deltaTime * changeSpeed;
            sprite.color = color;
            time -= Time.deltaTime;
            yield return null;
        }

        // The object may have been destroyed during the last yielded frame.
        if (sprite == null)
        {
            yield break;
        }

        // The final frame usually overshoots. For example, 0 to 1 over 0.5 s at 0.2 s frames
        // reaches 0.4, then 0.8, then 1.2 before time goes negative, so the value is set back to
        // exactly 1.
        color.a = toValue;
        sprite.color = color;
        functionEnd?.Invoke();
    }

    public static void AnimateLocalPosition(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd = null)
    {
        Instance.StartCoroutine(AnimateLocalPositionCoroutine(transform, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateLocalPositionCoroutine(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        transform.localPosition = fromValue;
        Vector3 changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (transform == null)
            {
                yield break;
            }

            // The step is added rather than assigned, so movement applied by other code during the
            // tween is kept until the final assignment.
            transform.localPosition += changeSpeed * Time.deltaTime;
            time -= Time.deltaTime;
            yield return null;
        }

        if (transform == null)
        {
            yield break;
        }

        transform.localPosition = toValue;
        functionEnd?.Invoke();
    }

    /// <summary>
    /// Works in world space, and unlike the local variant it has no default for functionEnd.
    /// </summary>
    public static void AnimatePosition(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        Instance.StartCoroutine(AnimatePositionCoroutine(transform, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimatePositionCoroutine(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        transform.position = fromValue;
        Vector3 changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (transform == null)
            {
                yield break;
            }

            transform.position += changeSpeed * Time.deltaTime;
            time -= Time.deltaTime;
            yield return null;
        }

        if (transform == null)
        {
            yield break;
        }

        transform.position = toValue;
        functionEnd?.Invoke();
    }

    public static void AnimateAnchorPosition(RectTransform rectTransform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        Instance.StartCoroutine(AnimateAnchorPositionCoroutine(rectTransform, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateAnchorPositionCoroutine(RectTransform rectTransform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        // Drives anchoredPosition3D, so the result depends on the RectTransform's anchors rather
        // than its world position.
        rectTransform.anchoredPosition3D = fromValue;
        Vector3 changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (rectTransform == null)
            {
                yield break;
            }

            rectTransform.anchoredPosition3D += changeSpeed * Time.deltaTime;
            time -= Time.deltaTime;
            yield return null;
        }

        if (rectTransform == null)
        {
            yield break;
        }

        rectTransform.anchoredPosition3D = toValue;
        functionEnd?.Invoke();
    }

    public static void AnimateLocalScale(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd = null)
    {
        Instance.StartCoroutine(AnimateLocalScaleCoroutine(transform, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateLocalScaleCoroutine(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        transform.localScale = fromValue;
        Vector3 changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (transform == null)
            {
                yield break;
            }

            transform.localScale += changeSpeed * Time.deltaTime;
            time -= Time.deltaTime;
            yield return null;
        }

        if (transform == null)
        {
            yield break;
        }

        transform.localScale = toValue;
        functionEnd?.Invoke();
    }

    public static void AnimateLocalRotation(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        Instance.StartCoroutine(AnimateLocalRotationCoroutine(transform, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateLocalRotationCoroutine(Transform transform, Vector3 fromValue, Vector3 toValue, float time, Action functionEnd)
    {
        transform.localRotation = Quaternion.Euler(fromValue);
        // Euler angles are accumulated here and converted each frame, so 0 to (0,0,360) makes a
        // full turn instead of taking the shortest quaternion path.
        Vector3 rotation = fromValue;
        Vector3 changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (transform == null)
            {
                yield break;
            }

            rotation += changeSpeed * Time.deltaTime;
            // Rotation is assigned each frame, so rotation applied elsewhere is lost while this
            // runs.
            transform.localRotation = Quaternion.Euler(rotation);
            time -= Time.deltaTime;
            yield return null;
        }

        if (transform == null)
        {
            yield break;
        }

        transform.localRotation = Quaternion.Euler(toValue);
        functionEnd?.Invoke();
    }

    public static void AnimateTextAlpha(TextMeshProUGUI textUI, float fromValue, float toValue, float time, Action functionEnd = null)
    {
        Instance.StartCoroutine(AnimateTextAlphaCoroutine(textUI, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateTextAlphaCoroutine(TextMeshProUGUI textUI, float fromValue, float toValue, float time, Action functionEnd)
    {
        Color color = textUI.color;
        color.a = fromValue;
        textUI.color = color;
        float changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (textUI == null)
            {
                yield break;
            }

            color.a += Time.deltaTime * changeSpeed;
            textUI.color = color;
            time -= Time.deltaTime;
            yield return null;
        }

        if (textUI == null)
        {
            yield break;
        }

        color.a = toValue;
        textUI.color = color;
        functionEnd?.Invoke();
    }

    public static void AnimateCanvasGroupAlpha(CanvasGroup canvasGroup, float fromValue, float toValue, float time, Action functionEnd)
    {
        Instance.StartCoroutine(AnimateCanvasGroupAlphaCoroutine(canvasGroup, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateCanvasGroupAlphaCoroutine(CanvasGroup canvasGroup, float fromValue, float toValue, float time, Action functionEnd)
    {
        canvasGroup.alpha = fromValue;
        float changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (canvasGroup == null)
            {
                yield break;
            }

            canvasGroup.alpha += changeSpeed * Time.deltaTime;
            time -= Time.deltaTime;
            yield return null;
        }

        if (canvasGroup == null)
        {
            yield break;
        }

        canvasGroup.alpha = toValue;
        functionEnd?.Invoke();
    }

    public static void AnimateImageAlpha(Image image, float fromValue, float toValue, float time, Action functionEnd = null)
    {
        // Overload resolution on the Image parameter selects the Image version of the coroutine
        // below, not the CanvasGroup one.
        Instance.StartCoroutine(AnimateCanvasGroupAlphaCoroutine(image, fromValue, toValue, time, functionEnd));
    }

    private static IEnumerator AnimateCanvasGroupAlphaCoroutine(Image image, float fromValue, float toValue, float time, Action functionEnd)
    {
        Color color = image.color;
        color.a = fromValue;
        image.color = color;
        float changeSpeed = (toValue - fromValue) / time;

        while (time > 0)
        {
            if (image == null)
            {
                yield break;
            }

            color.a += Time.deltaTime * changeSpeed;
            image.color = color;
            time -= Time.deltaTime;
            yield return null;
        }

        if (image == null)
        {
            yield break;
        }

        color.a = toValue;
        image.color = color;
        functionEnd?.Invoke();
    }

    public static void StartTimer(float time, Action functionEnd)
    {
        Instance.StartCoroutine(StartTimerCoroutine(time, functionEnd));
    }

    /// <summary>
    /// Like the tweens, this counts scaled Time.deltaTime, so while Time.timeScale is 0 it never
    /// reaches the callback.
    /// </summary>
    private static IEnumerator StartTimerCoroutine(float time, Action functionEnd)
    {
        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        functionEnd?.Invoke();
    }
}
