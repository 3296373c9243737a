/*
 * Provides a minimal universal stage with one button. Its state records only whether the button
 * was pressed, and pressing it wins the stage. InitStage wires the button and keeps it disabled
 * until StartStage, and each click saves the stage before the win check runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem
{
    public class UniversalHOStageTemplate : AUniversalHOStage<UniversalHOStageTemplate.State>
    {
        [SerializeField]
        private Button _button;
        
        protected override void InitStage()
        {
            // Removing the listener before adding it stops repeated initialisation from
            // subscribing Click more than once.
            _button.onClick.RemoveListener(Click);
            _button.onClick.AddListener(Click);

            _button.interactable = false;
        }

        protected override void StartStage()
        {
            _button.interactable = true;
            PanelInit();
            UpdateObjectsState();
        }

        public override bool IsWin()
        {
            return _state.IsButtonWasPressed;
        }

        protected override void WinStage(Action functionEnd)
        {
            _button.interactable = false;
            functionEnd?.Invoke();
        }

        public override void Close()
        {
            PanelHide();
        }

        public override UniversalHOHintAction GetHintAction()
        {
            if (!_state.IsButtonWasPressed)
            {
                // Until the press, the hint points at the button and asks for a reset. After the
                // press, there is no hint.
                return new UniversalHOHintAction { GameObjectsForHint = new List<GameObject>(){_button.gameObject}, IsResetHint = true};
            }

            return null;
        }

        public override void UpdateLockedTaskIndication()
        {
           PanelUpdate();
        }
        
        public override IHoStageState GetDefaultState()
        {
            return new State
            {
                IsButtonWasPressed = false
            };
        }
        
        public override int GetTotalValueForCounter()
        {
            return 1;
        }

        public override int GetCurrentValueForCounter()
        {
            // The counter reads 0 of 1 before the press and 1 of 1 after it.
            return !_state.IsButtonWasPressed ? 0 : 1;
        }
        
        private void UpdateObjectsState()
        {
            UpdateLockedTaskIndication();
        }
        
        private void PanelInit()
        {
            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");
        }
        
        private void PanelUpdate()
        {
            HOManager.Instance.TaskPanel.ShowBigText(GetBigText(), _renamedPanelTitleKey);
        }
        
        private void PanelHide()
        {
        }

        private void Click()
        {
            // The state changes before the save, so the stored stage already includes the press,
            // and the win check sees it.
            _state.IsButtonWasPressed = true;
            OnEventComplete();
            
            _hOController.SaveCurrentStage();
            UpdateObjectsState();
            _hOController.CheckIsCurrentStageWin();
        }

        private string GetBigText()
        {
            // Example: the scene name "Hall" and stage "s1" give the key "tsk_Hall_s1" in the
            // "level_ho_tasks" table.
            string key = $"tsk_{_hOController.HOName}_{_stageName}";
            return LocalizationController.GetLocalizedString("level_ho_tasks", key);
        }
        
        public class State : IHoStageState
        {
            public bool IsButtonWasPressed;
        }
    }
}
