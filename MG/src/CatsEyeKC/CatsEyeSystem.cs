/*
 * Unity singleton component that turns clicks on an open button into the OnEyeButtonClick event
 * and swaps between open and closed button visuals. Awake initializes and loads it through the
 * IGameSystem interface, and OnEnable and OnDisable attach and detach the click listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CatsEyeKC
{
    public class CatsEyeSystem : Singleton<CatsEyeSystem>, GameSystems.IGameSystem
    {
        public Button _openBtn;
        [SerializeField]
        private GameObject _closedBtn;
        [SerializeField]
        private GameObject _attentionImg;
        public bool IsInitialized
        {
            get;
            private set;
        }

        public bool IsLoaded
        {
            get;
            private set;
        }

        public event Action OnEyeButtonClick;
        
        protected override void Awake()
        {
            base.Awake();
            // Auto-initializing cat's eye system
            GameSystems.IGameSystem selfAsSystemInterface = this;
            selfAsSystemInterface.Initialize();
            selfAsSystemInterface.Load();
        }

        public void Initialize()
        {
            base.Awake();

            IsInitialized = true;
        }

        public void Load()
        {
            // Removing first keeps exactly one listener, since Awake and then OnEnable both call
            // Load.
            _openBtn.onClick.RemoveListener(EyeButtonClick);
            _openBtn.onClick.AddListener(EyeButtonClick);
            IsLoaded = true;
        }

        public void Unload()
        {
            _openBtn.onClick.RemoveListener(EyeButtonClick);
            IsLoaded = false;
        }

        private void OnEnable() => Load();

        private void OnDisable() => Unload();

        public void ChangeBtnState(bool state)
        {
            // With no closed button assigned nothing changes; otherwise true shows the open button
            // and attention image and hides the closed one.
            if (_closedBtn == null)
            {
                return;
            }

            _closedBtn.SetActive(!state);
            _openBtn.gameObject.SetActive(state);
            _attentionImg.SetActive(state);
        }
        
        private void EyeButtonClick()
        {
            OnEyeButtonClick?.Invoke();
        }
    }
}
