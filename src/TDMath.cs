using UnityEngine;

/// <summary>
/// Random numbers, drawn from UnityEngine.Random so that its seed applies, and seconds to ticks.
/// </summary>
public static class TDMath
{
    /// <summary>
    /// A random integer in [0, max); 0 when max is 0.
    /// </summary>
    public static int Random(int max)
    {
        return UnityEngine.Random.Range(0, max);
    }

    /// <summary>
    /// A random offset in the XY plane (z = 0) no longer than range.
    /// </summary>
    public static Vector3 Random2DOffset(float range)
    {
        return Random2DOffset(0f, range);
    }

    /// <summary>
    /// A random offset in the XY plane (z = 0) whose length lies between min and max.
    /// </summary>
    public static Vector3 Random2DOffset(float min, float max)
    {
        float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        float length = UnityEngine.Random.Range(min, max);
        return new Vector3(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length, 0f);
    }

    /// <summary>
    /// A random direction in the XY plane at exactly the range.
    /// </summary>
    public static Vector3 Random2DOffsetAtRange(float range)
    {
        return Random2DOffset(range, range);
    }

    /// <summary>
    /// Seconds as a count of FixedUpdate ticks.
    /// </summary>
    public static int TimeToTick(float seconds)
    {
        return Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
    }
}
