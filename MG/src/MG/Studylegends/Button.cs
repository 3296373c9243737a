/*
 * A clickable Image that counts as a condition: the first click marks it done, runs its serialized
 * action steps through Executor and then raises OnComplete, and later clicks are ignored.
 * Assigning State from saved data only loads the steps and does not run them. Skip runs the steps
 * without raising OnComplete. Init must run before State, SetInput or Skip, because they all use
 * the cached Image.
 */
using System;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Studylegends
{
    [RequireComponent(typeof(Image))]
    public class Button : MonoBehaviour, ICondition,  IPointerClickHandler
    {
        public event Action<ICondition> OnComplete;
        private bool _state;
        public bool State
        {
            get => _state;
            set
            {
                _state = value;

                // A completed button stops catching raycasts, so it gets no more clicks; assigning
                // false makes it clickable again.
                _image.raycastTarget = !_state;
                if (_state && _steps.Count > 0)
                {
                    Executor.Load(_steps);
                }
            }
        }
        [SerializeField] private List<ActionStep> _steps = new List<ActionStep>();
        private Image _image;
        
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The guard stops a second click from running the steps or raising OnComplete twice;
            // _state is written directly, so the setter's step loading is not triggered as well.
            if (_state) return;
            _state = true;
            if (_steps.Count > 0)
            {
                Executor.Execute(_steps, gameObject, () =>
                {
                    OnComplete?.Invoke(this);
                });
            }
            else
            {
                OnComplete?.Invoke(this);
            }
        }

        public void Init()
        {
            _image = GetComponent<Image>();
        }

        public void SetInput(bool state)
        {
            _image.enabled = state;
        }

        public void Skip(Action onComplete = null)
        {
            _state = true;
            _image.raycastTarget = false;
            if (_steps.Count > 0)
            {
                Executor.Execute(_steps, gameObject, onComplete);
            }
            else
            {
                onComplete?.Invoke();
            }
        }
    }
}
