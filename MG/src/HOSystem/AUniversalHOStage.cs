/*
 * Gives a stage a typed state of type T, which is restored from a JSON string with Json.NET and
 * returned through the general state interface.
 */
using Newtonsoft.Json;

namespace HOSystem
{
    public abstract class AUniversalHOStage<T> : AUniversalHOStageBase
        where T : IHoStageState
    {
        protected T _state;

        public override void SetSerializedState(string serializedState)
        {
            _state = JsonConvert.DeserializeObject<T>(serializedState);
        }

        public override IHoStageState GetCurrentState()
        {
            return _state;
        }
    }
}
