/*
 * Runs a puzzle of rotatable elements in which a stick turns further as more elements, counted
 * from the first, reach their right rotation. Each element's OnRightRotation event calls
 * CheckBehaviour, which copies element states into the saved state, measures the leading run of
 * correct elements, locks their input and animates the stick when the run grows. State is saved as
 * JSON under the GameObject's name and reloaded on every enable. The win action turns on once the
 * stick animation for a full run completes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;

namespace Interacitve.Breackingng
{
    public class InteractiveBreacking : InteractiveManager
    {
        [SerializeField] private List<ElementController> _elements;
        [SerializeField] private Transform _stickRoot;
        /// <summary>
        /// Stick angle per run length, indexed from 0 up to the element count, so it holds one more
        /// entry than _elements.
        /// </summary>
        [SerializeField] private List<float> _stickAngles = new List<float>();
        
        /// <summary>
        /// Longest leading run of correct elements reached so far; CheckBehaviour only ever raises
        /// it.
        /// </summary>
        private int _rightInARow;
        
        private InteractiveBreackingState _state;
        private string _interactiveName;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Handlers are added on each enable and removed in OnDisable, giving one subscription
            // per element while active.
            foreach (var element in _elements)
            {
                element.Init();
                element.OnRightRotation += CheckBehaviour;
            }
            
            Load();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            foreach (var element in _elements)
            {
                element.OnRightRotation -= CheckBehaviour;
            }
        }
        
        public override List<GameObject> GetHintObject()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                if (!_elements[i].IsInRightPosition)
                {
                    return new List<GameObject>
                    {
                        _elements[i].gameObject
                    };
                }
            }
            return null;
        }

        private void CheckBehaviour(ElementController current)
        {
            int check;
            
            for (int i = 0; i < _elements.Count; i++)
            {
                _state.ElementStates[i] = _elements[i].State;
            }
            
            check = 0;
            // Counts correct elements from index 0 up to the first wrong one; correct, correct,
            // wrong, correct gives 2, and only the first two lose input.
            for (int i = 0; i < _elements.Count; i++)
            {
                if (!_elements[i].IsInRightPosition)
                {
                    break;
                }
                
                _elements[i].SetInput(false);
                check++;
            }

            if (check > _rightInARow)
            {
                _rightInARow = check;
                Animate(_rightInARow);
            }
            
            SaveState();
        }

        private void Animate(int animateTo)
        {
            float newAngle = _stickAngles[animateTo];

            // The stick index and the win check are applied only when the half-second rotation
            // finishes.
            _stickRoot.DOLocalRotate(Vector3.forward * newAngle, .5f).OnComplete(() =>
            {
                _state.CurrentStickIndex = animateTo;
                SaveState();
                
                if (_rightInARow >= _elements.Count)
                    _winAction.SetActive(true);
            });
        }
        
        private void Load()
        {
            _state = new InteractiveBreackingState();
            _interactiveName = gameObject.name;
            
            // With saved data, element states come from JSON and already-correct elements are
            // locked; otherwise ElementStates starts as zeros sized to the element list.
            if (SaverAdapter.HasKey(_interactiveName))
            {
                _state = JsonConvert.DeserializeObject<InteractiveBreackingState>(SaverAdapter.GetString(_interactiveName));

                for (int i = 0; i < _elements.Count; i++)
                {
                    _elements[i].State = _state.ElementStates[i];

                    if (_elements[i].IsInRightPosition)
                    {
                        _elements[i].SetInput(false);
                    }
                }
                // The leading run is recomputed from the loaded states with the same rule as
                // CheckBehaviour rather than read from the save.
                _rightInARow = 0;
                while (_rightInARow < _elements.Count && _elements[_rightInARow].IsInRightPosition)
                    _rightInARow++;
                // Turns the stick to the angle for the loaded leading run.
                Animate(_rightInARow);
            }
            else
            {
                _state.ElementStates = new int[_elements.Count];
            }
            
            // IsLoading is cleared for every element only after the states above have been
            // assigned.
            for (int i = 0; i < _elements.Count; i++)
            {
                _elements[i].IsLoading = false;
            }
        }

        /// <summary>
        /// Writes the whole state as JSON under the GameObject name, then calls Save.
        /// </summary>
        private void SaveState()
        {
            SaverAdapter.SetString(_interactiveName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }
    }
}
