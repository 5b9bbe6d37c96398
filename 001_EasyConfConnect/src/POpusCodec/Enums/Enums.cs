/*
 * Enums whose explicit values match the numeric constants of the Opus codec API for bandwidth,
 * channels, delay, application type, sampling rate and signal hint.
 */
namespace POpusCodec.Enums
{
    public enum Bandwidth
    {
        Narrowband = 1101,
        Mediumband = 1102,
        Wideband = 1103,
        SuperWideband = 1104,
        Fullband = 1105
    }

    public enum Channels
    {
        Mono = 1,
        Stereo = 2
    }

    public enum Delay
    {
        /// <summary>
        /// Each value is twice the milliseconds in its name, e.g. Delay2dot5ms is 5 and Delay60ms
        /// is 120.
        /// </summary>
        Delay2dot5ms = 5,
        Delay5ms = 10,
        Delay10ms = 20,
        Delay20ms = 40,
        Delay40ms = 80,
        Delay60ms = 120
    }

    public enum ForceChannels
    {
        /// <summary>
        /// NoForce here and Auto in SignalHint both use -1000, the Opus auto value.
        /// </summary>
        NoForce = -1000,
        Mono = 1,
        Stereo = 2
    }

    public enum OpusApplicationType
    {
        Voip = 2048,
        Audio = 2049,
        RestrictedLowDelay = 2051
    }

    public enum SamplingRate
    {
        Sampling08000 = 8000,
        Sampling12000 = 12000,
        Sampling16000 = 16000,
        Sampling24000 = 24000,
        Sampling48000 = 48000
    }

    public enum SignalHint
    {
        Auto = -1000,
        Voice = 3001,
        Music = 3002
    }
}
