using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Integer moving average over the last windowSize samples. The sum is a long, so many int samples
/// cannot overflow it. The division truncates toward zero, so samples 3 and 4 average to 3.
/// </summary>
public sealed class MovingAverage
{
    private long _sum;
    private int _average;
    private Queue<int> _samples = new Queue<int>();
    private int _windowSize = 16;
    public MovingAverage(int windowSize)
    {
        this._windowSize = windowSize;
    }

    public int GetAverage()
    {
        return _average;
    }

    private void SetAverage(int value)
    {
        _average = value;
    }

    public int AddSample(int nextSample)
    {
        // Keep a running total of all the values in the queue.  Then we don't have
        // to sum up all the values every time we need to compute the average.
        _sum += nextSample;

        // Now enqueue the passed value.  The computed averated is the same as the
        // average of the previous "N" values plus the newly passed value.
        _samples.Enqueue(nextSample);

        // If the length is greater than the specified "window size", we need to
        // "dequeue" (remove) the value that was queued the longest ago and remove
        // it from the sum.

        if (_samples.Count > _windowSize) { _sum -= _samples.Dequeue(); }

        // Now that we have the sum of the last several values, the average is easy
        // to calculate.  Sum divided by Count gives us the computed average.

        SetAverage((int)(_sum / _samples.Count));
        return GetAverage();
    }
}
