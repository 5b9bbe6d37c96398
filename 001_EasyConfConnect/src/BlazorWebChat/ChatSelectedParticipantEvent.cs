namespace BlazorWebChat.Shared.ClientApi
{
    /// <summary>
    /// The message that tells the meeting's chat page which participant is selected.
    /// </summary>
    public class ChatSelectedParticipantEvent
    {
        public Guid SelectedParticipantGuid { get; set; }
    }
}
