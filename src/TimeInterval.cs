/*
 * Rate-limits actions by game time: ExecuteIfPassed returns true once the interval has elapsed
 * since its last true result.
 */
using UnityEngine;
public class TimeInterval
{
    private float lastExecute;
    private readonly float _min;
    private readonly float _max;
    private float nextInterval = -1f;

    /// <summary>
    /// The default startVal dates the last run 1000 seconds back, so the first check passes; max 0
    /// fixes the interval at min.
    /// </summary>
    public TimeInterval(float startVal = -1000, float min = 0, float max = 0)
    {
        _min = min;
        if (max == 0)
            max = min;
        _max = max;
        RecalculateNextInterval();
        lastExecute = Time.time + startVal;
    }

    private void RecalculateNextInterval()
    {
        nextInterval = _min + (_max - _min) * Random.value;
    }

    public bool ExecuteIfPassed()
    {
        if (ExecuteIfPassed(nextInterval))
        {
            // Only a success draws a new interval between min and max.
            RecalculateNextInterval();
            return true;
        }
        return false;
    }

    public bool ExecuteIfPassed(float time)
    {
        if (Time.time - lastExecute >= time)
        {
            lastExecute = Time.time;
            return true;
        }
        return false;
    }
}
