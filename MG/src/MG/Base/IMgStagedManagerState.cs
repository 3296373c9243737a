namespace MG.Base {
    /// <summary>
    /// Saved state of a staged minigame: the current stage and each stage's serialized state.
    /// </summary>
    public interface IMgStagedManagerState {
        int CurrentStageIndex { get; set; }
        int SkippingStageIndex { get; set; }
        void Initialize(int stagesCount);
        void SerializeCurrentStageState(IMgStageState state);
        void ClearStageState(int stageIndex);
        string GetSerializedCurrentStageState();
        string GetSerializedStageState(int stageIndex);
    }
}
