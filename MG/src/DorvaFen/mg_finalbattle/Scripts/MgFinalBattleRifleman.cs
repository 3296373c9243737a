/*
 * A player unit limited to ship zones. Once the unit is placed, an arrow button turns its shooting
 * zone in 90-degree steps. The angle is kept in PlayerUnitInfo.CurrentZoneRotationAngle, so Init
 * and SetStartPosition reapply it to both zone transforms. Each click tweens the normal zone,
 * stores the resulting angle, copies the rotation onto the red zone and raises OnRotationEnd.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_finalbattle.Scripts
{
    public class MgFinalBattleRifleman : MgFinalBattlePlayerUnit
    {
        [SerializeField] private Button _arrow;
        
        private const int ROTATION_ANGLE = 90;
        private const float TWEEN_TIME = 0.2f;

        public override void Init(MgFinalBattleStage stage, MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones, MgFinalBattleBaseZone[] seaZones)
        {
            base.Init(stage, allZones, shipZones, seaZones);
            SetStartRotation();

            if (_arrow.onClick.GetPersistentEventCount() == 0)
            {
                _arrow.onClick.AddListener(CheckRotateShootingZone);
            }
        }
        
        protected override void SetStartPosition(MgFinalBattleBaseZone[] allZones)
        {
            base.SetStartPosition(allZones);
            SetStartRotation();
        }

        protected override void SetCorrectZone(MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones,
            MgFinalBattleBaseZone[] seaZones)
        {
            _correctZones = shipZones;
        }

        private void SetStartRotation()
        {
            Vector3 eulerAngles = _zoneNormal.transform.eulerAngles;
            eulerAngles.z = PlayerUnitInfo.CurrentZoneRotationAngle;
            
            _zoneNormal.transform.eulerAngles = eulerAngles;
            // The red zone copies the normal zone's whole rotation so the two stay aligned.
            _zoneRed.transform.rotation = _zoneNormal.transform.rotation;
        }

        private void CheckRotateShootingZone()
        {
            if (!PlayerUnitInfo.IsPlaced)
            {
                return;
            }

            // The lock is held for the whole tween and released only in its completion callback.
            LockController.Instance.Lock(this);
            _zoneNormal.transform.DORotate(new Vector3(0, 0, PlayerUnitInfo.CurrentZoneRotationAngle - ROTATION_ANGLE),
                TWEEN_TIME).OnComplete(() =>
            {
                // Reading eulerAngles back gives a value in the 0–360 range. For example, 0 − 90
                // tweens to −90 and is stored as 270, so the stored angle does not keep going more
                // negative. Rounding removes float error.
                PlayerUnitInfo.CurrentZoneRotationAngle = Mathf.RoundToInt(_zoneNormal.transform.eulerAngles.z);
                OnRotationEnd?.Invoke(this);
                _zoneRed.transform.rotation = _zoneNormal.transform.rotation;
                LockController.Instance.UnLock(this);
            });
        }
    }
}
