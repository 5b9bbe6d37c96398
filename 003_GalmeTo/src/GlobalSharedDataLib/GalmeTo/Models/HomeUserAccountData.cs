using System;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// An invitation: the server to connect to and who is invited. An invitation file holds this
    /// object as XML in Chart mode 2; its hash is the same bytes in base64.
    /// </summary>
    [Serializable]
    public class HomeUserAccountData
    {
        public string ServerAddress;
        public int ServerPort;
        public Guid HostRoomGuid;
        public Guid RemoteAuthenticationID;

        /// <summary>
        /// Reads an invitation hash; null when the text is no valid invitation.
        /// </summary>
        public static HomeUserAccountData FromHASH(string hash)
        {
            try
            {
                byte[] data = Chart.Instance.DeCryptDecrompress(Convert.FromBase64String(hash.Trim()), 2);
                return Serialization.DeserializeObject<HomeUserAccountData>(data);
            }
            catch
            {
                return null;
            }
        }
    }
}
