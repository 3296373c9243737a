/*
 * Plays a comic sequence. Enabling the object fades it in, starts its audio and a first timer;
 * each click or timer expiry shows the next ComicsTask frame, which either moves to the target
 * with the same index or fades in, with optional subtitle and sound. After the last frame it fades
 * out, kills tweens, shows the win object, disables itself, restores every frame to the state
 * recorded by ComicsTask, and raises OnComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class ComicsController : MonoBehaviour, IPointerClickHandler, ISelfLoadingEvent
{
    [SerializeField] private Transform _targetsRoot;
    [SerializeField] private Transform _framesRoot;
    [SerializeField] private CanvasGroup _subtitleCanvasGroup;
    [SerializeField] private TMP_Text _subtitle;
    
    [SerializeField] private List<Transform> _targets;
    [SerializeField] private List<ComicsTask> _frames;
    [SerializeField] private float _time;
    [SerializeField] private GameObject _winObject;

    [SerializeField] private AudioClip _music;
    [SerializeField] private AudioClip _specialEffects;
    [SerializeField] private AudioClip _environment;

    public event Action OnComplete;
    
    private CanvasGroup _canvasGroup;
    private int currentEvent;
    private Coroutine _coroutine;

    /// <summary>
    /// Loading only hides the sequence; it plays when something enables it.
    /// </summary>
    public void Load()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only position and alpha are registered, in OnEnable, and ShowNextFrame dispatches through
    /// this map.
    /// </summary>
    private Dictionary<ComicsTaskType, Action<ComicsTask>> _container = new Dictionary<ComicsTaskType, Action<ComicsTask>>();

    private void OnEnable()
    {
        _container[ComicsTaskType.position] = ChangePosition;
        _container[ComicsTaskType.alpha] = ChangeAlpha;
        
        _canvasGroup = GetComponent<CanvasGroup>();
        
        // Timer does nothing for a time of zero or less, so the first frame then waits for a
        // click.
        _coroutine = StartCoroutine(Timer(_time));
        
        if (_music != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayMusic(_music, true);
        }
        
        if (_specialEffects != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_specialEffects);
        }
        
        if (_environment != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_environment);
        }

        _canvasGroup.DOFade(1f, 0.5f);
    }

    private void OnDisable()
    {
        if (_music != null)
        {
            StaticInstance<AudioSystem>.Instance.StopMusic(_music);
        }
        
        // These stop every effect and environment sound, not only this object's clips.
        if (_specialEffects != null)
        {
            StaticInstance<AudioSystem>.Instance.StopAllEffects();
        }
        
        if (_environment != null)
        {
            StaticInstance<AudioSystem>.Instance.StopAllEnvironments();
        }
    }

    private void ChangePosition(ComicsTask task)
    {
        // Frame i moves to _targets[i]; snapping true rounds the tween to whole units.
        task.transform.DOMove(_targets[currentEvent].position, 1f, true);
    }
    
    private void ChangeAlpha(ComicsTask task)
    {
        task.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
    }


    public virtual void OnPointerClick(PointerEventData eventData)
    {
        ShowNextFrame();
    }

    private void ShowNextFrame()
    {
        // Cancels any pending timer so a click and a timer cannot both advance the same frame.
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // currentEvent is the index of the next frame to show.
        if (currentEvent < _frames.Count)
        {
            if (_subtitle != null && _subtitleCanvasGroup != null) 
            {
                ShowSubtitle();
            }

            if (_frames[currentEvent].Sound != null) 
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_frames[currentEvent].Sound);
            }
            
            _container[_frames[currentEvent].Type](_frames[currentEvent]);
            _coroutine = StartCoroutine(Timer(_frames[currentEvent].Time));
            
            // Incremented after dispatch so ChangePosition reads the current frame's target.
            currentEvent++;
        }
        else
        {
            _canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
            {
                _canvasGroup.DOKill();
                _subtitleCanvasGroup.DOKill();

                foreach (var comicsTask in _frames)
                {
                    if (comicsTask.Type == ComicsTaskType.alpha)
                    {
                        comicsTask.GetComponent<CanvasGroup>().DOKill();
                    }

                    comicsTask.transform.DOKill();
                }
                
                _winObject.SetActive(true);
                // Disabling runs OnDisable, which stops this sequence's audio.
                gameObject.SetActive(false);

                // Reset so the next enable plays from the first frame.
                currentEvent = 0;

                for (int i = 0; i < _frames.Count; i++)
                {
                    _frames[i].transform.position = _frames[i].StartPosition;
                    
                    var frameCanvasGroup = _frames[i].gameObject.GetComponent<CanvasGroup>();
                    
                    if (frameCanvasGroup != null)
                    {
                        frameCanvasGroup.alpha = _frames[i].StartAlpha;
                    }
                }
                
                StaticInstance<AudioSystem>.Instance.PlayMusic(null);
                
                OnComplete?.Invoke();
            });
        }
    }
    
    private void ShowSubtitle()
    {
        // An empty key hides the subtitle: fade out, then clear the text.
        if (_frames[currentEvent].SubKey == "")
        {
            _subtitleCanvasGroup.DOFade(0f, 0.3f).OnComplete(() =>
            {
                _subtitle.text = "";
            });
        }
        else
        {
            _subtitle.text = LocalizationController.GetLocalizedString("Voiceovers", _frames[currentEvent].SubKey);

            // Fades in only when the subtitle is not already fully visible.
            if (_subtitleCanvasGroup.alpha != 1f)
            {
                _subtitleCanvasGroup.DOFade(1f, 0.3f);
            }
        }
    }
    
    private IEnumerator Timer(float time)
    {
        // A non-positive time ends the coroutine at once without advancing.
        if (time > 0)
        {
            yield return new WaitForSeconds(time);
            
            ShowNextFrame();
        }
    }
}
