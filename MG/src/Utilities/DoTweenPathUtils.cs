/*
 * Builds DOTween cubic Bezier paths that end at positionB, with two control points that bend the
 * curve between the points; the start point is not among the waypoints. The invert variant mirrors
 * the bend, and curveFactor sets how far the control points reach.
 */
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;


namespace Utilities
{
public static class DoTweenPathUtils
{
  public static Path GetBezierPath(Vector3 positionA, Vector3 positionB,
    float curveFactor = 0.7f, int subdivisions = 3)
  {
    // Example: A (0,10), B (10,0) and factor 0.7 give control points (7,10) and (10,7); as Vector2
    // values, the control points get a z of 0.
    var middlePointY = positionB.y + (positionA.y - positionB.y) * curveFactor;
    var middlePointX = positionA.x - (positionA.x - positionB.x) * curveFactor;

    var (middlePointA, middlePointB) =
      (new Vector2(middlePointX, positionA.y), new Vector2(positionB.x, middlePointY));

    return new Path(DG.Tweening.PathType.CubicBezier,
      new Vector3[] { positionB, middlePointA, middlePointB }, subdivisions);
  }


  public static Path GetInvertBezierPath(Vector3 positionA, Vector3 positionB,
    float curveFactor = 0.7f, int subdivisions = 3)
  {
    // The same A, B and factor give (0,3) and (3,0) here.
    var middlePointY = positionA.y - (positionA.y - positionB.y) * curveFactor;
    var middlePointX = positionB.x + (positionA.x - positionB.x) * curveFactor;

    var (middlePointA, middlePointB) =
      (new Vector2(positionA.x, middlePointY), new Vector2(middlePointX, positionB.y));

    return new Path(DG.Tweening.PathType.CubicBezier,
      new Vector3[] { positionB, middlePointA, middlePointB }, subdivisions);
  }
}
}
