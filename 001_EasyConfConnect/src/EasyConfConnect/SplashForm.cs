/*
 * A borderless, centered splash window that shows a stretched background bitmap with the
 * app-starting cursor and no control box, icon or taskbar entry.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EasyConfConnect
{
    public sealed class SplashForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public SplashForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;

            BackgroundImage = LocalizedResources.GetBitmapResource5();
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(477, 184);
            ControlBox = false;
            Cursor = Cursors.AppStarting;
            FormBorderStyle = FormBorderStyle.None;
            Name = "LoadingForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
