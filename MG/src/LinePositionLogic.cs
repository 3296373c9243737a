using UnityEngine;
using Sirenix.OdinInspector;
///<summary>
/// This script uses transforms to set the position of the transform based on other objects
///</summary>

public class LinePositionLogic : MonoBehaviour
{
    [SerializeField]
    private LineRenderer _setRenderer;
    [SerializeField]
    private Transform _lineStart;
    [SerializeField]
    private Transform _lineEnd;

    /// <summary>
    /// Rebuilt every frame so lines follow knots while they are dragged or tweened.
    /// </summary>
    void Update()
    {
        //Sets the line position based on the transforms
        Vector3[] points = new Vector3[] { _lineStart.position, _lineEnd.position };
        _setRenderer.SetPositions(points);
    }

    /// <summary>
    /// Editor helper to place the line without entering play mode.
    /// </summary>
    [ContextMenu("Set Positions")]
    public void SetPositions()
    {
        Vector3[] points = new Vector3[] { _lineStart.position, _lineEnd.position };
        _setRenderer.SetPositions(points);
    }
}
