/*
 * Tests whether a point lies inside a triangle, edges included, by checking the signs of
 * barycentric terms s and t against A, twice the triangle's signed area.
 */
using UnityEngine;

public static class Vector2Extensions
{
    public static bool PointInTriangle2D(this Vector2 p, Vector2 t0, Vector2 t1, Vector2 t3)
    {
        var s = (t0.y * t3.x - t0.x * t3.y + (t3.y - t0.y) * p.x + (t0.x - t3.x) * p.y);
        var t = (t0.x * t1.y - t0.y * t1.x + (t0.y - t1.y) * p.x + (t1.x - t0.x) * p.y);

        if ((s < 0) != (t < 0))
            return false;

        var A = (-t1.y * t3.x + t0.y * (t3.x - t1.x) + t0.x * (t1.y - t3.y) + t1.x * t3.y);

        // Example: triangle (0,0),(1,0),(0,1) and p (0.25,0.25) give s 0.25, t 0.25 and A 1, so
        // 0.25 ≥ 0 and 0.5 ≤ 1 return true.
        return A < 0 ?
                s <= 0 && (s + t) >= A :
                s >= 0 && (s + t) <= A;
    }
} 
