/*
 * Wraps the Windows pointer, touch-injection, feedback and Interaction Context APIs, and keeps a
 * static registry that links each native interaction context handle to a ChannelContext.
 * CreateSession creates a native context, records it in the dictionary and registers the shared
 * OnInteractionOutput callback, passing the handle as client data. Native output comes back
 * through that callback, which decodes the payload and hands the context to its callback target.
 * When an output signals ongoing inertia, the context is queued, and a 15 ms timer drains the
 * queue and posts ProcessInertiaInteractionContext onto the context's SynchronizationContext.
 * DestroySession deactivates and unregisters the context before destroying the native handle, and
 * syncRoot guards the dictionary and the queue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

[SuppressUnmanagedCodeSecurity]
internal static partial class PointerInterop
{
    /// <summary>
    /// Runs once at type initialisation. The timer starts here, so syncRoot and pendingInertia are
    /// created before it, because its callback locks the one and drains the other.
    /// </summary>
    static PointerInterop()
    {
        syncRoot = new object();
        // GetCursorInfo needs CursorInfo.Size set to the struct's marshalled size, and
        // IsCursorShowing reads that size from this field.
        CursorInfoSize = Marshal.SizeOf(default(CursorInfo));
        pendingInertia = new Queue<ChannelContext>();
        contexts = new Dictionary<long, ChannelContext>();
        // The first tick comes after 100 ms and then every 15 ms, on a thread-pool thread, with no
        // state object.
        inertiaTimer = new Timer(OnInertiaTimer, null, 100, 15);
        // The delegate is kept in a static field so it stays reachable while native code holds the
        // function pointer made from it in CreateSession.
        outputCallback = OnInteractionOutput;
    }

    /// <summary>
    /// With PreserveSig false, a failing HRESULT from any import marked this way is thrown as an
    /// exception instead of being returned.
    /// </summary>
    [DllImport("ninput.dll", EntryPoint = "CreateInteractionContext", PreserveSig = false)]
    private static extern void CreateInteractionContext(out IntPtr context);

    /// <summary>
    /// Timer callback that drives inertia. It swaps the queued contexts out under the lock and does
    /// the rest unlocked, so OnInteractionOutput can keep enqueueing meanwhile.
    /// </summary>
    private static void OnInertiaTimer(object state)
    {
        ChannelContext[] batch = null;

        lock (syncRoot)
        {
            bool hasPending = pendingInertia.Count > 0;
            if (hasPending)
            {
                batch = pendingInertia.ToArray();
                pendingInertia.Clear();
            }
        }

        bool hasBatch = batch != null;
        if (hasBatch)
        {
            for (int i = 0; i < batch.Length; i++)
            {
                ChannelContext context = batch[i];
                // Keeps only the first entry per handle. For a batch [A, B, A], index 2 matches
                // index 0 and becomes null, so A and B are each posted once even if A queued
                // several outputs within one tick.
                for (int j = 0; j < i; j++)
                {                   
                    bool duplicate = batch[j].GetHandle() == context.GetHandle();
                    if (duplicate)
                    {
                        context = null;
                        break;
                    }
                }                              

                // Null entries (duplicates) and contexts that DestroySession deactivated after
                // they were queued are skipped here.
                bool active = context != null && context.IsActive();
                if (active)
                {
                    // Inertia processing is marshalled onto the context's own
                    // SynchronizationContext, so native calls on that handle run there rather than
                    // on the timer thread.
                    context.GetSyncContext().Post(delegate (object item)
                    {
                        ChannelContext target = (ChannelContext)item;
                        // Checked again because DestroySession may run between the post and its
                        // execution, and the handle must not be used after it is destroyed.
                        bool stillActive = target.IsActive();
                        if (stillActive)
                        {
                            // Outputs produced by this call come back through OnInteractionOutput,
                            // which may queue the context again, so inertia advances one step per
                            // tick until an output ends it.
                            ProcessInertiaInteractionContext(target.GetHandle());
                        }
                    }, context);
                }                
            } 
        }        
    }    

    /// <summary>
    /// Native output callback. interactionContext receives the client data given at registration,
    /// which CreateSession sets to the handle itself, so it doubles as the dictionary key.
    /// </summary>
    private static void OnInteractionOutput(IntPtr interactionContext, nint output)
    {
        ChannelContext context;
        lock (syncRoot)
        {
            // An unknown handle, such as one already destroyed, leaves context null, and the
            // output is then ignored.
            contexts.TryGetValue(interactionContext.ToInt64(), out context);                   
        }

        bool found = context != null;
        if (found)
        {
            // The payload is copied into the context before the handler runs so the handler reads
            // it from context.descriptor. Each new output overwrites it.
            context.descriptor = (InteractionPayload)Marshal.PtrToStructure(output, typeof(InteractionPayload));
            context.GetCallbackTarget().HandleInteractionOutput(context);

            // The context is queued only when it is active, the output carries Inertia, and the
            // output is neither End nor Cancel. For example, flags Inertia|End stop the cycle.
            bool needsInertia = context.IsActive() && (context.descriptor.Flags & InteractionFlags.Inertia) != 0 && (context.descriptor.Flags & (InteractionFlags.End | InteractionFlags.Cancel)) == 0;
            if (needsInertia)
            {
                lock (syncRoot)
                {                                                                
                    // Duplicates may be queued here; OnInertiaTimer drops them per batch.
                    pendingInertia.Enqueue(context);                    
                }
            }            
        }        
    }


    
    /// <summary>
    /// Marshalled size of CursorInfo, computed once in the static constructor.
    /// </summary>
    internal static readonly int CursorInfoSize;

    /// <summary>
    /// Holding the Timer in a static field keeps it reachable, so it is not collected and does not
    /// stop firing.
    /// </summary>
    private static Timer inertiaTimer;

    /// <summary>
    /// Contexts waiting for an inertia step. OnInteractionOutput fills it, OnInertiaTimer drains
    /// it, and both do so under syncRoot.
    /// </summary>
    private static Queue<ChannelContext> pendingInertia;

    /// <summary>
    /// Keyed by the native handle as a 64-bit value. CreateSession adds entries and DestroySession
    /// removes them.
    /// </summary>
    private static Dictionary<long, ChannelContext> contexts;

    private static OutputCallback outputCallback;

    /// <summary>
    /// The one lock for both contexts and pendingInertia.
    /// </summary>
    private static object syncRoot;

    /// <summary>
    /// A manipulation change, either for one step or accumulated, laid out field by field for
    /// native marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ManipulationDelta
    {
        public float TranslationX;

        public float TranslationY;

        public float Scale;

        public float Rotation;

        public float Expansion;
    }

    /// <summary>
    /// Manipulation view of an output: the change since the last output, the running total, the
    /// velocities and the state, in native order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteractionArgument
    {
        [MarshalAs(UnmanagedType.Struct)]
        public ManipulationDelta Current;

        [MarshalAs(UnmanagedType.Struct)]
        public ManipulationDelta Cumulative;

        [MarshalAs(UnmanagedType.Struct)]
        public ManipulationVelocity Velocities;

        public ManipulationState State;
    }

    internal struct ManipulationVelocity
    {
        public float VelocityX;

        public float VelocityY;

        public float AngularVelocity;

        public float ExpansionVelocity;
    }

    /// <summary>
    /// Rectangle stored as left/top/right/bottom edges in native RECT order, unlike Rectangle's
    /// x/y/width/height.
    /// </summary>
    internal struct EdgeRect
    {
        public EdgeRect(Rectangle rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Right = rect.Right;
            Bottom = rect.Bottom;
        }

        /// <summary>
        /// Takes a size, not a far edge: (10, 20, 30, 40) gives Right 40 and Bottom 60.
        /// </summary>
        public EdgeRect(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Right = Left + width;
            Bottom = Top + height;
        }

        public int GetWidth()
        {
            int width = Right - Left;
            return width;
        }

        public int GetHeight()
        {
            int height = Bottom - Top;
            return height;
        }

        public Rectangle ToRectangle()
        {
            Rectangle rect = new Rectangle(Left, Top, GetWidth(), GetHeight());
            return rect;
        }

        /// <summary>
        /// Moves every edge outward. Negative values shrink the rectangle with no clamping, unlike
        /// Contract.
        /// </summary>
        public void Inflate(int dx, int dy)
        {
            Left -= dx;
            Top -= dy;
            Right += dx;
            Bottom += dy;
        }

        /// <summary>
        /// Moves each edge inward by its own amount, then clamps so width and height never go
        /// negative. Left 0 and Right 10, contracted by 8 on both sides, gives Left 8 and Right 2,
        /// then Right is reset to 8, width 0.
        /// </summary>
        public void Contract(int left, int top, int right, int bottom)
        {
            Left += left;
            Top += top;
            Right -= right;
            Bottom -= bottom;
            bool collapsedVertically = Bottom < Top;
            if (collapsedVertically)
            {
                Bottom = Top;
            }

            bool collapsedHorizontally = Right < Left;
            if (collapsedHorizontally)
            { 
                Right = Left;
            }
        }

        public void Offset(int dx, int dy)
        {
            Left += dx;
            Top += dy;
            Right += dx;
            Bottom += dy;
        }

        public int Left;

        public int Top;

        public int Right;

        public int Bottom;
    }

    /// <summary>
    /// Two-int point used inside marshalled structs in place of System.Drawing.Point.
    /// </summary>
    internal struct PointInt
    {
        public PointInt(int x, int y)
        {
            X = x;
            Y = y;
        }

        public PointInt(Point point)
        {
            X = point.X;
            Y = point.Y;
        }

        public Point ToPoint()
        {
            Point point = new Point(X, Y);
            return point;
        }

        /// <summary>
        /// Writes into an existing Point by reference instead of building a new one, as ToPoint
        /// does.
        /// </summary>
        public void CopyTo(ref Point point)
        {
            point.X = X;
            point.Y = Y;
        }

        public void CopyFrom(Point point)
        {
            X = point.X;
            Y = point.Y;
        }

        public void CopyFrom(PointInt other)
        {
            X = other.X;
            Y = other.Y;
        }

        public int X;

        public int Y;
    }

    internal struct PointerPenInfo
    {
        [MarshalAs(UnmanagedType.Struct)]
        public PointerInfo Pointer;

        public PenFlags Flags;

        public PenMask Mask;

        public uint Pressure;

        public uint Rotation;

        public int TiltX;

        public int TiltY;
    }

    /// <summary>
    /// Sequential layout. The field order must match the native pointer info record for
    /// GetPointerInfo and the frame and history calls to fill it correctly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PointerInfo
    {
        public PointerInputType Type;

        public int Id;

        public int FrameId;

        public PointerChangeFlags Flags;

        public IntPtr SourceDevice;

        public IntPtr HwndTarget;

        [MarshalAs(UnmanagedType.Struct)]
        public PointInt PixelLocation;

        [MarshalAs(UnmanagedType.Struct)]
        public PointInt ScreenLocation;

        [MarshalAs(UnmanagedType.Struct)]
        public PointInt PreviousPixelLocation;

        [MarshalAs(UnmanagedType.Struct)]
        public PointInt PreviousScreenLocation;

        public uint Timestamp;

        public uint ChangeCount;

        public uint ButtonsPressed;

        public PointerButtonChange ButtonChange;

        public long PerformanceCounter;

        public int Extra;
    }

    internal struct ConfigEntry
    {
        public ConfigEntry(InteractionProperty key, InteractionValue value)
        {
            ConfigKey = key;
            ConfigValue = value;
        }

        public InteractionProperty ConfigKey;

        public InteractionValue ConfigValue;
    }

    internal struct CrossSlideParam
    {
        public CrossSlideParameter Parameter;

        public float Value;
    }

    internal struct HoldPayload
    {
        public HoldData Hold;
    }

    /// <summary>
    /// Size must be set to CursorInfoSize before GetCursorInfo; IsCursorShowing does this.
    /// </summary>
    internal struct CursorInfo
    {
        public int Size;

        public CursorFlags Flags;

        public IntPtr Cursor;

        [MarshalAs(UnmanagedType.Struct)]
        public PointInt ScreenPosition;
    }

    /// <summary>
    /// Used both for reading contacts with GetPointerTouchInfo and for writing them with
    /// InjectTouchInput.
    /// </summary>
    internal struct TouchContact
    {
        [MarshalAs(UnmanagedType.Struct)]
        public PointerInfo Pointer;

        public TouchMask Mask;

        public TouchFlags Flags;

        [MarshalAs(UnmanagedType.Struct)]
        public EdgeRect Contact;

        [MarshalAs(UnmanagedType.Struct)]
        public EdgeRect RawContact;

        public uint Pressure;

        public uint Orientation;
    }

    /// <summary>
    /// Explicit layout that forms a union. Manipulation, CrossSlide and Hold all start at byte 20
    /// and overlap, so writing one overwrites the others, and only one view is meaningful for a
    /// given output.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct InteractionPayload
    {
        [FieldOffset(0)]
        public InteractionProperty Kind;

        [FieldOffset(4)]
        public InteractionFlags Flags;

        [FieldOffset(8)]
        public PointerInputType Type;

        [FieldOffset(12)]
        public float X;

        [FieldOffset(16)]
        public float Y;

        [FieldOffset(20)]
        [MarshalAs(UnmanagedType.Struct)]
        public InteractionArgument Manipulation;

        [FieldOffset(20)]
        [MarshalAs(UnmanagedType.Struct)]
        public ContactState CrossSlide;

        [FieldOffset(20)]
        [MarshalAs(UnmanagedType.Struct)]
        public HoldPayload Hold;
    }

    internal struct ContactState
    {
        public int Flags;
    }

    /// <summary>
    /// StdCall delegate type for the native callback. The first argument is the registered client
    /// data, and the second points to the output record that OnInteractionOutput decodes with
    /// Marshal.PtrToStructure.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void OutputCallback(nint context, nint output);

    /// <summary>
    /// Returns an information context for GetDeviceCaps; it should be released with DeleteDC.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "CreateICW")]
    internal static extern IntPtr CreateICW(string driver, nint device, nint port, nint devMode);

    [DllImport("gdi32.dll", ExactSpelling = true, EntryPoint = "DeleteDC")]
    internal static extern bool DeleteDC(nint hdc);

    [DllImport("gdi32.dll", ExactSpelling = true, EntryPoint = "GetDeviceCaps")]
    internal static extern int GetDeviceCaps(nint hdc, int index);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "SystemParametersInfoW")]
    internal static extern bool SystemParametersInfoW(int action, int param, IntPtr data, int winIni);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetWindowFeedbackSetting")]
    internal static extern bool GetWindowFeedbackSetting(nint hwnd, FeedbackType feedback, int flags, ref int size, out int config);

    /// <summary>
    /// This overload passes a single int value by reference.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetWindowFeedbackSetting")]
    internal static extern bool SetWindowFeedbackSetting(nint hwnd, FeedbackType feedback, int flags, int size, ref int config);

    /// <summary>
    /// Same entry point, but the caller passes a raw pointer, such as IntPtr.Zero, instead of a
    /// value.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetWindowFeedbackSetting")]
    internal static extern bool SetWindowFeedbackSetting(nint hwnd, FeedbackType feedback, int flags, int size, IntPtr config);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetCursorInfo")]
    internal static extern bool GetCursorInfo(ref CursorInfo info);

    [DllImport("uxtheme.dll", EntryPoint = "BeginPanningFeedback")]
    internal static extern bool BeginPanningFeedback(nint hwnd);

    [DllImport("uxtheme.dll", EntryPoint = "UpdatePanningFeedback")]
    internal static extern bool UpdatePanningFeedback(nint hwnd, int offsetX, int offsetY, bool inInertia);

    [DllImport("uxtheme.dll", EntryPoint = "EndPanningFeedback")]
    internal static extern bool EndPanningFeedback(nint hwnd, bool animateBack);

    /// <summary>
    /// Must succeed before InjectTouchInput. maxCount bounds how many contacts one injection may
    /// carry.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "InitializeTouchInjection")]
    internal static extern bool InitializeTouchInjection(int maxCount, TouchInjectionMode mode);

    /// <summary>
    /// count gives how many entries of the contacts array are injected.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "InjectTouchInput")]
    internal static extern bool InjectTouchInput(int count, [In] [MarshalAs(UnmanagedType.LPArray)] TouchContact[] contacts);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerType")]
    internal static extern bool GetPointerType(int pointerId, out PointerInputType type);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerInfo")]
    internal static extern bool GetPointerInfo(int pointerId, ref PointerInfo info);

    /// <summary>
    /// The array overload marshals the PointerInfo buffer in both directions, and entriesCount is
    /// in/out. The nint overload below takes a buffer that the caller allocates and owns.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerInfoHistory")]
    internal static extern bool GetPointerInfoHistory(int pointerId, ref int entriesCount, [In][Out][MarshalAs(UnmanagedType.LPArray)] PointerInfo[] infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerInfoHistory")]
    internal static extern bool GetPointerInfoHistory(int pointerId, ref int entriesCount, nint infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameInfo")]
    internal static extern bool GetPointerFrameInfo(int pointerId, ref int pointerCount, [In][Out][MarshalAs(UnmanagedType.LPArray)] PointerInfo[] infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameInfo")]
    internal static extern bool GetPointerFrameInfo(int pointerId, ref int pointerCount, nint infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameInfoHistory")]
    internal static extern bool GetPointerFrameInfoHistory(int pointerId, ref int entriesCount, ref int pointerCount, [In][Out][MarshalAs(UnmanagedType.LPArray)] PointerInfo[] infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameInfoHistory")]
    internal static extern bool GetPointerFrameInfoHistory(int pointerId, ref int entriesCount, ref int pointerCount, nint infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerTouchInfo")]
    internal static extern bool GetPointerTouchInfo(int pointerId, ref TouchContact info);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameTouchInfo")]
    internal static extern bool GetPointerFrameTouchInfo(int pointerId, ref int pointerCount, [In][Out][MarshalAs(UnmanagedType.LPArray)] TouchContact[] infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFrameTouchInfo")]
    internal static extern bool GetPointerFrameTouchInfo(int pointerId, ref int pointerCount, nint infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerPenInfo")]
    internal static extern bool GetPointerPenInfo(int pointerId, ref PointerPenInfo info);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFramePenInfo")]
    internal static extern bool GetPointerFramePenInfo(int pointerId, ref int pointerCount, [In][Out][MarshalAs(UnmanagedType.LPArray)] PointerPenInfo[] infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetPointerFramePenInfo")]
    internal static extern bool GetPointerFramePenInfo(int pointerId, ref int pointerCount, nint infos);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "SkipPointerFrameMessages")]
    internal static extern bool SkipPointerFrameMessages(int pointerId);

    [DllImport("user32.dll", SetLastError = true, EntryPoint = "EnableMouseInPointer")]
    internal static extern bool EnableMouseInPointer([In][MarshalAs(UnmanagedType.Bool)] bool enable);

    [DllImport("user32.dll", EntryPoint = "IsMouseInPointerEnabled")]
    internal static extern bool IsMouseInPointerEnabled();

    [DllImport("ninput.dll", EntryPoint = "DestroyInteractionContext", PreserveSig = false)]
    private static extern void DestroyInteractionContext(nint context);

    [DllImport("ninput.dll", EntryPoint = "RegisterOutputCallbackInteractionContext", PreserveSig = false)]
    private static extern void RegisterOutputCallbackInteractionContext(nint context, nint callback, nint clientData);

    [DllImport("ninput.dll", EntryPoint = "SetInteractionConfigurationInteractionContext", PreserveSig = false)]
    internal static extern void SetInteractionConfigurationInteractionContext(nint context, int count, [In][MarshalAs(UnmanagedType.LPArray)] ConfigEntry[] configuration);

    [DllImport("ninput.dll", EntryPoint = "GetInteractionConfigurationInteractionContext", PreserveSig = false)]
    internal static extern void GetInteractionConfigurationInteractionContext(nint context, int count, [In][Out][MarshalAs(UnmanagedType.LPArray)] ConfigEntry[] configuration);

    [DllImport("ninput.dll", EntryPoint = "SetPropertyInteractionContext", PreserveSig = false)]
    internal static extern void SetPropertyInteractionContext(nint context, InteractionSetting property, int value);

    [DllImport("ninput.dll", EntryPoint = "GetPropertyInteractionContext", PreserveSig = false)]
    internal static extern void GetPropertyInteractionContext(nint context, InteractionSetting property, out int value);

    [DllImport("ninput.dll", EntryPoint = "SetInertiaParameterInteractionContext", PreserveSig = false)]
    internal static extern void SetInertiaParameterInteractionContext(nint context, InertiaParameter parameter, float value);

    [DllImport("ninput.dll", EntryPoint = "GetInertiaParameterInteractionContext", PreserveSig = false)]
    internal static extern void GetInertiaParameterInteractionContext(nint context, InertiaParameter parameter, out float value);

    [DllImport("ninput.dll", EntryPoint = "SetCrossSlideParametersInteractionContext", PreserveSig = false)]
    internal static extern void SetCrossSlideParametersInteractionContext(nint context, int count, [In][MarshalAs(UnmanagedType.LPArray)] CrossSlideParam[] parameters);

    [DllImport("ninput.dll", EntryPoint = "GetCrossSlideParameterInteractionContext", PreserveSig = false)]
    internal static extern void GetCrossSlideParameterInteractionContext(nint context, CrossSlideParameter parameter, out float value);

    [DllImport("ninput.dll", EntryPoint = "SetMouseWheelParameterInteractionContext", PreserveSig = false)]
    internal static extern void SetMouseWheelParameterInteractionContext(nint context, MouseWheelParameter parameter, float value);

    [DllImport("ninput.dll", EntryPoint = "GetMouseWheelParameterInteractionContext", PreserveSig = false)]
    internal static extern void GetMouseWheelParameterInteractionContext(nint context, MouseWheelParameter parameter, out float value);

    [DllImport("ninput.dll", EntryPoint = "ResetInteractionContext", PreserveSig = false)]
    internal static extern void ResetInteractionContext(nint context);

    [DllImport("ninput.dll", EntryPoint = "GetStateInteractionContext", PreserveSig = false)]
    internal static extern void GetStateInteractionContext(nint context, nint pointerInfo, out InteractionState state);

    [DllImport("ninput.dll", EntryPoint = "AddPointerInteractionContext", PreserveSig = false)]
    internal static extern void AddPointerInteractionContext(nint context, int pointerId);

    [DllImport("ninput.dll", EntryPoint = "RemovePointerInteractionContext", PreserveSig = false)]
    internal static extern void RemovePointerInteractionContext(nint context, int pointerId);

    /// <summary>
    /// Not marked PreserveSig false, so the HRESULT comes back as nint. Test it with IsNegative or
    /// IsNonNegative and describe it with GetErrorMessage.
    /// </summary>
    [DllImport("ninput.dll", EntryPoint = "ProcessPointerFramesInteractionContext")]
    internal static extern nint ProcessPointerFramesInteractionContext(nint context, int entriesCount, int pointerCount, [In][MarshalAs(UnmanagedType.LPArray)] PointerInfo[] pointerInfo);

    [DllImport("ninput.dll", EntryPoint = "BufferPointerPacketsInteractionContext", PreserveSig = false)]
    internal static extern void BufferPointerPacketsInteractionContext(nint context, int entriesCount, [In][MarshalAs(UnmanagedType.LPArray)] PointerInfo[] pointerInfo);

    /// <summary>
    /// Returns a raw HRESULT like ProcessPointerFramesInteractionContext, so failures are not
    /// thrown.
    /// </summary>
    [DllImport("ninput.dll", EntryPoint = "ProcessBufferedPacketsInteractionContext")]
    internal static extern nint ProcessBufferedPacketsInteractionContext(nint context);

    /// <summary>
    /// Called from the delegate that OnInertiaTimer posts, on the context's synchronization
    /// context.
    /// </summary>
    [DllImport("ninput.dll", EntryPoint = "ProcessInertiaInteractionContext", PreserveSig = false)]
    internal static extern void ProcessInertiaInteractionContext(nint context);

    [DllImport("ninput.dll", EntryPoint = "StopInteractionContext", PreserveSig = false)]
    internal static extern void StopInteractionContext(nint context);

    [DllImport("ninput.dll", EntryPoint = "SetPivotInteractionContext", PreserveSig = false)]
    internal static extern void SetPivotInteractionContext(nint context, float x, float y, float radius);

    /// <summary>
    /// Creates a native context and ties it to handler and syncContext. The dictionary entry is
    /// added before the callback is registered, so any output already finds its context; Add throws
    /// if the handle key is already present.
    /// </summary>
    internal static nint CreateSession(InteractionHandler handler, SynchronizationContext syncContext)
    {
        IntPtr handle;     
        CreateInteractionContext(out handle);
       
        ChannelContext context = new ChannelContext(handle, handler, syncContext);
        lock (syncRoot) { contexts.Add(handle.ToInt64(), context); }					        
        // The handle is passed as client data, which is how OnInteractionOutput finds this context
        // again.
        RegisterOutputCallbackInteractionContext(handle, Marshal.GetFunctionPointerForDelegate(outputCallback), handle);        

        return handle;
    }

    /// <summary>
    /// IntPtr.Zero is ignored. Deactivation and removal happen under the lock so the timer and the
    /// callback stop using this context. The native destroy runs outside the lock, and it also runs
    /// for a handle that was not in the dictionary.
    /// </summary>
    internal static void DestroySession(IntPtr handle)
    {
        bool valid = handle != IntPtr.Zero;
        if (valid)
        {
            lock (syncRoot)
            {
                bool found = contexts.TryGetValue(handle.ToInt64(), out ChannelContext context);
                if (found)
                {
                    // Entries still in pendingInertia are not removed; this flag makes the timer
                    // and the posted delegate skip them.
                    context.SetActive(false);
                    contexts.Remove(handle.ToInt64());
                }
            }            

            DestroyInteractionContext(handle);             
        }
    }

    /// <summary>
    /// The pointer id is the low 16 bits of a pointer message wParam.
    /// </summary>
    internal static int GetPointerId(nint wParam)
    {
        int pointerId = GetLowWord(wParam);

        return pointerId;
    }

    /// <summary>
    /// Tests flag against the high 16 bits only. For wParam 0x00040007, the id is 7 and the flag
    /// word is 4.
    /// </summary>
    internal static bool HasPointerFlag(nint wParam, PointerFlags flag)
    {
        bool hasFlag = (GetHighWord(wParam) & (int)flag) != 0;

        return hasFlag;
    }

    /// <summary>
    /// Unsigned result: bits 16-31 as 0..65535. Bits above 31 of a 64-bit value are discarded.
    /// </summary>
    internal static int GetHighWord(IntPtr value)
    {
        int word = (int)((value.ToInt64() >> 16) & (long)((ulong)65535));

        return word;
    }

    internal static int GetLowWord(IntPtr value)
    {
        int word = (int)(value.ToInt64() & (long)((ulong)65535));

        return word;
    }

    internal static int GetSignedHighWordFromPtr(nint value)
    {
        int word = GetSignedHighWord(value);

        return word;
    }

    /// <summary>
    /// Sign-extends the low 16 bits through a cast to short. 0xFFFE gives -2 here, while GetLowWord
    /// gives 65534.
    /// </summary>
    internal static int GetSignedLowWord(IntPtr value)
    {
        int word = (short)value.ToInt64();

        return word;
    }

    internal static int GetSignedHighWord(IntPtr value)
    {
        // The same sign extension, applied to bits 16-31.
        int word = (short)(value.ToInt64() >> 16);

        return word;
    }   

    /// <summary>
    /// Truncated to 32 bits because an HRESULT is 32-bit; success and warning codes are zero or
    /// positive.
    /// </summary>
    internal static bool IsNonNegative(IntPtr hr)
    {
        bool result = (int)hr.ToInt64() >= 0;

        return result;
    }

    internal static bool IsNegative(IntPtr hr)
    {
        bool result = (int)hr.ToInt64() < 0;

        return result;
    }

    internal static string GetErrorMessage(IntPtr hr)
    {
        // GetExceptionForHR gives no exception for a non-failure code, so such values produce an
        // empty message.
        Exception error = Marshal.GetExceptionForHR((int)hr.ToInt64());
        

        string message = error != null ? error.Message : string.Empty;
        return message;
    }

    internal static bool IsCursorShowing()
    {
        CursorInfo info = default(CursorInfo);
        info.Size = PointerInterop.CursorInfoSize;

        // Returns false both when the call fails and when the cursor is hidden.
        bool retrieved = PointerInterop.GetCursorInfo(ref info);
        if (retrieved)
        {
            bool showing = (info.Flags & CursorFlags.Showing) != 0;
            if (showing) 
                return true;
        }

        return false;
    }

    /// <summary>
    /// Meaningful only right after a SetLastError=true import fails, since another interop call in
    /// between can replace the stored code. It returns silently when the code is 0.
    /// </summary>
    internal static void ThrowLastWin32Error()
    {
        int error = Marshal.GetLastWin32Error();
        bool failed = error != 0;
        if (failed)
        {
            throw new Win32Exception(error);
        }
    }
}
