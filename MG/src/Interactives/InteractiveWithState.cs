/*
 * Base for interactives that keep a state object in persistent storage, as JSON, under the
 * GameObject's name. On each enable it loads the saved state, or builds the default state and
 * saves it when no key exists. It then calls LoadState so the subclass can apply the state. Unless
 * the interactive already counts as won, it evaluates CheckWin and calls Win on success. SaveState
 * serializes _state back under the same key and flushes storage.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace Interactives
{
    public abstract class InteractiveWithState<T> : InteractiveManager
    where T : class
    {
        protected T _state;

        private string _interactiveName;

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // The key is the GameObject name, so two interactives with the same name would read
            // and write one saved state.
            _interactiveName = name;

            if (SaverAdapter.HasKey(_interactiveName))
            {
                _state = JsonConvert.DeserializeObject<T>(SaverAdapter.GetString(_interactiveName, ""));
            }
            else
            {
                _state = GetDefaultState();
                SaveState();
            }

            LoadState();

            if (IsInteractiveWon())
            {
                return;
            }

            if (CheckWin())
            {
                Win();
            }
        }

        protected abstract T GetDefaultState();
        protected abstract void LoadState();
        protected abstract bool CheckWin();
        protected abstract void Win();

        protected virtual void SaveState()
        {
            SaverAdapter.SetString(_interactiveName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }
    }
}
