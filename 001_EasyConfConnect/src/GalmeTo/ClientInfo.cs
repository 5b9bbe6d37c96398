
namespace GalmeTo
{
    /// <summary>
    /// Who a client is, sent to a server (serialized, then encrypted and compressed) when it
    /// connects; touch clients send it again with the touched point in Width, Height and type.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public int VersionLower;
        public int VersionUpper;
        public int VersionBuild;
        public string Platform = "";
        public Guid guid;
        public bool IsAndroid;
        public bool IsMMDdevice;
        public bool IsConfConnectDevice;
        public int Width;
        public int Height;
        public int type;
        public ApiClientSlaveType SlaveType;
    }

    /// <summary>
    /// The kind of client a ClientInfo announces.
    /// </summary>
    public enum ApiClientSlaveType
    {
        MUI_PRESENTER
    }
}
