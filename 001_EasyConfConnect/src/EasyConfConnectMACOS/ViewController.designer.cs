using Foundation;

namespace EasyConfConnectMACOS
{
    [Register("ViewController")]
    partial class ViewController
    {
        [Outlet]
        AppKit.NSView MainView { get; set; }

        [Outlet]
        AppKit.NSTextField memoryLabel { get; set; }

        [Outlet]
        AppKit.NSView overlayView { get; set; }

        [Outlet]
        AppKit.NSTextField statusLabel { get; set; }

        [Outlet]
        AppKit.NSView videoView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (MainView != null)
            {
                MainView.Dispose();
                MainView = null;
            }

            if (memoryLabel != null)
            {
                memoryLabel.Dispose();
                memoryLabel = null;
            }

            if (overlayView != null)
            {
                overlayView.Dispose();
                overlayView = null;
            }

            if (statusLabel != null)
            {
                statusLabel.Dispose();
                statusLabel = null;
            }

            if (videoView != null)
            {
                videoView.Dispose();
                videoView = null;
            }
        }
    }
}
