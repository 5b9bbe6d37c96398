/*
 * Draws icons and glowing text with System.Drawing. LoadImage turns a byte array into a hex file
 * name in the folder set by SetImageFolder, and caches each icon it loads successfully. Text
 * becomes a GraphicsPath that is stroked with widening translucent grey pens and then filled with
 * the text colour. DrawOutlinedText does this on the caller's Graphics, whereas RenderTextImage
 * and GetSingleTextFormat produce a bitmap sized to the measured text. DrawMultilineText renders
 * each row to such a bitmap, then draws it rotated and aligned, stepping down by each image's
 * height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using GalmeTo;


static class TextRenderer
{
    /// <summary>
    /// Horizontal inset in pixels applied to each side of DrawOutlinedText's layout rectangle.
    /// </summary>
    readonly static int Padding = 7;


    static private string _IconArchivePath;
    static internal string GetImageFolder()
    {
        return _IconArchivePath;
    }

    static internal void SetImageFolder(string value)
    {
        _IconArchivePath = value;
    }

    /// <summary>
    /// Keyed by the hex name. Only successful loads are stored, so a missing file is looked up on
    /// disk again at every call; the dictionary has no locking.
    /// </summary>
    static private Dictionary<string, Image> IconObjectGETcache = new Dictionary<string, Image>();
    static internal Image LoadImage(byte[] Data)
    {
        Image iconImage;
        string imageName;
        try
        {
            if (Data == null) return null;
            // Each byte becomes two lowercase hex digits, so the bytes {0x0A, 0xFF} give the key
            // "0aff" and the file "0aff.png".
            imageName = DumpBytesAsHex(Data);

            if (IconObjectGETcache.ContainsKey(imageName)) return IconObjectGETcache[imageName];
            var filePath = Path.Combine(GetImageFolder(), imageName + ".png");
            try
            {
                // A missing file is logged both to the instance log and to the console, and yields
                // null without being cached.
                if (!File.Exists(filePath) || Path.GetFileName(filePath) == "ENCODER_INPUT.png" || Path.GetFileName(filePath) == "ALARM.png")
                {
                    GlobalObjects.utils?.LogInstanceMessage($"Could not find {filePath} for widescreen graphics");
                    Console.WriteLine($"Could not find {filePath} in {GetImageFolder()}");
                    iconImage = null; return null;
                }
                Image retval = null;
                if (File.Exists(filePath))
                    retval =  GraphicsHelper.LoadIconFromFile(filePath);
                if(retval!=null)
                IconObjectGETcache.Add(imageName, retval);
                iconImage = retval;
                return iconImage;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                GlobalObjects.utils?.LogInstanceMessage($"Could not load Icon: {filePath}");
                iconImage = null; return null;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.StackTrace);
        }
        return null;
    }

    /// <summary>
    /// A null or empty array gives an empty string.
    /// </summary>
    static private string DumpBytesAsHex(byte[] data)
    {
        String hash = String.Empty;

        if (data != null)
        {
            foreach (byte b in data)
            {
                hash += String.Format("{0:x2}", b);
            }
        }

        return hash;
    }
    static internal void DrawOutlinedText(this Graphics aGraphic, string aText, Rectangle aRectangle, int aDropShadowSizeInPixels, Color aColor, string aFontName, int aFontSize, string aFontStyleString, EnumAllignment aTextAlignment)
    {
        // The style string is parsed by enum name, for example "Bold" or "Bold, Italic"; an
        // unknown name throws before the font is created.
        var fontstyle = (FontStyle)Enum.Parse(typeof(FontStyle), aFontStyleString);
        var aFont = new Font(aFontName, aFontSize, fontstyle);
        StringFormat aText_stringFormat;
        try
        {
            aText_stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            // Any other alignment value keeps GenericTypographic's own alignment.
            switch (aTextAlignment)
            {
                case EnumAllignment.center:
                    aText_stringFormat.Alignment = StringAlignment.Center;
                    break;
                case EnumAllignment.right:
                    aText_stringFormat.Alignment = StringAlignment.Far;
                    break;
                case EnumAllignment.left:
                    aText_stringFormat.Alignment = StringAlignment.Near;
                    break;

            }

            if (aText != null && aText.Trim() != String.Empty) // We dont draw text if its blank
            {
                using (var aText_path = new GraphicsPath()) // Will Only Work on 1 line of text, line breaks need to be handled
                {
                    // The layout rectangle is inset by Padding on both sides, and its height of
                    // 100000 keeps the text from being clipped vertically.
                    aText_path.AddString(aText, aFont.FontFamily, (int)aFont.Style, aFont.Size, new RectangleF(aRectangle.Left + Padding, aRectangle.Top, aRectangle.Width - Padding * 2, 100000), aText_stringFormat);

                    var bounds = aText_path.GetBounds(null, new Pen(Color.Black, aFont.Size / 25));
                    bounds.Width = aRectangle.Width;
                    if (bounds.Height == 0)
                        bounds.Height = bounds.Height + 1;
                    aGraphic.SmoothingMode = SmoothingMode.AntiAlias;
                    aGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;


                    var lastMode = aGraphic.CompositingMode;
                    // SourceCopy makes each stroke replace pixels instead of blending with them,
                    // so overlapping shadow outlines stay at alpha 128; the caller's mode is
                    // restored once the fill is done.
                    aGraphic.CompositingMode = CompositingMode.SourceCopy;
                    // Pen widths run 1, 3, 5… while below twice the shadow size: a size of 3 draws
                    // widths 1, 3 and 5, a size of 1 draws width 1 only, and a size of 0 draws no
                    // shadow.
                    for (int dropshadow_counter = 1; dropshadow_counter < aDropShadowSizeInPixels * 2; dropshadow_counter = dropshadow_counter + 2)
                    {
                        using (var ColorBrush = new Pen(Color.FromArgb(128, 128, 128, 128), dropshadow_counter))
                        {
                            ColorBrush.LineJoin = LineJoin.Round;
                            aGraphic.DrawPath(ColorBrush, aText_path); // draw the dropshadow subsequent outlines
                        }
                    }
                    using (var ColorBrush = new SolidBrush(aColor))
                    {
                        aGraphic.FillPath(ColorBrush, aText_path); // draw text itself                    
                    }
                    aGraphic.CompositingMode = lastMode;
                }
            }
        }
        finally
        {
            aFont.Dispose();
        }
    }

    static internal void DrawMultilineText(this Graphics g, string text, int x, int y, int w, int h, Color aColor, string f, int s, string fs, EnumAllignment aTextAlignment, int rotateAngle)
    {

        // After the replacement, splitting on '\n' gives one row per newline, and every row except
        // the last keeps a trailing '\r'.
        var split = text.Replace("\n","\r\n").Split('\n');

        foreach (var rows_iter in split)
        {

            // 20 px is the step used for blank rows, for which RenderTextImage returns null.
            int height = 20;
            // h goes into RenderTextImage's drop-shadow parameter, so it sets the glow width; the
            // row image is sized to its text, not to w or h.
            var SingleTextFormat_image = RenderTextImage(rows_iter, w, h, aColor, f, s, fs, aTextAlignment);
            try
            {

                if (SingleTextFormat_image != null)
                {
                    height = SingleTextFormat_image.Size.Height;
                    int row_width = 0;

                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    // The rotation is set first and the translation appended after it, so each row
                    // turns about its own origin and is then moved to its position on the page.
                    g.RotateTransform(-rotateAngle);

                    double angle;
                    double translation_y=0;
                    double translation_x=0;

                    // Rows wider than w are drawn squeezed horizontally into w at the DrawImage
                    // call below.
                    int width_used = Math.Min(w, SingleTextFormat_image.Width);
                    switch (aTextAlignment)
                    {
                        case EnumAllignment.left:
                            g.TranslateTransform(x, y, MatrixOrder.Append);
                            break;
                        case EnumAllignment.center:
                            // row_width is always 0, so the row is shifted back by half of its
                            // rotated width; with rotateAngle 0 and a width of 200, translation_x
                            // is 200 and the origin lands at x − 100, which centres the row on x.
                            angle = Math.PI * -rotateAngle / 180.0f;
                            translation_x = Math.Cos(angle) * (width_used);
                            translation_y = -Math.Sin(angle) * width_used / 2;
                            g.TranslateTransform(x + row_width / 2 - (int)(translation_x / 2), y + (int)(translation_y), MatrixOrder.Append);
                            break;

                        case EnumAllignment.right:
                            // With rotateAngle 0 and a width of 200, the origin lands at x − 200,
                            // so the row ends at x.
                            angle = Math.PI * -rotateAngle / 180.0f;
                            translation_x = -Math.Cos(angle) * (width_used);
                            translation_y = -Math.Sin(angle) * width_used;
                            g.TranslateTransform(x + row_width + (int)(translation_x), y + (int)(translation_y), MatrixOrder.Append);
                            break;

                    }

                    if (width_used != SingleTextFormat_image.Width)
                    {
                        g.DrawImage(SingleTextFormat_image, new Rectangle(0, 0, width_used, SingleTextFormat_image.Height));
                    }
                    else
                    {
                        g.DrawImageUnscaled(SingleTextFormat_image, new System.Drawing.Point(0, 0));
                    }
                    // The reset gives each row an identity transform, and it also discards any
                    // transform the caller had set on g.
                    g.ResetTransform();
                }
            }
            finally
            {
                if(SingleTextFormat_image != null)
                {
                    SingleTextFormat_image.Dispose();
                }
            }
            // y advances in unrotated page coordinates by the height of the row's image.
            y += height;
        }
    }

    static internal Image RenderLabelImage(string sText, NameSpaceSynopticEditor.ClassIconObjectPair classIconObjectPair)
    {
        // The image width is fixed at 1920, and the label's glow value is used as the shadow size.
        Image textImage = RenderTextImage(sText, 1920, classIconObjectPair.iconobject.LabelFontGlow, GraphicsHelper.ToColor(classIconObjectPair.iconobject.LabelColor,-1), classIconObjectPair.iconobject.LabelFontName, (int)classIconObjectPair.iconobject.LabelFontSize, classIconObjectPair.iconobject.LabelFontStyle, classIconObjectPair.iconobject.TextAllignment);
        return textImage;
    }

    static internal Image RenderTextImage(string sText, int width, int dropShadowSizePixels, Color color, string fontName, int fontSize, string fontStyleString, EnumAllignment aTextAlignment)
    {
        Image image;
        // Whitespace-only text yields null, which callers must handle; a null string throws here.
        if (sText.Trim() == String.Empty)
        {
            image = null;
        }
        else
        {
            var fontstyle = (FontStyle)Enum.Parse(typeof(FontStyle), fontStyleString);
            var font = new Font(fontName, fontSize, fontstyle);
            try
            {
                image = GetSingleTextFormat(sText, width, dropShadowSizePixels, color, font, aTextAlignment);
            }
            finally
            {
                font.Dispose();
            }
        }
        return image;
    }

    static private Image GetSingleTextFormat(string sText, int width, int dropShadowSizePixels, Color color, Font font, EnumAllignment aTextAlignment)
    {
        Graphics oGraphics;
        float dpiX;
        float dpiY;
        SizeF size;

        // The 1×1 bitmap exists only to obtain a Graphics for measuring.
        var bmp = new Bitmap(1, 1); // Just a dummy image
        try
        {
            oGraphics = Graphics.FromImage(bmp);
            try
            {
                oGraphics.PageUnit = GraphicsUnit.Pixel;
                // Dividing by DPI/96 expresses the measured size at 96 DPI: at 144 DPI the factor
                // is 1.5, so a measured width of 150 px becomes 100.
                dpiX = oGraphics.DpiX / 96;
                dpiY = oGraphics.DpiY / 96;
                size = oGraphics.MeasureString(sText, font);
                size.Height = size.Height / dpiY;
                size.Width = size.Width / dpiX;
            }
            finally
            {
                if (oGraphics != null)
                {
                    oGraphics.Dispose();
                }
            }
        }
        finally
        {
            bmp.Dispose();
        }

        // The size is truncated to whole pixels, and the final image has exactly these dimensions.
        var textImage = new Bitmap((int)size.Width, (int)size.Height);

        oGraphics = Graphics.FromImage(textImage);
        try
        {
            using (var aText_path = new GraphicsPath())
            {
                oGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                oGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // The path uses 1.3 × font.Size as its em size, inside a rectangle 1.3 times the
                // image width; any part of the path outside the bitmap is clipped.
                aText_path.AddString(sText, font.FontFamily, (int)font.Style, font.Size * 1.3f, new RectangleF(0, 0, textImage.Width * 1.3f, textImage.Height), new StringFormat());

                // Only center shifts the path; left and right both start at the image's left edge.
                if (aTextAlignment == EnumAllignment.center)
                {
                    var bounds = aText_path.GetBounds();
                    // Centres the path's bounds, counting their left offset on both sides: for an
                    // image 100 wide with bounds X 4 and width 80, the shift is (100 − 88) / 2 =
                    // 6.
                    oGraphics.TranslateTransform((size.Width-(bounds.Width+2*bounds.X)) / 2, 0);
                }



                // These are the same pen widths as in DrawOutlinedText, but drawn with the default
                // blending, so overlapping grey outlines grow darker toward the text.
                for (int dropshadow_counter = 1; dropshadow_counter < dropShadowSizePixels * 2; dropshadow_counter = dropshadow_counter + 2)
                {

                    using (var ColorBrush = new Pen(Color.FromArgb(128, 128, 128, 128), dropshadow_counter))
                    {
                        ColorBrush.LineJoin = LineJoin.Round;
                        oGraphics.DrawPath(ColorBrush, aText_path); // draw the dropshadow subsequent outlines
                    }
                }

                using (var ColorBrush = new SolidBrush(color))
                {
                    oGraphics.FillPath(ColorBrush, aText_path); // draw text itself
                }
            }
        }
        finally
        {
            if (oGraphics != null)
            {
                oGraphics.Dispose();
            }
        }
        // The caller owns the returned bitmap and must dispose it, as DrawMultilineText does.
        return textImage;
    }
}
