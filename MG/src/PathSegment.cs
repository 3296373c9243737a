/*
 * Holds one path segment's sprite and whether reaching it finishes the knot.
 */
using UnityEngine;

public class PathSegment : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _segmentSprite;
    [SerializeField] private bool lastPath;
    public SpriteRenderer SegmentSprite => _segmentSprite;
    public bool LastPath
    {
        get => lastPath;
        set => lastPath = value;
    }
}
