
namespace EasyConfConnectMACOS
{
	internal enum AVCamSetupResult
    {
        /// <summary>
        /// Success is pinned to zero, so a default value of this enum reads as Success.
        /// </summary>
        Success = 0,
        CameraNotAuthorized,
        SessionConfigurationFailed,

		NotActive
    }
}
