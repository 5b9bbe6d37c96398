namespace EasyConfConnectLibV2.Net.Models.Api
{
    public class AudioChannel
    {
        public int ChannelID { get; set; }
        public string Name { get; set; }
    }
}
