using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;

///<summary>
/// This is the new escape traps movement for the cursor, points still need to be connected to work. 
///</summary>

public class EscapeTrapNewCursor : MonoBehaviour
{
    [SerializeField] private EscapeTrapNewPoint _initialPoint;
    [SerializeField] private EscapeTrapNewPoint _setPoint;
    public EscapeTrapNewPoint SetPoint { get { return _setPoint; } set { _setPoint = value; } }
    /// <summary>
    /// Only the point reference is reset here; the stage clears the point flags, and the tween lets
    /// the cursor glide back over 1 second.
    /// </summary>
    public void ResetCursor()
    {
        _setPoint = _initialPoint;
        transform.DOMove(_setPoint.transform.position, 1f);
    }
}
