namespace EasyConfConnectLibV2.Net.Models.Api
{
    /// <summary>
    /// The size of video a client asks for.
    /// </summary>
    public class StreamQuality
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
