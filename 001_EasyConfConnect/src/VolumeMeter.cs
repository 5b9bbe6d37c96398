/*
 * Draws a vertical meter of Steps gradient segments plus a rotated caption. Volume, read as a
 * percentage, sets how many segments from the bottom are lit, and segment colours run red, orange,
 * green from top to bottom. Volume can be set directly or driven by an AudioStreamPlayer volume
 * handler or a MicrophoneCapture level handler, and each change repaints the control.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

public sealed class VolumeMeter : Control
{
    // Not null: Mono makes the window with the text as its caption, and a null caption throws.
    private String text = String.Empty;

    private TextRenderingHint textRenderingHint = TextRenderingHint.SystemDefault;

    private Container components = new Container();

    /// <summary>
    /// Each palette is dark, base, highlight: unlit segments shade from base to dark, lit ones from
    /// white to base.
    /// </summary>
    private Color[] redColors = new Color[] {Color.DarkRed, Color.Red, Color.White};

    private Color[] orangeColors = new Color[] {Color.DarkGoldenrod, Color.Orange, Color.White};

    private Color[] greenColors = new Color[] {Color.DarkGreen, Color.Green, Color.White};

    /// <summary>
    /// Segment height is ClientRectangle.Height / steps - 2, so zero steps throws
    /// DivideByZeroException in OnPaint.
    /// </summary>
    private int steps = 15;

    private int volume = 50;

    private AudioStreamPlayer player;

    private MicrophoneCapture microphone;

    public VolumeMeter()
    {
        base.CreateControl();
        InitializeComponent();
        // With Opaque set, the background is not erased before painting; only what OnPaint draws
        // reaches the control.
        SetStyle(ControlStyles.Opaque, true);
    }

    protected override void Dispose(Boolean disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    [DebuggerStepThrough]
    private void InitializeComponent()
    {
        base.Size = new Size(25, 100);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Rectangle clientRectangle = base.ClientRectangle;
        Int32 left = clientRectangle.Left + 3;
        clientRectangle = base.ClientRectangle;
        Int32 top = clientRectangle.Top + 3;
        clientRectangle = base.ClientRectangle;
        // Leaves a 26-pixel strip on the right, where the caption is drawn at segmentWidth + 6.
        Int32 segmentWidth = clientRectangle.Width - 26;
        clientRectangle = base.ClientRectangle;
        // E.g. height 100 and 15 steps give 100 / 15 - 2 = 4 pixels per segment, with a 2-pixel
        // gap between segments.
        Int32 segmentHeight = clientRectangle.Height / this.steps - 2;
        Rectangle rect = new Rectangle(left, top, segmentWidth, segmentHeight);
        GraphicsPath graphicsPath = new GraphicsPath();
        graphicsPath.AddRectangle(rect);
        PathGradientBrush pathGradientBrush = new PathGradientBrush(graphicsPath);
        SolidBrush solidBrush = new SolidBrush(ForeColor);
        Matrix matrix = new Matrix();
        Int32 segmentIndex = 0;
        Int32 level = this.steps;
        Color[] colors;
        // level counts down from steps while segmentIndex counts up from 0, so the top segment has
        // the highest level.
        while (level > 0)
        {
            colors = this.greenColors;
            if (level > 8)
            {
                colors = this.orangeColors;
            }

            if (level > 12)
            {
                colors = this.redColors;
            }

            // E.g. Volume 50 with 15 steps gives 750 / 100 = 7, lighting the bottom 7 segments.
            if (level <= Volume * this.steps / 100)
            {
                pathGradientBrush.CenterColor = colors[2];
                pathGradientBrush.SurroundColors = new Color[] {colors[1]};
            }
            else
            {
                pathGradientBrush.CenterColor = colors[1];
                pathGradientBrush.SurroundColors = new Color[] {colors[0]};
            }

            pathGradientBrush.CenterPoint = new PointF((Single)(rect.X + rect.Width / 2), (Single)(rect.Y + rect.Height / 2));
            matrix.Reset();
            // The same rect is reused; the transform moves it down one segment pitch (height + 2)
            // per index.
            matrix.Translate(0f, (Single)(segmentIndex * (segmentHeight + 2)));
            e.Graphics.Transform = matrix;
            e.Graphics.FillRectangle(pathGradientBrush, rect);
            segmentIndex++;
            level--;
        }

        // Moves the origin right of the segments and rotates the axes 270 degrees so the caption
        // runs vertically.
        e.Graphics.TranslateTransform((Single)(segmentWidth + 6), (Single)segmentHeight);
        e.Graphics.RotateTransform(270f);
        e.Graphics.DrawString(this.text, Font, solidBrush, 0f, 0f);
        matrix.Reset();
        matrix.Translate(0f, 0f);
        // Restores the identity transform after the rotated caption has been drawn.
        e.Graphics.Transform = matrix;
        graphicsPath.Dispose();
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams createParams = base.CreateParams;
            createParams.ExStyle |= 32;
            return createParams;
        }
    }

    [Category("Label")]
    [Description("Text")]
    public override String Text
    {
        get
        {
            return this.text;
        }

        set
        {
            this.text = value;
            base.Invalidate();
        }
    }

    [Category("Volume")]
    [Description("Steps")]
    public Int32 Steps
    {
        get
        {
            return this.steps;
        }

        set
        {
            // Thresholds 8 and 12 are fixed, so with fewer than 9 steps every segment is green.
            this.steps = value;
            base.Invalidate();
        }
    }

    /// <summary>
    /// Stores the player and subscribes OnVolumeChanged, so player volume changes drive Volume.
    /// </summary>
    public void BindVolumeModel(AudioStreamPlayer audioPlayer)
    {
        this.player = audioPlayer;
        this.player.AddVolumeHandler(new AudioStreamPlayer.VolumeChangedHandler(this.OnVolumeChanged));
        base.Invalidate();
    }

    private void OnVolumeChanged(Double value)
    {
        // The cast truncates toward zero, e.g. 49.9 becomes 49.
        Volume = (Int32)value;
    }

    public void BindVolumeSource(MicrophoneCapture capture)
    {
        this.microphone = capture;
        // Does the same as OnVolumeChanged: truncates the level and sets Volume.
        this.microphone.AddLevelChangedHandler(delegate(Double level)
        {
            Volume = (Int32)level;
        });
        base.Invalidate();
    }

    [Category("Volume")]
    [Description("Volume")]
    public Int32 Volume
    {
        get
        {
            return this.volume;
        }

        set
        {
            // No range check: Volume 200 with 15 steps gives 30, lighting every segment, while -10
            // gives -1 and lights none.
            this.volume = value;
            base.Invalidate();
        }
    }
}
