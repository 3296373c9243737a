/*
 * Holds the progress of a staged mini-game as data that Newtonsoft can serialize: the current
 * stage index, the index of the stage being skipped (-1 for none) and one JSON string per stage.
 * Stage states are stored already serialized, so each slot can hold a different state type.
 */
using System;
using Newtonsoft.Json;

namespace MG.Base {
    [Serializable]
    public class MgStagedState : IMgStagedManagerState {
        public const int NotSkippingStageIndex = -1;

        /// <summary>
        /// JsonProperty makes Newtonsoft write and read this private array together with the public
        /// properties.
        /// </summary>
        [JsonProperty] private string[] _serializedStageStates;

        public int CurrentStageIndex { get; set; }
        public int SkippingStageIndex { get; set; }

        /// <summary>
        /// Slots start as empty strings, which the manager treats as missing state. For example,
        /// Initialize(3) gives index 0, no skip and three empty slots.
        /// </summary>
        public void Initialize(int stagesCount) {
            CurrentStageIndex = 0;
            SkippingStageIndex = NotSkippingStageIndex;
            _serializedStageStates = new string[stagesCount];
            for (var i = 0; i < _serializedStageStates.Length; i++) {
                _serializedStageStates[i] = string.Empty;
            }
        }

        public void SerializeCurrentStageState(IMgStageState state) {
            SerializeStageState(CurrentStageIndex, state);
        }

        /// <summary>
        /// stageIndex must lie within the array; any other value makes the access throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void SerializeStageState(int stageIndex, IMgStageState state) {
            _serializedStageStates[stageIndex] = JsonConvert.SerializeObject(state);
        }

        public void ClearStageState(int stageIndex) {
            _serializedStageStates[stageIndex] = string.Empty;
        }

        public string GetSerializedCurrentStageState() {
            return GetSerializedStageState(CurrentStageIndex);
        }

        public string GetSerializedStageState(int stageIndex) {
            return _serializedStageStates[stageIndex];
        }
    }
}
