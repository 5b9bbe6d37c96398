/*
 * Holds the state of one interaction channel: a native handle, the handler and synchronization
 * context to report to, and the latest interaction payload. The constructor stores its three
 * arguments and marks the channel active, and SetActive can switch it off later.
 */
using System;
using System.Threading;

internal sealed class ChannelContext
{
    /// <summary>
    /// Written directly by other code; the HasFlag methods read its Flags at call time, so they
    /// reflect the last payload stored.
    /// </summary>
    internal PointerInterop.InteractionPayload descriptor;
    private IntPtr handle;
    private InteractionHandler callbackTarget;
    private SynchronizationContext syncContext;

    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isActive;

    internal ChannelContext(IntPtr a, InteractionHandler v, SynchronizationContext g)
    {
        handle = a;
        callbackTarget = v;
        syncContext = g;

        SetActive(true);
    }

    internal IntPtr GetHandle()
    {
        IntPtr x = handle;

        return x;
    }

    /// <summary>
    /// HasFlagOne tests Begin, HasFlagTwo tests End and HasFlagEight tests Inertia, and more than
    /// one can be true at once.
    /// </summary>
    internal bool HasFlagOne()
    {
        bool xs = (descriptor.Flags & PointerInterop.InteractionFlags.Begin) != 0;

        return xs;
    }

    internal bool HasFlagEight()
    {
        bool xs = (descriptor.Flags & PointerInterop.InteractionFlags.Inertia) != 0;

        return xs;
    }

    internal bool HasFlagTwo()
    {
        bool xs = (descriptor.Flags & PointerInterop.InteractionFlags.End) != 0;

        return xs;
    }

    internal bool IsActive()
    {
        bool x = isActive;

        return x;
    }

    internal void SetActive(bool n)
    {
        isActive = n;
    }

    internal InteractionHandler GetCallbackTarget()
    {
        InteractionHandler x = callbackTarget;

        return x;
    }

    internal SynchronizationContext GetSyncContext()
    {
        SynchronizationContext x = syncContext;

        return x;
    }
}
