using System;
using System.Runtime.InteropServices;
using Xunit;

namespace EasyConfConnect.Tests
{
    /// <summary>
    /// The structures that native code reads and writes in place must keep the native sizes and
    /// offsets (64-bit layouts of codec_app_def.h, winuser.h and interactioncontext.h).
    /// </summary>
    public class NativeLayerTests
    {
        private static Type Native(string name)
        {
            return typeof(H264Encoder).Assembly.GetType(name, true);
        }

        private static int Offset(string type, string field)
        {
            return (int)Marshal.OffsetOf(Native(type), field);
        }

        [Fact]
        public void OpenH264StructuresKeepTheLibraryLayout()
        {
            Assert.Equal(8, IntPtr.Size);
            Assert.Equal(24, Marshal.SizeOf(Native("SEncParamBase")));
            Assert.Equal(16, Marshal.SizeOf(Native("OpenH264Version")));
            Assert.Equal(24, Offset("SourcePicture", "Plane0")); // SSourcePicture.pData[0]
            Assert.Equal(64, Offset("SourcePicture", "TimeStamp")); // uiTimeStamp
            Assert.Equal(72, Marshal.SizeOf(Native("SourcePicture")));
            Assert.Equal(32, Offset("LayerInfo", "BitstreamBuffer")); // SLayerBSInfo.pBsBuf
            Assert.Equal(8, Offset("SFrameBSInfo", "Layer0")); // SFrameBSInfo.sLayerInfo[0]
            Assert.Equal(8 + 128 * 40, Offset("SFrameBSInfo", "FrameType")); // eFrameType after 128 layers
            Assert.Equal(8 + 128 * 40 + 4, Offset("SFrameBSInfo", "FrameSizeInBytes")); // iFrameSizeInBytes
            Assert.Equal(5144, Marshal.SizeOf(Native("SFrameBSInfo")));
        }

        [Fact]
        public void PointerAndInteractionStructuresKeepTheWindowsLayout()
        {
            Assert.Equal(8, IntPtr.Size);
            Assert.Equal(80, Offset("PointerInterop+PointerInfo", "PerformanceCounter"));
            Assert.Equal(96, Marshal.SizeOf(Native("PointerInterop+PointerInfo"))); // POINTER_INFO
            Assert.Equal(144, Marshal.SizeOf(Native("PointerInterop+TouchContact"))); // POINTER_TOUCH_INFO
            Assert.Equal(120, Marshal.SizeOf(Native("PointerInterop+PointerPenInfo"))); // POINTER_PEN_INFO
            Assert.Equal(24, Marshal.SizeOf(Native("PointerInterop+CursorInfo"))); // CURSORINFO
            Assert.Equal(8, Marshal.SizeOf(Native("PointerInterop+ConfigEntry"))); // INTERACTION_CONTEXT_CONFIGURATION
            Assert.Equal(80, Marshal.SizeOf(Native("PointerInterop+InteractionPayload"))); // INTERACTION_CONTEXT_OUTPUT
            Assert.Equal(56, Offset("PointerInterop+InteractionArgument", "State")); // railsState after two transforms and the velocities
        }

        [Fact]
        public void WithoutTheOpenH264LibraryTheEncoderConstructorThrows()
        {
            Assert.Throws<DllNotFoundException>(() => new H264Encoder(64, 48, 100000, 30f, false, new HighResolutionClock()));
        }
    }
}
