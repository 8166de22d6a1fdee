using UnityEngine;
using Zenject;
using UniRx;
using System;

/// <summary>
/// Implements TimeService with a time gotten from external source,
/// for example a server. Time advances from the last synced
/// external time using the unscaled game time.
/// </summary>
public class ExternalTimeService : TimeService
{
    /// <summary>
    /// Before ValidateWithCloudTime is called, both clocks count from a default DateTime and zero
    /// ticks.
    /// </summary>
    bool isValid = false;
    long externalTicksAtSync;
    DateTime externalDateTimeAtSync;
    float unityTimeAtSync;

    /// <summary>
    /// Extrapolates from the last sync using unscaled time, so pausing or time scale does not
    /// affect the result.
    /// </summary>
    public DateTime NowUTC() // We should never, ever use local time.
    {
        if (isValid)
            return externalDateTimeAtSync.AddSeconds(Time.unscaledTime - unityTimeAtSync);
        else
            return externalDateTimeAtSync.AddSeconds(Time.unscaledTime - unityTimeAtSync);
    }

    /// <summary>
    /// Tick length is 100ns => 10 000 ticks in 1 ms, 10ms~100000ticks,
    /// 1s~10 000 000 ticks, externalTicksAtSync is the external time at sync in ticks.
    /// </summary>
    public long NowTicks() // This is different, we need to adjust based on external ticks.
    {
        if (isValid)
            return externalTicksAtSync + Convert.ToInt64((Time.unscaledTime - unityTimeAtSync) * 10000000f);
        else
            return externalTicksAtSync + Convert.ToInt64((Time.unscaledTime - unityTimeAtSync) * 10000000f);
    }

    /// <summary>
    /// Sets the validation time, and initializes the services according to that.
    /// </summary>
    public void ValidateWithCloudTime(long cloudTicks)
    {
        externalTicksAtSync = cloudTicks;
        // Cloud ticks are read as DateTime ticks, 100 ns each from 0001-01-01.
        externalDateTimeAtSync = new DateTime(cloudTicks);
        unityTimeAtSync = Time.unscaledTime;
        isValid = true;
    }

    public void Invalidate() {
        isValid = false;
    }
}
