namespace GalmeTo
{
    /// <summary>
    /// Whether a server connection's thread holds a live connection.
    /// </summary>
    public enum ApiThreadConnectionStatus
    {
        Disconnected,
        Connected
    }
}
