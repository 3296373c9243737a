/*
 * Defines the hooks for an extra mechanic in a hidden-object stage, and implements one in which a
 * limited number of covers may be open together. The open covers are kept as bits of one int,
 * saved under the scene name plus "_ho_add_covers". `Init` loads the mask, sets up each cover and
 * subscribes to its `OnOpen`. Opening a cover past `_coversOpenMax` closes the rest and calls the
 * close callback. `OnStageComplete` unsubscribes, opens everything and saves the all-open mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public abstract class HOAdditionalMechanic
    {
        #region Public Methods

        public abstract void Init(Action action);

        public abstract void OnStageComplete();

        public abstract GameObject IsBlockThisTask(GameObject go);

        public abstract void UpdateInputs();

        #endregion Public Methods
    }

    [Serializable]
    public class MarkMechanicCovers : HOAdditionalMechanic
    {
        #region Fields

        [SerializeField]
        private List<CoverController> _covers = new List<CoverController>();

        [SerializeField]
        private int _coversOpenMax;

        private int _openMask;
        private Action _onClose;

        private string _hoName;

        #endregion Fields

        #region Init

        public override void Init(Action onClose)
        {
            // An int mask has 32 bits. With more covers, `Init` returns early, so no cover is
            // initialized or subscribed and `_hoName` stays unset.
            if (_covers.Count > 32)
            {
                Debug.LogWarning("MarkMechanicCovers contains more then 32 covers, data won't be saved.");
                return;
            }

            _hoName = SceneTransition.Instance.CurrentSceneName;
            _onClose = onClose;

            // Without a saved key, the mask keeps its current value, which is zero on a fresh
            // instance, so every cover starts closed.
            if (SaverAdapter.HasKey(_hoName + "_ho_add_covers"))
            {
                _openMask = SaverAdapter.GetInt(_hoName + "_ho_add_covers");
            }

            for (int i = 0; i < _covers.Count; i++)
            {
                _covers[i].Init(_openMask.Contains(Bits.GetBit(i)));
                _covers[i].OnOpen += OnOpenCover;
            }
        }

        #endregion Init

        #region Public Methods

        public override void OnStageComplete()
        {
            for (int i = 0; i < _covers.Count; i++)
            {
                _covers[i].OnOpen -= OnOpenCover;

                // Only covers whose bit is still clear are opened, and their inputs are switched
                // off afterwards.
                if (!_openMask.Contains(Bits.GetBit(i)))
                {
                    _covers[i].Open();
                    _covers[i].UpdateInputs(false);
                }
            }

            // -1 has every bit set, so every cover loads as open next time. The unsubscribe above
            // keeps these `Open` calls from reaching `OnOpenCover`.
            _openMask = -1;
            SaverAdapter.SetInt(_hoName + "_ho_add_covers", _openMask);
            SaverAdapter.Save();
        }

        public override GameObject IsBlockThisTask(GameObject go)
        {
            for (int i = 0; i < _covers.Count; i++)
            {
                // A cover blocks a task only while its bit is clear, so a cover that is listed but
                // open returns nothing.
                if (_covers[i].IsBlockThisTask(go) != null && !_openMask.Contains(Bits.GetBit(i)))
                {
                    return _covers[i].gameObject;
                }
            }

            return default;
        }

        public override void UpdateInputs()
        {
            for (int i = 0; i < _covers.Count; i++)
            {
                // Each cover's inputs follow its own bit: on when open, off when closed.
                _covers[i].UpdateInputs(_openMask.Contains(Bits.GetBit(i)));
            }
        }

        #endregion Public Methods

        #region Events

        private void OnOpenCover(CoverController cover)
        {
            int newCoverIndex = _covers.FindIndex(x => x == cover);
            // Covers not in the list are ignored.
            if (newCoverIndex > -1)
            {
                // For example, with max 2 and covers 0 and 1 open (mask 0b011), opening cover 2
                // finds a count of 2, which is at least 2. Covers 0 and 1 close, the callback
                // runs, the mask resets to 0 and then becomes 0b100.
                if (bitcount(_openMask) >= _coversOpenMax)
                {
                    for (int i = 0; i < _covers.Count; i++)
                    {
                        if (_openMask.Contains(Bits.GetBit(i)) && i != newCoverIndex)
                        {
                            _covers[i].Close();
                        }
                    }

                    _onClose();
                    _openMask = default;
                }

                // Each new open is saved at once, so the mask survives leaving the scene.
                _openMask = _openMask.Add(Bits.GetBit(newCoverIndex));
                SaverAdapter.SetInt(_hoName + "_ho_add_covers", _openMask);
                SaverAdapter.Save();
            }
        }

        #endregion Events

        #region Private Methods

        private int bitcount(int number)
        {
            int count = 0;

            // Each pass clears the lowest set bit, so 0b1011 takes three passes and returns 3.
            // Negative input, including -1, returns 0.
            while (number > 0)
            {
                number &= (number - 1);
                count++;
            }

            return count;
        }

        #endregion Private Methods
    }
}
