using UnityEngine;

///<summary>
/// This script manages the drop points for the knots in stage one
///</summary>

public class EscapeDropPoint : MonoBehaviour
{
    /// <summary>
    /// Marks a drop point as taken so a dragged knot cannot claim it on contact.
    /// </summary>
    [SerializeField]
    private bool isBusy;
    public bool IsBusy
    {
        get {
            return isBusy;
        }
        set {
            isBusy = value;
        }
    }
}
