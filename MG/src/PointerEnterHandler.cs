/*
 * Gives hover feedback for UI or scene objects. When the pointer enters, a sound plays, the cursor
 * changes, a focus object fades in and particles start. Exit and disable undo all of this. Enter
 * does nothing on a Button that is not interactable, but exit always runs, so the cursor is always
 * restored. _isCursorInside lets OnDisable restore the cursor only when the pointer was actually
 * over this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PointerEnterHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private CURSORTYPE _cursorType;
    [SerializeField] private bool _isInterface;
    [SerializeField] private GameObject _focusObject;
    [SerializeField] private List<ParticleSystem> _focusParticles;
    [SerializeField] private bool _playSound;
    [SerializeField] private AudioClip _pointerEnterSound;
    private bool _isCursorInside;

    public CURSORTYPE CursorType
    {
        get => _cursorType;
        set => _cursorType = value;
    }

    public GameObject FocusObject
    {
        get => _focusObject;
        set => _focusObject = value;
    }

    void Awake()
    {
        // Particles are stopped and cleared at start, so they are hidden until the first hover.
        foreach (var focusParticle in _focusParticles)
        {
            focusParticle.Stop();
            focusParticle.Clear();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!IsButtonAndInteractable())
            return;
        
        if (_playSound)
        {
            if (_pointerEnterSound != null)
            {
                // A custom clip takes priority. Otherwise the shared guidance sound is used.
                AudioSystem.Instance.PlayEffectSound(_pointerEnterSound);   
            }
            else
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.guidance);
            }
        }
        
        CursorManager.Instance.IsOverInterface = _isInterface;
        CursorManager.Instance.ShowCursor(_cursorType, _isInterface);

        if (_focusObject)
        {
            // Stops any running fade first, so a fade-in and a fade-out never fight over the same
            // alpha.
            StopAllCoroutines();

            // If the focus object has both an Image and a SpriteRenderer, only the Image is faded.
            if (_focusObject.TryGetComponent<Image>(out var focusImage))
            {
                StartCoroutine(FocusCoroutine(focusImage));
            }
            else if (_focusObject.TryGetComponent<SpriteRenderer>(out var focusSprite))
            {
                StartCoroutine(FocusCoroutine(focusSprite));
            }
        }

        foreach (var focusParticle in _focusParticles)
        {
            focusParticle.Play();
        }
        
        _isCursorInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CursorManager.Instance.IsOverInterface = false;
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, _isInterface);

        if (_focusObject)
        {
            StopAllCoroutines();

            if (_focusObject.TryGetComponent<Image>(out var focusImage))
            {
                StartCoroutine(UnfocusCoroutine(focusImage));
            }
            else if (_focusObject.TryGetComponent<SpriteRenderer>(out var focusSprite))
            {
                StartCoroutine(UnfocusCoroutine(focusSprite));
            }
        }

        foreach (var focusParticle in _focusParticles)
        {
            focusParticle.Stop();
        }
        
        _isCursorInside = false;
    }

    private bool IsButtonAndInteractable()
    {
        // With no Button component, hover feedback is always allowed.
        Button button = GetComponent<Button>();

        if (button && !button.interactable)
            return false;

        return true;
    }

    private void OnDisable()
    {
        if (_focusObject != null)
        {
            // Coroutines stop when the component is disabled, so the focus object is hidden at
            // once instead of being left half faded.
            _focusObject.SetActive(false);
        }
        // The CursorManager check covers disables that happen when it no longer exists, such as
        // during teardown.
        if (_isCursorInside && CursorManager.Instance)
        {
            _isCursorInside = false;
            CursorManager.Instance.IsOverInterface = false;
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, _isInterface);
        }

        foreach (var focusParticle in _focusParticles)
        {
            focusParticle.Stop();
        }
    }

    private IEnumerator FocusCoroutine(SpriteRenderer focusImage)
    {
        Color originalColor = focusImage.color;
        // Alpha restarts from 0 on every enter, even if a fade-out was partly done.
        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
        _focusObject.SetActive(true);

        while (focusImage.color.a < 1f)
        {
            Color color = focusImage.color;
            // At 5 alpha units per unscaled second, a full fade takes about 0.2 s and still runs
            // while Time.timeScale is 0.
            color.a += 5 * Time.unscaledDeltaTime;
            focusImage.color = color;
            yield return null;
        }

        // The loop can overshoot past 1, so alpha is set to exactly 1 at the end.
        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1);
    }
    private IEnumerator FocusCoroutine(Image focusImage)
    {
        Color originalColor = focusImage.color;
        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
        _focusObject.SetActive(true);

        while (focusImage.color.a < 1f)
        {
            Color color = focusImage.color;
            color.a += 5 * Time.unscaledDeltaTime;
            focusImage.color = color;
            yield return null;
        }

        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1);
    }

    private IEnumerator UnfocusCoroutine(SpriteRenderer focusImage)
    {
        Color originalColor = focusImage.color;
        // The fade-out always starts from full alpha, even if the fade-in was cut short.
        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1);

        while (focusImage.color.a > 0f)
        {
            Color color = focusImage.color;
            color.a -= 5 * Time.unscaledDeltaTime;
            focusImage.color = color;
            yield return null;
        }

        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
        // This disables the renderer's own object, which is _focusObject, once the fade ends.
        focusImage.gameObject.SetActive(false);
    }
    private IEnumerator UnfocusCoroutine(Image focusImage)
    {
        Color originalColor = focusImage.color;
        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1);

        while (focusImage.color.a > 0f)
        {
            Color color = focusImage.color;
            color.a -= 5 * Time.unscaledDeltaTime;
            focusImage.color = color;
            yield return null;
        }

        focusImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
        focusImage.gameObject.SetActive(false);
    }
}
