/*
 * Keeps one JSON string per stage, indexed by stage number and filled by serializing each stage's
 * state with Json.NET. Stage numbers outside the constructed count throw.
 */
using Newtonsoft.Json;

namespace HOSystem
{
    public class UniversalHOControllerState
    {
        public string[] SerializedStagesState;

        public UniversalHOControllerState(int stagesCount)
        {
            SerializedStagesState = new string[stagesCount];
        }

        public void SerializeStageState(int stageNumber, IHoStageState state)
        {
            SerializedStagesState[stageNumber] = JsonConvert.SerializeObject(state);
        }
    }
}
