/*
 * Tracks whether the values of a group of holders add up to a target and plays an activate or
 * deactivate animation when that result flips. Init subscribes to each holder's piece-change
 * event, so every change re-sums the holders and then raises OnValueChanged for the owner to
 * react.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MG.MgDemining
{
    [RequireComponent(typeof(Animator))]
    public class Listener : MonoBehaviour
    {
        public bool IsCorrectValue
        {
            get
            {
                return _isCoorectValue;
            }
        }

        public List<Holder> Holders
        {
            get
            {
                return _holders;
            }
        }

        [SerializeField] private int _targetValue;
        [SerializeField] private List<Holder> _holders = new List<Holder>();

        private Animator _animator;
        private bool _isCoorectValue = false;

        public Action OnValueChanged;

        /// <summary>
        /// Must run before UpdateValues, which uses the animator cached here.
        /// </summary>
        public void Init()
        {
            _animator = GetComponent<Animator>();

            foreach (var item in _holders)
            {
                item.Init();
                item.OnPieceChanged += NotifyAboutUpdate;
            }
        }

        public bool UpdateValues()
        {
            var tempSumm = GetSumm();
            var temp = tempSumm == _targetValue;
            // Triggers fire only when correctness changes, and the opposite trigger is reset first
            // so a pending one cannot play afterwards. For example, with target 7 and holder
            // values 3 and 4 the sum is 7, so activate fires if the group was incorrect before.
            if (temp && temp != _isCoorectValue)
            {
                // animate
                _animator.ResetTrigger("deactivate");
                _animator.SetTrigger("activate");
            }
            else if (!temp && temp != _isCoorectValue)
            {
                // animate
                _animator.ResetTrigger("activate");
                _animator.SetTrigger("deactivate");
            }

            _isCoorectValue = tempSumm == _targetValue;
            return _isCoorectValue;
        }

        private void NotifyAboutUpdate()
        {
            UpdateValues();
            OnValueChanged?.Invoke();
        }

        private int GetSumm()
        {
            var temp = 0;
            foreach (var item in _holders)
            {
                temp += item.Value;
            }

            return temp;
        }
    }
}
