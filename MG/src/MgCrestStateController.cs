/// <summary>
/// Holds one int array, read and replaced through State.
/// </summary>
public class MgCrestStateController
{
    private int[] _state;
    
    public int[] State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
        }
    }
}
