/*
 * Replaces the per-stage reset with a full restart. Under lock, the serialized reset tasks run in
 * order. Then a fresh default state starting at stage 0 is pushed into the controllers, the stage
 * tasks are reinitialized and the game loads again before the lock is released.
 */
using MG.Base.Tasks;
using UnityEngine;

namespace MG.Base {
    public class MgStagedManagerResettable : MgStagedManager {
        [SerializeReference] private AMgStageTask[] _resetTasks;

        public override void ResetMg() {
            LockController.Instance.Lock(this);

            new MgStageTasksSequence(_resetTasks, (() => {
                SetDefaultState();
                SetStateToStageControllers();
                InitStagesTasks();
                LoadGame();
                LockController.Instance.UnLock(this);
            }));
        }
    }
}
