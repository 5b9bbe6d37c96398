/*
 * Estimates the receive speed of one network interface and reports it to subscribers. The
 * constructor picks the first Ethernet interface that is up, or failing that any up interface that
 * is not loopback, and then starts a loop that runs a measurement on a pool thread every
 * SampleIntervalMs. Each measurement takes ten 100 ms readings of the adapter's IPv4 received-byte
 * counter, averages the latest ten rates and invokes the listeners added through
 * AddSampleListener. Stop sets a flag that ends the loop and suppresses any report still pending.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;

public sealed class SpeedMonitor
{
    private NetworkInterface[] NetworkList;
    private NetworkInterface UsedNetwork;
    private SpeedSampleHandler ReceivedOn20Seconds;
    private Stopwatch watch = new Stopwatch();
    private long lastBytesReceived = 0L;
    private IEnumerable<double> samples = Enumerable.Empty<double>();
    public int SampleIntervalMs = 1000;
    private bool Disposing = false;

    public SpeedMonitor()
    {
        NetworkList = NetworkInterface.GetAllNetworkInterfaces();
        UsedNetwork = NetworkList.Where(a => a.NetworkInterfaceType == NetworkInterfaceType.Ethernet && a.OperationalStatus == OperationalStatus.Up).FirstOrDefault()
            ?? NetworkList.Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback).FirstOrDefault();
        StartMonitoring();
    }

    #region Delegates

    /// <summary>
    /// Subscribing takes no lock: the handler is combined into the current delegate and swapped in
    /// with CompareExchange, and if another thread changed the field in between, the loop retries
    /// on the newer value.
    /// </summary>
    public void AddSampleListener(SpeedSampleHandler aReceived)
    {
        SpeedSampleHandler original;
        SpeedSampleHandler assumed;
        original = this.ReceivedOn20Seconds;
        do
        {
            assumed = original;
            original = Interlocked.CompareExchange<SpeedSampleHandler>(ref this.ReceivedOn20Seconds, (SpeedSampleHandler)Delegate.Combine(assumed, aReceived), assumed);
        } while (original != assumed);
    }

    public void RemoveSampleListener(SpeedSampleHandler aReceived)
    {
        SpeedSampleHandler original;
        SpeedSampleHandler assumed;
        original = this.ReceivedOn20Seconds;
        do
        {
            assumed = original;
            // Unsubscribing uses the same compare-and-retry loop, with Delegate.Remove in place of
            // Combine.
            original = Interlocked.CompareExchange<SpeedSampleHandler>(ref this.ReceivedOn20Seconds, (SpeedSampleHandler)Delegate.Remove(assumed, aReceived), assumed);
        }
        while (original != assumed);
    }


    #endregion


    internal void Stop()
    {
        Disposing = true;
    }


    private double GetReceived()
    {
        double result;
        // Take 10 samples one after another

        for (int i = 0; i < 10; i++)
        {
            watch.Restart();
            Thread.Sleep(100); // Wait 100 msec
            var period = watch.Elapsed.TotalSeconds;

            // Calculate the speed based on Stopwatch values
            long adapterBytesReceived = UsedNetwork.GetIPv4Statistics().BytesReceived;

            // The rate is divided by the measured elapsed time rather than the nominal 100 ms, so
            // a longer sleep does not inflate it; samples keeps the newest rate first and holds at
            // most ten.
            double sample = (adapterBytesReceived - lastBytesReceived) / period;
            lastBytesReceived = adapterBytesReceived;
            samples = new[] { sample }.Concat(samples).Take(10);
        }

        // Average over samples
        result = samples.Sum() / samples.Count();

        // Converts bytes per second to kilobits per second: 128,000 B/s × 8 / 1024 = 1000.
        return result * 8 / 1024;
    }

    /// <summary>
    /// Each cycle awaits the measurement before the next delay, so measurements never overlap, and
    /// one cycle lasts SampleIntervalMs plus about one second of sampling.
    /// </summary>
    private async void StartMonitoring()
    {
        while (!Disposing)
        {
            await Task.Delay(SampleIntervalMs);
            await Task.Run(this.SendReceived);
        }
    }

    private void SendReceived()
    {
        // With no usable interface nothing is reported, but the loop keeps running.
        if (UsedNetwork == null)
            return;
        var received = GetReceived();
        // The flag is checked again after roughly a second of sampling, so a Stop call made during
        // that time suppresses the report.
        if (!Disposing)
            ReceivedOn20Seconds?.Invoke(received);
    }

    public delegate void SpeedSampleHandler(double amount);
}
