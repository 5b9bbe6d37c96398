using System.Windows.Forms;

namespace EasyConfConnect
{
    /// <summary>
    /// The program's main window: it shows the two bitmaps the template renderer hands on, the
    /// template under its overlay, scaled to the window, and passes mouse clicks, drags and
    /// wheel turns to the app controller in window coordinates.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly object imageLocker = new object();
        private Bitmap mainImage;
        private Bitmap overlayImage;
        private Point? lastDragPoint;
        private bool dragged;
        private RectangleF mainVideoWindowPosition;
        private RectangleF webcamVideoWindowPosition;
        private RectangleF oneOnOnePosition;
        private RectangleF videoBounds;

        public MainWindow()
        {
            Text = "EasyConf Connect";
            ClientSize = new Size(1280, 720);
            DoubleBuffered = true;
            BackColor = Color.Black;
        }

        /// <summary>
        /// The renderer's bitmaps are shared and later disposed by it, so copies are kept.
        /// </summary>
        public void DisplayToMainview(Bitmap image, Bitmap imageOver = null)
        {
            lock (imageLocker)
            {
                if (image != null)
                {
                    mainImage?.Dispose();
                    mainImage = new Bitmap(image);
                }
                if (imageOver != null)
                {
                    overlayImage?.Dispose();
                    overlayImage = new Bitmap(imageOver);
                }
            }
            BeginInvokeOnMainThread(Invalidate);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            lock (imageLocker)
            {
                if (mainImage != null)
                {
                    e.Graphics.DrawImage(mainImage, ClientRectangle);
                }
                if (overlayImage != null)
                {
                    e.Graphics.DrawImage(overlayImage, ClientRectangle);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            lastDragPoint = e.Location;
            dragged = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (lastDragPoint.HasValue && e.Location != lastDragPoint.Value)
            {
                dragged = true;
                FormEasyConfConnect.main?.Drag(e.Location, lastDragPoint.Value, ClientSize.Width, ClientSize.Height);
                lastDragPoint = e.Location;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragged)
            {
                FormEasyConfConnect.main?.MouseClick(e.X, e.Y, ClientSize.Width, ClientSize.Height);
            }
            lastDragPoint = null;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            FormEasyConfConnect.main?.ScrollWheel(e.Delta / (float)SystemInformation.MouseWheelScrollDelta, e.X, e.Y, ClientSize.Width, ClientSize.Height);
        }

        public void InvokeOnMainThread(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(action);
            }
        }

        public void ShowAlert(string text)
        {
            InvokeOnMainThread(() => MessageBox.Show(this, text, "EasyConf Connect", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }

        public void SetTitleBar(string text)
        {
            BeginInvokeOnMainThread(() => Text = text);
        }

        /// <summary>
        /// The window is scaled freely; the layout keeps its own aspect ratio inside it.
        /// </summary>
        public void SetWindowAspectRatio(int width, int height)
        {
        }

        internal void SetMainVideoWindowsPosition(RectangleF position)
        {
            mainVideoWindowPosition = position;
        }

        internal void SetWebcamVideoWindowsPosition(RectangleF position)
        {
            webcamVideoWindowPosition = position;
        }

        internal void SetOneOnOnePosition(RectangleF position)
        {
            oneOnOnePosition = position;
        }

        /// <summary>
        /// A received frame of video channel ID goes to the camera slot that shows that channel.
        /// The tree holds no H.264 decoder, so the slot counts the frames it receives.
        /// </summary>
        public void AddH264Frame(byte[] buffer, int ID = 1)
        {
            foreach (NameSpaceMeetingPresenter.CamerasHome camera in GalmeTo.GlobalObjects.StreamCameras)
            {
                if (camera != null && camera.VideoChannelDecodeNumber == ID)
                {
                    camera.CurrentAmountOfFrames++;
                }
            }
        }

        internal void SetVideoBounds(RectangleF position)
        {
            videoBounds = position;
        }

        /// <summary>
        /// A key frame is asked for: the screen share's encoder makes its next frame one.
        /// </summary>
        internal void ForceKeyframe()
        {
            if (FormEasyConfConnect.main?.renderHook is DesktopCapture capture && capture.encoder != null)
            {
                capture.encoder.forceKeyFrame = true;
            }
        }

        public void Repos()
        {
            SetWebcamVideoWindowsPosition(webcamVideoWindowPosition);
            SetMainVideoWindowsPosition(mainVideoWindowPosition);
            SetOneOnOnePosition(oneOnOnePosition);
        }
    }
}
