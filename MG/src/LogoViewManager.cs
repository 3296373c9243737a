/*
 * Plays a sequence of splash logos, each with an optional sound, then switches to the main menu.
 * Each logo is revealed by fading a CanvasGroup out and hidden by fading it back in.
 * ShowSplashScreens runs ShowLogo for each index and waits on the _isCoroutineRunning flag. Both
 * ShowLogo and the skip coroutine clear that flag to let the sequence advance. A pointer release
 * stops the current logo coroutine and its sound, fades back in and hides the logo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class LogoViewManager : MonoBehaviour
{
    public List<GameObject> _logos = new List<GameObject>();
    public List<AudioClip> _sound = new List<AudioClip>();
    public List<float> _time = new List<float>();

    public CanvasGroup Fade;

    private int _currentLogo = 0;

    private bool _isCoroutineRunning;
    private Coroutine _currentLogoCoroutine;

    void Start()
    {
        foreach (var logo in _logos)
        {
            logo.SetActive(false);
        }

        StartCoroutine(ShowSplashScreens());
    }

    IEnumerator SkipCurrentLogo()
    {
        if (_currentLogoCoroutine != null)
        {
            StopCoroutine(_currentLogoCoroutine);
            // _sound is indexed by logo index, so it needs at least as many entries as _logos.
            if (_sound[_currentLogo] != null)
            {
                StaticInstance<AudioSystem>.Instance.StopEffect(_sound[_currentLogo]);
            }
            // Clearing the reference makes further pointer releases do nothing until the next logo
            // starts.
            _currentLogoCoroutine = null;

            while (Fade.alpha < 1.0f)
            {
                // Alpha moves by 1.5 per second, so a full fade takes about two thirds of a
                // second.
                Fade.alpha += Time.deltaTime * 1.5f;
                yield return null;
            }
            
            if (_logos[_currentLogo] != null)
            {
                _logos[_currentLogo].SetActive(false);
            }
            _isCoroutineRunning = false;
        }
    }

    IEnumerator ShowLogo()
    {
        _isCoroutineRunning = true;
        if (_sound[_currentLogo] != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_sound[_currentLogo]);
        }

        yield return new WaitForSeconds(0.2f);
        
        if (_logos[_currentLogo] != null)
        {
            _logos[_currentLogo].SetActive(true);
        }
        
        while (Fade.alpha > 0.0f)
        {
            Fade.alpha -= Time.deltaTime * 1.5f;
            yield return null;
        }

        Fade.alpha = 0.0f;
        // When _time is shorter than _logos, its last entry is reused; for example, durations [2,
        // 3] with four logos give 2, 3, 3 and 3 seconds.
        yield return new WaitForSeconds(_time[(_currentLogo < _time.Count) ? _currentLogo : _time.Count - 1]);
        
        while (Fade.alpha < 1.0f)
        {
            Fade.alpha += Time.deltaTime * 1.5f;
            yield return null;
        }

        Fade.alpha = 1.0f;
     
        if (_logos[_currentLogo] != null)
        {
            _logos[_currentLogo].SetActive(false);
        }
        _isCoroutineRunning = false;
    }

    IEnumerator ShowSplashScreens()
    {
        while (_currentLogo < _logos.Count)
        {
            _currentLogoCoroutine = StartCoroutine(ShowLogo());
            // Waits on the flag rather than on the coroutine, so a skip that stops ShowLogo still
            // lets the loop move to the next logo.
            yield return new WaitWhile(() =>_isCoroutineRunning);
            ++_currentLogo;
        }
        
        SceneTransition.SwitchToScene("MainMenu");
    }

    void Update()
    {
        if (Pointer.current.press.wasReleasedThisFrame)
        {
            StartCoroutine(SkipCurrentLogo());
        }
    }
}
