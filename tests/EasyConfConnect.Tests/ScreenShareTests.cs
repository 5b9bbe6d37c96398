using System;
using System.Reflection;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class ScreenShareTests
    {
        [Fact]
        public unsafe void ScreenPixelsBecomeNv12ForTheEncoder()
        {
            // A 4x2 capture as DesktopCapture hands it over (R,G,B,A): a white 2x2 block, then a red one.
            byte[] rgba =
            {
                255, 255, 255, 255, 255, 255, 255, 255, 255, 0, 0, 255, 255, 0, 0, 255,
                255, 255, 255, 255, 255, 255, 255, 255, 255, 0, 0, 255, 255, 0, 0, 255,
            };
            byte[] y = new byte[8];
            byte[] uv = new byte[4];
            Type dimensions = typeof(H264Encoder).Assembly.GetType("Dimensions", true);
            MethodInfo convert = typeof(H264Encoder).Assembly.GetType("GenericsHelper", true)
                .GetMethod("Rgba2NV12", BindingFlags.Static | BindingFlags.NonPublic);
            fixed (byte* source = rgba)
            fixed (byte* luma = y)
            fixed (byte* chroma = uv)
            {
                convert.Invoke(null, new object[]
                {
                    (IntPtr)source, 16,
                    (IntPtr)luma, 4,
                    (IntPtr)chroma, 4,
                    Activator.CreateInstance(dimensions, 4, 2),
                });
            }

            // BT.601 studio range: white is Y 235 with neutral chroma; red is Y 82, U 90, V 240.
            Assert.Equal(new byte[] { 235, 235, 82, 82, 235, 235, 82, 82 }, y);
            Assert.Equal(new byte[] { 128, 128, 90, 240 }, uv);
        }
    }
}
