/*
 * Gives a full-circle angle between 2D vectors and a random hit roll against a 0–1 rate.
 */
using UnityEngine;

public static class YJMathHelper
{
    public static float Angle(Vector2 from, Vector2 to)
    {
        float fAngle = Vector2.Angle(from, to);
        // Cross z is positive when to lies counterclockwise, e.g. (1,0)→(0,1): 90 becomes 270.
        if (Vector3.Cross(from, to).z > 0)
            fAngle = 360 - fAngle;
        return fAngle;
    }

    // return critical or not by given rate.
    public static bool IsCritical(float rate)
    {
        float seed = Random.Range(0.0f, 1.0f);
        return seed <= rate;
    }
}
