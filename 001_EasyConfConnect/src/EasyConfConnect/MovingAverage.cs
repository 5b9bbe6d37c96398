/*
 * Keeps a running mean of the last windowSize ushort samples by adding each new sample to a long
 * total and subtracting the sample dropped from the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyConfConnect;

namespace
EasyConfConnect
{
    public class MovingAverage
    {
        private Queue<ushort> samples = new Queue<ushort>();
        private long sampleAccumulator;
        public ushort Average { get; private set; }

        int _windowSize = 16;
        public MovingAverage(int windowSize) => _windowSize = windowSize;

        public void ComputeAverage(UInt16 newSample)
        {
            sampleAccumulator += newSample;

            samples.Enqueue(newSample);

            if (samples.Count > _windowSize)
            {
                sampleAccumulator -= samples.Dequeue();
            }
            // Integer division truncates: with window 2, samples 10, 20 and 31 leave 20 and 31,
            // total 51, and an average of 25.
            Average = (ushort)(sampleAccumulator / samples.Count);
        }
    }
}
