/*
 * A check box that its own OnPaint draws in full. It fills its bounds with BackColor, or with
 * nothing when TransparentBackground is set. It then draws CheckedImage or CrossImage, depending
 * on Checked, in a square at the left whose sides equal Height, and writes Text to the right,
 * centred vertically. Only the Checked setter calls Invalidate, so changing it redraws at once,
 * while the other properties show at the next paint.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

public sealed class ImageCheckBox: Control {
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Image checkedImage;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Image crossImage;

	private bool transparentBackground;

	private TextRenderingHint renderingMode;

	private bool isChecked;

	private System.ComponentModel.IContainer components;

	public ImageCheckBox() {
		CreateControl();
		InitializeComponent();
		// With the Opaque style, Windows Forms paints no background first, so OnPaint itself does
		// the fill below.
		SetStyle(ControlStyles.Opaque, value: true);
		transparentBackground = false;
		renderingMode = TextRenderingHint.SystemDefault;
	}

	[Category("Properties")]
	[Description("Rendering mode.")]
	public TextRenderingHint RenderingMode {
		get {
			return renderingMode;
		}
		set {
			renderingMode = value;
		}
	}

	[Category("Properties")]
	[Description("Whether the text will be drawn with transparent background or not.")]
	public bool TransparentBackground {
		get {
			return transparentBackground;
		}
		set {
			transparentBackground = value;
		}
	}

	protected override void OnPaint(PaintEventArgs e) {
		Pen pen;
		SolidBrush solidBrush;
		// Color.Empty has zero alpha, so in transparent mode the frame and the fill draw nothing.
		if (transparentBackground) {
			pen = new Pen(Color.Empty, 0f);
			solidBrush = new SolidBrush(Color.Empty);
		} else {
			pen = new Pen(BackColor, 0f);
			solidBrush = new SolidBrush(BackColor);
		}
		base.OnPaint(e);
		e.Graphics.DrawRectangle(pen, 0, 0, Size.Width, Size.Height);
		e.Graphics.FillRectangle(solidBrush, 0, 0, Size.Width, Size.Height);
		e.Graphics.TextRenderingHint = renderingMode;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		if (Checked) {
			if (CheckedImage != null) {
				// The image is scaled to a square as tall as the control, for example 24x24 for a
				// height of 24; if the current state has no image, that square keeps the fill.
				e.Graphics.DrawImage(CheckedImage, new Rectangle(0, 0, base.Height, base.Height));
			}
		} else if (CrossImage != null) {
			e.Graphics.DrawImage(CrossImage, new Rectangle(0, 0, base.Height, base.Height));
		}
		SizeF sizeF = e.Graphics.MeasureString(base.Text, Font);
		SolidBrush solidBrush2 = new SolidBrush(base.ForeColor);
		// Text starts 5 pixels past the square. Its y centres the measured height on the control,
		// with base.Height / 2 done in integer arithmetic: a height of 25 and a text height of 15
		// give 12 - 7.5 = 4.5.
		e.Graphics.DrawString(base.Text, Font, solidBrush2, base.Height + 5, (float)(base.Height / 2 - sizeF.Height / 2f));
	}

	[Category("State")]
	[Description("Checked image")]
	public Image CheckedImage {
		get {
			return checkedImage;
		}
		set {
			checkedImage = value;
		}
	}

	[Category("State")]
	[Description("Cross image")]
	public Image CrossImage {
		get {
			return crossImage;
		}
		set {
			crossImage = value;
		}
	}

	[Category("State")]
	[Description("Checked")]
	public bool Checked {
		get {
			return isChecked;
		}
		set {
			isChecked = value;
			Invalidate();
		}
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		components = new System.ComponentModel.Container();
	}
}
