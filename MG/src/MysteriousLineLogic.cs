/*
 * Keeps a LineRenderer's two points on two transforms every frame until StopMovement is set, which
 * lets the win animation move the points instead.
 */
using UnityEngine;

public class MysteriousLineLogic : MonoBehaviour
{
    [SerializeField]
    private LineRenderer _setRenderer;
    [SerializeField]
    private Transform _lineStart;
    [SerializeField]
    private Transform _lineEnd;

    public bool StopMovement { get; set; }

    public LineRenderer SetRenderer
    {
        get => _setRenderer;
        set => _setRenderer = value;
    }

    void Update()
    {
        if (StopMovement)
            return;

        Vector3[] positions = new Vector3[] { _lineStart.position, _lineEnd.position };
        _setRenderer.SetPositions(positions);
    }

    /// <summary>
    /// Does the same assignment once from the inspector context menu, so the rope can be lined up
    /// outside play mode.
    /// </summary>
    [ContextMenu("Set Positions")]
    public void SetPositions()
    {
        Vector3[] positions = new Vector3[] { _lineStart.position, _lineEnd.position };
        _setRenderer.SetPositions(positions);
    }
}
