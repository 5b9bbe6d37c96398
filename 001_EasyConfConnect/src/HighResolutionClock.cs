/*
 * Produces wall-clock time in 100-nanosecond ticks since the Unix epoch. It reads the UTC time
 * once, at construction or ResetBaseline, then adds Stopwatch time elapsed since then, so readings
 * advance smoothly between resets.
 */
using System;
using System.Diagnostics;
using System.Runtime;

public sealed class HighResolutionClock
{
    public HighResolutionClock()
    {
        ResetBaseline();
    }

    public void ResetBaseline()
    {
        HighResolutionClock clock = this;
        DateTimeOffset utcNow = DateTimeOffset.UtcNow;
        // Multiplying milliseconds by 10,000 gives 100 ns ticks, so the baseline itself is only
        // millisecond-precise.
        clock.baseTicks = utcNow.ToUnixTimeMilliseconds() * 0x2710L;
        clock.baseTimestamp = Stopwatch.GetTimestamp();
    }

    public long GetRawElapsed()
    {
        long timestamp = Stopwatch.GetTimestamp();
        return timestamp - this.baseTimestamp;
    }

    public long GetElapsedTicks()
    {
        long rawElapsed = this.GetRawElapsed();
        long ticksPerSecond = 10000000L;
        long frequency = Stopwatch.Frequency;
        // Splitting into whole seconds and a remainder keeps rawElapsed * 10,000,000 from
        // overflowing; e.g. frequency 3,000,000 and raw 4,500,000 give 10,000,000 + 5,000,000 =
        // 15,000,000 ticks.
        long seconds = rawElapsed / frequency;
        long remainder = rawElapsed % frequency;
        return seconds * ticksPerSecond + remainder * ticksPerSecond / frequency;
    }

    public long GetTicks()
    {
        return this.baseTicks + this.GetElapsedTicks();
    }

    private long baseTicks;

    private long baseTimestamp;
}
