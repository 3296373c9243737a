/*
 * Runs a find-the-differences stage in which each difference is a group of zones, and clicking any
 * zone of a group counts for the whole group. The state keeps one entry per group: -1 while the
 * group is unfound and 1 once it is found. UpdateState tags every zone with its group index and
 * leaves only zones of unfound groups clickable. A zone click marks its group, disables all of
 * that group's zones, refreshes the found/total counter and completes the stage once no -1
 * remains. A background click instead flashes a red marker at the pointer while input is locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace DorvaFen.mg_invitation.Scripts
{
    /// <summary>
    /// One difference, made of several clickable zones that all count as the same find.
    /// </summary>
    [Serializable]
    public class ZoneGroups
    {
        [SerializeField] private MgInvitationZone[] _zones;
        public MgInvitationZone[] GetZones => _zones;
    }

    public class MgInvitationStage : AMgStageController<MgInvitationStage.State>
    {
        [SerializeField] private ZoneGroups[] _zoneGroups;
        [SerializeField] private TMP_Text _differencesLeft;
        [SerializeField] private CanvasGroup _gameGroup;
        [SerializeField] private Image _redSparkle;
        [SerializeField] private PointerEventsHandler _back;

        /// <summary>
        /// TWEEN_TIME is the fade time for showing or hiding the game; TWEEN_TIME_SMALL is how long
        /// the red marker stays visible.
        /// </summary>
        private const float TWEEN_TIME = 0.5f;
        private const float TWEEN_TIME_SMALL = 0.2f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _back.OnMouseClick += WrongClickAnimation;

            // CheckClick depends on each zone's GroupId, which UpdateState assigns, so a state has
            // to be applied before zone clicks mean anything.
            foreach (var group in _zoneGroups)
            foreach (var zone in group.GetZones)
                zone.OnMouseClick += CheckClick;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();

            // Every group starts unfound; for example, three groups start as [-1, -1, -1].
            state.ClickedGroups = new List<int>();
            for (var i = 0; i < _zoneGroups.Length; i++)
                state.ClickedGroups.Add(-1);

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _gameGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }
        
        public override bool CheckWin()
        {
            // Won when no group is still marked -1.
            return !_state.ClickedGroups.Exists(x => x == -1);
        }
        
        public override IEnumerator Skip(bool isChained)
        {
            // Disables every zone and marks every group found, then reports the state, updates the
            // counter and raises completion.
            foreach (var group in _zoneGroups)
            foreach (var zone in group.GetZones)
                zone.SetZoneState(false);

            for (var i = 0; i < _state.ClickedGroups.Count; i++)
                _state.ClickedGroups[i] = 1;

            OnStateUpdate?.Invoke(_state);
            UpdateDifferencesLeftText();
            OnStageCompleted?.Invoke();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // The group index becomes each zone's GroupId. A zone stays clickable only while its
            // group is -1, so ClickedGroups needs an entry for every group.
            for (var i = 0; i < _zoneGroups.Length; i++)
            foreach (var zone in _zoneGroups[i].GetZones)
            {
                zone.GroupId = i;
                zone.SetZoneState(_state.ClickedGroups[i] == -1);
            }

            UpdateDifferencesLeftText();
        }

        private void CheckClick(MgInvitationZone zone)
        {
            // Turning off every zone of the clicked group stops the same difference from being
            // counted twice.
            foreach (var z in _zoneGroups[zone.GroupId].GetZones)
                z.SetZoneState(false);

            _state.ClickedGroups[zone.GroupId] = 1;

            UpdateDifferencesLeftText();
            
            OnStateUpdate?.Invoke(_state);

            if (CheckWin()) 
                OnStageCompleted?.Invoke();
        }

        private void WrongClickAnimation(PointerEventsHandler handler)
        {
            // Input stays locked while the marker shows, and the delayed call unlocks it with the
            // same owner.
            LockController.Instance.Lock(this);
            _redSparkle.transform.position = Helpers.GetMouseWorldPositionZeroZ();
            _redSparkle.gameObject.SetActive(true);
            DOVirtual.DelayedCall(TWEEN_TIME_SMALL, () =>
            {
                _redSparkle.gameObject.SetActive(false);
                LockController.Instance.UnLock(this);
            });
        }

        private void UpdateDifferencesLeftText()
        {
            // Counts the groups that are no longer -1; for example, [1, -1, 1] reads 2/3.
            _differencesLeft.text =
                $"{_state.ClickedGroups.FindAll(x => x != -1).Count}/{_state.ClickedGroups.Count}";
        }

        public class State : IMgStageState
        {
            public List<int> ClickedGroups { get; set; }
        }
    }
}
