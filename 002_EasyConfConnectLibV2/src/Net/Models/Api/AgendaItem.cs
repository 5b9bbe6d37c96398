namespace EasyConfConnectLibV2.Net.Models.Api
{
    public class AgendaItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
