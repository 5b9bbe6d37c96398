using System;
using System.Runtime.InteropServices;

// The enums and the one struct of the pointer, touch-injection and Interaction Context APIs that
// PointerInterop's structures and imports use, with the values of winuser.h and
// interactioncontext.h.
internal static partial class PointerInterop
{
    /// <summary>POINTER_INPUT_TYPE.</summary>
    internal enum PointerInputType
    {
        Pointer = 1,
        Touch = 2,
        Pen = 3,
        Mouse = 4,
        Touchpad = 5,
    }

    /// <summary>POINTER_FLAGS, the pointerFlags of POINTER_INFO.</summary>
    [Flags]
    internal enum PointerChangeFlags
    {
        None = 0,
        New = 0x1,
        InRange = 0x2,
        InContact = 0x4,
        FirstButton = 0x10,
        SecondButton = 0x20,
        ThirdButton = 0x40,
        FourthButton = 0x80,
        FifthButton = 0x100,
        Primary = 0x2000,
        Confidence = 0x4000,
        Canceled = 0x8000,
        Down = 0x10000,
        Update = 0x20000,
        Up = 0x40000,
        Wheel = 0x80000,
        HWheel = 0x100000,
        CaptureChanged = 0x200000,
        HasTransform = 0x400000,
    }

    /// <summary>POINTER_MESSAGE_FLAG_*: the flags in the high word of a pointer message's wParam.</summary>
    [Flags]
    internal enum PointerFlags
    {
        New = 0x1,
        InRange = 0x2,
        InContact = 0x4,
        FirstButton = 0x10,
        SecondButton = 0x20,
        ThirdButton = 0x40,
        FourthButton = 0x80,
        FifthButton = 0x100,
        Primary = 0x2000,
        Confidence = 0x4000,
        Canceled = 0x8000,
    }

    /// <summary>POINTER_BUTTON_CHANGE_TYPE.</summary>
    internal enum PointerButtonChange
    {
        None = 0,
        FirstButtonDown = 1,
        FirstButtonUp = 2,
        SecondButtonDown = 3,
        SecondButtonUp = 4,
        ThirdButtonDown = 5,
        ThirdButtonUp = 6,
        FourthButtonDown = 7,
        FourthButtonUp = 8,
        FifthButtonDown = 9,
        FifthButtonUp = 10,
    }

    /// <summary>PEN_FLAG_*.</summary>
    [Flags]
    internal enum PenFlags
    {
        None = 0,
        Barrel = 0x1,
        Inverted = 0x2,
        Eraser = 0x4,
    }

    /// <summary>PEN_MASK_*.</summary>
    [Flags]
    internal enum PenMask
    {
        None = 0,
        Pressure = 0x1,
        Rotation = 0x2,
        TiltX = 0x4,
        TiltY = 0x8,
    }

    /// <summary>TOUCH_FLAG_*.</summary>
    [Flags]
    internal enum TouchFlags
    {
        None = 0,
    }

    /// <summary>TOUCH_MASK_*.</summary>
    [Flags]
    internal enum TouchMask
    {
        None = 0,
        ContactArea = 0x1,
        Orientation = 0x2,
        Pressure = 0x4,
    }

    /// <summary>TOUCH_FEEDBACK_*, the mode of InitializeTouchInjection.</summary>
    internal enum TouchInjectionMode
    {
        Default = 0x1,
        Indirect = 0x2,
        None = 0x3,
    }

    /// <summary>FEEDBACK_TYPE.</summary>
    internal enum FeedbackType
    {
        TouchContactVisualization = 1,
        PenBarrelVisualization = 2,
        PenTap = 3,
        PenDoubleTap = 4,
        PenPressAndHold = 5,
        PenRightTap = 6,
        TouchTap = 7,
        TouchDoubleTap = 8,
        TouchPressAndHold = 9,
        TouchRightTap = 10,
        GesturePressAndTap = 11,
    }

    /// <summary>The flags of CURSORINFO: 0 is hidden.</summary>
    internal enum CursorFlags
    {
        Hidden = 0,
        Showing = 0x1,
        Suppressed = 0x2,
    }

    /// <summary>INTERACTION_ID.</summary>
    internal enum InteractionProperty
    {
        None = 0,
        Manipulation = 1,
        Tap = 2,
        SecondaryTap = 3,
        Hold = 4,
        Drag = 5,
        CrossSlide = 6,
    }

    /// <summary>INTERACTION_FLAGS.</summary>
    [Flags]
    internal enum InteractionFlags
    {
        None = 0,
        Begin = 0x1,
        End = 0x2,
        Cancel = 0x4,
        Inertia = 0x8,
    }

    /// <summary>
    /// INTERACTION_CONFIGURATION_FLAGS. The bits mean different things for each interaction, so
    /// values repeat.
    /// </summary>
    [Flags]
    internal enum InteractionValue
    {
        None = 0,
        Manipulation = 0x1,
        ManipulationTranslationX = 0x2,
        ManipulationTranslationY = 0x4,
        ManipulationRotation = 0x8,
        ManipulationScaling = 0x10,
        ManipulationTranslationInertia = 0x20,
        ManipulationRotationInertia = 0x40,
        ManipulationScalingInertia = 0x80,
        ManipulationRailsX = 0x100,
        ManipulationRailsY = 0x200,
        ManipulationExact = 0x400,
        CrossSlide = 0x1,
        CrossSlideHorizontal = 0x2,
        CrossSlideSelect = 0x4,
        CrossSlideSpeedBump = 0x8,
        CrossSlideRearrange = 0x10,
        CrossSlideExact = 0x20,
        Tap = 0x1,
        TapDouble = 0x2,
        SecondaryTap = 0x1,
        Hold = 0x1,
        HoldMouse = 0x2,
        Drag = 0x1,
    }

    /// <summary>INTERACTION_CONTEXT_PROPERTY.</summary>
    internal enum InteractionSetting
    {
        MeasurementUnits = 0x1,
        InteractionUIFeedback = 0x2,
        FilterPointers = 0x3,
    }

    /// <summary>INERTIA_PARAMETER.</summary>
    internal enum InertiaParameter
    {
        TranslationDeceleration = 0x1,
        TranslationDisplacement = 0x2,
        RotationDeceleration = 0x3,
        RotationAngle = 0x4,
        ExpansionDeceleration = 0x5,
        ExpansionExpansion = 0x6,
    }

    /// <summary>CROSS_SLIDE_THRESHOLD.</summary>
    internal enum CrossSlideParameter
    {
        SelectStart = 0,
        SpeedBumpStart = 1,
        SpeedBumpEnd = 2,
        RearrangeStart = 3,
    }

    /// <summary>MOUSE_WHEEL_PARAMETER.</summary>
    internal enum MouseWheelParameter
    {
        CharTranslationX = 0x1,
        CharTranslationY = 0x2,
        DeltaScale = 0x3,
        DeltaRotation = 0x4,
        PageTranslationX = 0x5,
        PageTranslationY = 0x6,
    }

    /// <summary>INTERACTION_STATE.</summary>
    internal enum InteractionState
    {
        Idle = 0,
        InInteraction = 1,
        PossibleDoubleTap = 2,
    }

    /// <summary>MANIPULATION_RAILS_STATE, the last field of the manipulation arguments.</summary>
    internal enum ManipulationState
    {
        Undecided = 0,
        Free = 1,
        Railed = 2,
    }

    /// <summary>
    /// The four bytes at the arguments' offset that are neither manipulation nor cross-slide: the
    /// INTERACTION_ARGUMENTS_TAP layout, a count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HoldData
    {
        public uint Count;
    }
}
