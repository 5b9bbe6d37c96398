namespace GalmeTo
{
    /// <summary>
    /// What a client tells the meeting's control tunnel about itself when the tunnel opens. With
    /// each touch it goes again: Width and Height then carry the touch point, type its
    /// enumTouchMethod.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public int VersionUpper;
        public int VersionLower;
        public int VersionBuild;
        public string Platform = "";
        public Guid guid;
        public bool IsAndroid;
        public bool IsMMDdevice;
        public bool IsConfConnectDevice;
        public int Width;
        public int Height;
        public int type;
    }
}
