using System.IO;

namespace EasyConfConnect
{
    /// <summary>
    /// The app controller's members that only the Windows classes call.
    /// </summary>
    public partial class FormEasyConfConnect
    {
        /// <summary>
        /// True while the camera grabber has no camera to capture.
        /// </summary>
        internal bool WebcamNoSource;

        /// <summary>
        /// The area (fractions of the window) of the template's fourth video icon.
        /// </summary>
        internal void SetVideoBounds(RectangleF pos)
        {
            mainDisplayView.SetVideoBounds(pos);
        }

        internal void VideoGrabberWrapNoSource(bool noSource)
        {
            WebcamNoSource = noSource;
        }

        internal void VideoGrabberWrap_OnError(object sender, ErrorEventArgs e)
        {
            GalmeTo.GlobalObjects.utils?.LogInstanceMessage("Camera: " + e.GetException().Message);
        }
    }
}
