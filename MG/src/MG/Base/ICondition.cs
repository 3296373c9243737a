using System;

namespace MG.Base
{
    /// <summary>
    /// A puzzle part that is either done or not, and reports when it becomes done.
    /// </summary>
    public interface ICondition
    {
        event Action<ICondition> OnComplete;
        bool State { get; set; }
        void Init();
        void SetInput(bool state);
        void Skip(Action onComplete = null);
    }
}
