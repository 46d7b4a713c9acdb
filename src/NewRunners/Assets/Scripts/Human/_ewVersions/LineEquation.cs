using UnityEngine;

// A straight line y = k * x + b in a plane (the shooters' rays in the XZ plane: x along the road, y the depth).
public struct LineEquation
{
    public LineEquation(float k, float b)
    {
        K = k;
        B = b;
    }

    public float K { get; private set; }
    public float B { get; private set; }

    // The line through the point with the slope given as the tangent of its angle to the x axis.
    public static LineEquation FromPointAndAngleTangent(Vector2 point, float angleTangent)
    {
        return new LineEquation(angleTangent, point.y - angleTangent * point.x);
    }

    public float GetY(float x)
    {
        return K * x + B;
    }

    public bool IsPointAbove(Vector2 point)
    {
        return point.y > GetY(point.x);
    }

    public bool IsPointBelow(Vector2 point)
    {
        return point.y < GetY(point.x);
    }

    public bool IsPointAboveOrOnLine(Vector2 point)
    {
        return point.y >= GetY(point.x);
    }

    public bool IsPointBelowOrOnLine(Vector2 point)
    {
        return point.y <= GetY(point.x);
    }
}
