using AVFoundation;
using Foundation;
using AppKit;
using CoreGraphics;
using ImageKit;

namespace EasyConfConnectMACOS
{
	internal enum AVCamSetupResult
    {
        Success = 0,
        CameraNotAuthorized,
        SessionConfigurationFailed,

		NotActive
    }
}
