using System;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// One Interaction Context session: created through PointerInterop on the given synchronization
/// context (where its outputs and inertia steps then run) and set to recognise manipulations with
/// inertia, taps, secondary taps and holds. A window hands it each pointer message through
/// ProcessPointerFrames and receives the recognised interactions through Output.
/// </summary>
internal sealed class InteractionHandler : IDisposable
{
    private static readonly PointerInterop.ConfigEntry[] Configuration = new PointerInterop.ConfigEntry[]
    {
        new PointerInterop.ConfigEntry(PointerInterop.InteractionProperty.Manipulation,
            PointerInterop.InteractionValue.Manipulation
            | PointerInterop.InteractionValue.ManipulationTranslationX
            | PointerInterop.InteractionValue.ManipulationTranslationY
            | PointerInterop.InteractionValue.ManipulationScaling
            | PointerInterop.InteractionValue.ManipulationTranslationInertia
            | PointerInterop.InteractionValue.ManipulationScalingInertia),
        new PointerInterop.ConfigEntry(PointerInterop.InteractionProperty.Tap,
            PointerInterop.InteractionValue.Tap | PointerInterop.InteractionValue.TapDouble),
        new PointerInterop.ConfigEntry(PointerInterop.InteractionProperty.SecondaryTap, PointerInterop.InteractionValue.SecondaryTap),
        new PointerInterop.ConfigEntry(PointerInterop.InteractionProperty.Hold, PointerInterop.InteractionValue.Hold),
    };

    private IntPtr session;

    /// <summary>
    /// Raised for each output of the context. The context's descriptor holds the output only
    /// during the call.
    /// </summary>
    internal event Action<ChannelContext> Output;

    internal InteractionHandler(SynchronizationContext syncContext)
    {
        session = PointerInterop.CreateSession(this, syncContext);
        PointerInterop.SetInteractionConfigurationInteractionContext(session, Configuration.Length, Configuration);
        // Every pointer handed in is processed, without first adding each with AddPointerInteractionContext.
        PointerInterop.SetPropertyInteractionContext(session, PointerInterop.InteractionSetting.FilterPointers, 0);
    }

    /// <summary>
    /// Feeds the context every frame of the message's pointer since the last message: the first
    /// history call with zero counts asks for the counts, the second fills the frames.
    /// </summary>
    internal void ProcessPointerFrames(IntPtr wParam)
    {
        int pointerId = PointerInterop.GetPointerId(wParam);
        int entries = 0;
        int pointers = 0;
        if (!PointerInterop.GetPointerFrameInfoHistory(pointerId, ref entries, ref pointers, IntPtr.Zero))
        {
            PointerInterop.ThrowLastWin32Error();
        }
        PointerInterop.PointerInfo[] frames = new PointerInterop.PointerInfo[entries * pointers];
        if (!PointerInterop.GetPointerFrameInfoHistory(pointerId, ref entries, ref pointers, frames))
        {
            PointerInterop.ThrowLastWin32Error();
        }
        IntPtr hr = PointerInterop.ProcessPointerFramesInteractionContext(session, entries, pointers, frames);
        if (PointerInterop.IsNegative(hr))
        {
            throw new COMException(PointerInterop.GetErrorMessage(hr), (int)hr.ToInt64());
        }
    }

    /// <summary>Called by PointerInterop with the output copied into the session's context.</summary>
    internal void HandleInteractionOutput(ChannelContext context)
    {
        Output?.Invoke(context);
    }

    /// <summary>Destroys the session; later calls pass a zero handle, which DestroySession ignores.</summary>
    public void Dispose()
    {
        PointerInterop.DestroySession(session);
        session = IntPtr.Zero;
    }
}
