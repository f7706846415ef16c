using System.Globalization;
using UnityEngine;

/// <summary>
/// Angle and vector helpers of the game. Angles are in degrees, counter-clockwise from +x. Vectors
/// are written to level XML as "x,y" with '.' as the decimal mark (Vector2ToString, ParseToVector2).
/// </summary>
public static class BratavexUtility
{
    public static float GetAngleFromVector(this Vector2 direction)
    {
        return (float)System.Math.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    /// <summary>The angle of a direction.</summary>
    public static float GetAngle(Vector2 direction)
    {
        return GetAngleFromVector(direction);
    }

    /// <summary>The unit vector at an angle.</summary>
    public static Vector3 GetVector3FromAngle(float angle)
    {
        float radian = angle * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radian), Mathf.Sin(radian), 0f);
    }

    /// <summary>
    /// The index-th of count points laid out as the pips of a die face (up to six), within half a
    /// unit of the centre; more than six lie in a row, half a unit apart.
    /// </summary>
    public static Vector2 GetDiceAlignedPoint(int count, int index)
    {
        Vector2[][] faces =
        {
            new[] { Vector2.zero },
            new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, -0.5f) },
            new[] { new Vector2(-0.5f, 0.5f), Vector2.zero, new Vector2(0.5f, -0.5f) },
            new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) },
            new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) },
            new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) },
        };
        if (count >= 1 && count <= faces.Length)
        {
            return faces[count - 1][index];
        }
        return new Vector2((index - (count - 1) * 0.5f) * 0.5f, 0f);
    }

    public static Vector2 GetVector2FromAngle(float angle)
    {
        return GetVector3FromAngle(angle);
    }

    /// <summary>The angle of the direction from origin to target.</summary>
    public static float GetAngle(Vector2 target, Vector2 origin)
    {
        return GetAngleFromVector(target - origin);
    }

    /// <summary>Reads a float written with '.' as the decimal mark, whatever the culture.</summary>
    public static float ParseToFloat(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>1 or -1 at random: from the seed when one is given, else from UnityEngine.Random.</summary>
    public static int GetRandomSign(int seed = 0)
    {
        int coin = seed == 0 ? Random.Range(0, 2) : new System.Random(seed).Next(2);
        return coin == 0 ? -1 : 1;
    }

    public static string Vector2ToString(Vector2 value)
    {
        return value.x.ToString(CultureInfo.InvariantCulture) + "," + value.y.ToString(CultureInfo.InvariantCulture);
    }

    public static Vector2 ParseToVector2(string value)
    {
        string[] parts = value.Split(',');
        return new Vector2(ParseToFloat(parts[0]), ParseToFloat(parts[1]));
    }
}
