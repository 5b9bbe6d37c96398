namespace EasyConfConnectLibV2.Net.Models
{
    /// <summary>
    /// Why a connection ended. NotSet means it is still up; Unknown is the state before the
    /// first connection.
    /// </summary>
    public enum EnumDisconnectedReason
    {
        NotSet,
        Unknown,
        ProgramClosed,
        ApplicationForcedClosing,
        ApplicationForcedClosingSwitch,
        HomeConnectTimeout,
        ClientNotConnected,
        UserSwitchedServer,
        AppClosing,
        SendSocketError,
        InvalidSSLCertificate,
        RedirectRequired,
        ServerForceDisconnect,
        /// <summary>
        /// The user asked for a new connection, to other server details.
        /// </summary>
        ManualDisconnect
    }
}
