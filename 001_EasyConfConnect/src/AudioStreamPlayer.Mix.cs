public sealed partial class AudioStreamPlayer
{
    private List<short> peakHistory = new List<short>();

    /// <summary>
    /// Mixes count samples of every channel that has audio to play into one 16-bit mono block;
    /// null when none has. Two or more channels are scaled by 1 / sqrt(channels) and the sum is
    /// clamped. The volume level is the mean of the last 15 block peaks.
    /// </summary>
    private byte[] ReadMixedBytes(int count)
    {
        List<short[]> blocks = new List<short[]>();

        lock (syncRoot)
        {
            foreach (var channel in channels)
            {
                short[] samples = channel.DequeueSamples(count);
                if (samples != null)
                    blocks.Add(samples);
            }
        }

        if (blocks.Count == 0)
            return null;

        float scale = blocks.Count > 1 ? (float)(1 / Math.Sqrt(blocks.Count)) : 1f;
        short[] mixed = new short[count];

        for (int i = 0; i < count; i++)
        {
            float sum = 0f;
            foreach (short[] block in blocks)
                sum += block[i];

            sum *= scale;
            if (sum > short.MaxValue) sum = short.MaxValue;
            if (sum < short.MinValue) sum = short.MinValue;
            mixed[i] = (short)sum;
        }

        peakHistory.Add(mixed.Max());
        if (peakHistory.Count > 15)
            peakHistory.RemoveAt(0);
        SetVolumeLevel(peakHistory.Average(p => (double)p));

        byte[] bytes = new byte[count * 2];
        Buffer.BlockCopy(mixed, 0, bytes, 0, bytes.Length);
        return bytes;
    }
}
