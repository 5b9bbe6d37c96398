using System;
using System.Drawing;
using System.Reflection;
using GalmeTo;
using Xunit;

namespace EasyConfConnect.Tests
{
    /// <summary>
    /// The drawing helpers of the icon classes (internal to the program, called by reflection).
    /// </summary>
    public class IconDrawingTests
    {
        private static object Call(string type, string method, params object[] args)
        {
            Type t = typeof(BoxPictureHelper).Assembly.GetType(type, true);
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (m.Name == method && m.GetParameters().Length == args.Length
                    && (args.Length == 0 || m.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])))
                {
                    return m.Invoke(null, args);
                }
            }
            throw new MissingMethodException(type, method);
        }

        [Fact]
        public void AnImageIsFittedCentredWithinMarginAndMaximumSize()
        {
            // 16x10 in 100x100 less 2 on each side: 96 wide, 60 high, centred.
            Assert.Equal(new Rectangle(2, 20, 96, 60), Call("LayoutHelper", "GetRectangle", 16f, 10f, new RectangleF(0, 0, 100, 100), 2f,
                HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f));
            // At most 45x30: the width limits, 45x28, centred in the 96x96 inner box.
            Assert.Equal(new Rectangle(27, 36, 45, 28), Call("LayoutHelper", "GetRectangle", 16f, 10f, new RectangleF(0, 0, 100, 100), 2f,
                HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 45f, 30f));
            // Right and bottom alignment put the free space before the image.
            Assert.Equal(new Rectangle(40, 10, 50, 50), Call("LayoutHelper", "GetRectangle", 1f, 1f, new RectangleF(10, 10, 80, 50), 0f,
                HorizontalAlignmentEnum.Right, VerticalAlignmentEnum.Bottom, 10000f, 10000f));
        }

        [Fact]
        public void TemplateColoursKeepOrReplaceTheirAlpha()
        {
            int argb = Color.FromArgb(200, 10, 20, 30).ToArgb();
            Assert.Equal(Color.FromArgb(200, 10, 20, 30), Call("GraphicsHelper", "GetColor", argb, -1));
            Assert.Equal(Color.FromArgb(75, 10, 20, 30), Call("GraphicsHelper", "GetColor", argb, 75));
            Assert.Equal(Color.FromArgb(100, 10, 20, 30), Call("GraphicsHelper", "Dimmed", Color.FromArgb(200, 10, 20, 30)));
        }

        [Fact]
        public void AnImageDrawnWithAlphaIsThatTransparent()
        {
            using (Bitmap image = new Bitmap(4, 4))
            using (Bitmap target = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Red);
                }
                using (Graphics g = Graphics.FromImage(target))
                {
                    Call("GraphicsHelper", "DrawTransparentImage", g, image, new Rectangle(0, 0, 4, 4), 0.35f);
                }
                Color pixel = target.GetPixel(2, 2);
                Assert.InRange(pixel.A, 85, 93);
                Assert.InRange(pixel.R, 250, 255);
                Assert.Equal(0, pixel.G);
            }
        }

        [Fact]
        public void AnIndicatorShowsOkAtTheRightAndUnknownAtTheLeft()
        {
            Type state = typeof(BoxPictureHelper).Assembly.GetType("IndicatorState", true);
            foreach (string name in new[] { "OK", "Unknown" })
            {
                using (Bitmap target = new Bitmap(80, 50))
                using (Graphics g = Graphics.FromImage(target))
                {
                    Rectangle body = (Rectangle)Call("IndicatorPainter", "DrawIndicator", Enum.Parse(state, name), g,
                        new Rectangle(0, 0, 80, 50), true, true, false);
                    // The body is the 16:10 box fitted in the target less 2 on each side.
                    Assert.Equal(new Rectangle(3, 2, 73, 46), body);
                    // The white dot sits in the right end for OK, the left end otherwise; the
                    // other end shows the body's colour.
                    Color right = target.GetPixel(55, 25);
                    Color left = target.GetPixel(25, 25);
                    Color dot = name == "OK" ? right : left;
                    Color other = name == "OK" ? left : right;
                    Assert.Equal(Color.White.ToArgb(), dot.ToArgb());
                    Assert.Equal(name == "OK" ? Color.FromArgb(62, 181, 73).ToArgb() : Color.FromArgb(200, 200, 200).ToArgb(), other.ToArgb());
                }
            }
        }
    }
}
