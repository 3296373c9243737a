/// <summary>
/// Runs one kind of ActionStep for Executor. Execute must set the step's IsDone when it has
/// finished; Load replays only its lasting effect when a saved action is restored.
/// </summary>
public interface IStepExecutor
{
    void Execute(ActionStep toPlay);

    void Load(ActionStep toExecute);
}
