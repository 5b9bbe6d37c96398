using System.Runtime.InteropServices;

/// <summary>
/// Echo suppression, gain control and noise canceling of the microphone, on SpeexDSP: the played
/// audio goes in through ProcessReverseStream as the echo reference, the captured audio through
/// ProcessStream and is replaced in place. Both take 16-bit mono blocks of 10 ms. Where the
/// library is missing the constructor throws DllNotFoundException.
/// </summary>
internal sealed class AudioProcessor
{
    private const string SpeexDsp = "libspeexdsp";

    private const int SPEEX_ECHO_SET_SAMPLING_RATE = 24;
    private const int SPEEX_PREPROCESS_SET_DENOISE = 0;
    private const int SPEEX_PREPROCESS_SET_AGC = 2;
    private const int SPEEX_PREPROCESS_SET_DEREVERB = 8;
    private const int SPEEX_PREPROCESS_SET_ECHO_STATE = 24;

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr speex_echo_state_init(int frame_size, int filter_length);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern void speex_echo_state_destroy(IntPtr st);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern int speex_echo_ctl(IntPtr st, int request, ref int ptr);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern void speex_echo_playback(IntPtr st, IntPtr play);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern void speex_echo_capture(IntPtr st, IntPtr rec, short[] output);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr speex_preprocess_state_init(int frame_size, int sampling_rate);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern void speex_preprocess_state_destroy(IntPtr st);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern int speex_preprocess_ctl(IntPtr st, int request, ref int ptr);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern int speex_preprocess_ctl(IntPtr st, int request, IntPtr ptr);

    [DllImport(SpeexDsp, CallingConvention = CallingConvention.Cdecl)]
    private static extern int speex_preprocess_run(IntPtr st, IntPtr x);

    private readonly int frameSize;
    private IntPtr echoState;
    private IntPtr preprocessState;
    private short[] echoOutput;

    /// <summary>
    /// The echo filter covers 200 ms of echo tail.
    /// </summary>
    public AudioProcessor(int sampleRate, bool echoSuppressor, bool agc, bool noiseCanceling, bool dereverb)
    {
        frameSize = sampleRate / 100;
        preprocessState = speex_preprocess_state_init(frameSize, sampleRate);

        int on = noiseCanceling ? 1 : 0;
        speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_DENOISE, ref on);
        on = agc ? 1 : 0;
        speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_AGC, ref on);
        on = dereverb ? 1 : 0;
        speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_DEREVERB, ref on);

        if (echoSuppressor)
        {
            echoState = speex_echo_state_init(frameSize, sampleRate / 5);
            int rate = sampleRate;
            speex_echo_ctl(echoState, SPEEX_ECHO_SET_SAMPLING_RATE, ref rate);
            speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_ECHO_STATE, echoState);
            echoOutput = new short[frameSize];
        }
    }

    /// <summary>
    /// Processes one captured block of length bytes at data, in place.
    /// </summary>
    public void ProcessStream(IntPtr data, int length)
    {
        if (length != frameSize * 2)
            return;

        if (echoState != IntPtr.Zero)
        {
            speex_echo_capture(echoState, data, echoOutput);
            Marshal.Copy(echoOutput, 0, data, frameSize);
        }

        speex_preprocess_run(preprocessState, data);
    }

    /// <summary>
    /// Takes one played block of length bytes at data as the echo reference.
    /// </summary>
    public void ProcessReverseStream(IntPtr data, int length)
    {
        if (echoState != IntPtr.Zero && length == frameSize * 2)
            speex_echo_playback(echoState, data);
    }

    public void Release()
    {
        if (preprocessState != IntPtr.Zero)
        {
            speex_preprocess_state_destroy(preprocessState);
            preprocessState = IntPtr.Zero;
        }

        if (echoState != IntPtr.Zero)
        {
            speex_echo_state_destroy(echoState);
            echoState = IntPtr.Zero;
        }
    }
}
