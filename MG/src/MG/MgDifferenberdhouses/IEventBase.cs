using System;

namespace MG
{
    /// <summary>
    /// An event object holding a value from 0 to 1 that raises OnChangeValue when it changes.
    /// </summary>
    public interface IEventBase
    {
        event Action<IEventBase> OnChangeValue;
        void Init();
        float GetValue();
        void SetValue(float newValue, Action onComplete = null, bool isLoading = false);
    }
}
