using System.Security.Cryptography;

namespace GlobalSharedDataLib.Net
{
    /// <summary>
    /// The shared part of a settings store: the name the settings are kept under, and the hash that
    /// tells whether what is stored changed. A stored value is the 20-byte SHA-1 of the payload
    /// followed by the payload.
    /// </summary>
    public class LoadStoreSettings
    {
        public static string Registryname = "EasyConfConnect";
        public string FileName;
        /// <summary>
        /// The hash of what this store wrote last; null before the first write.
        /// </summary>
        public byte[] LastHash;

        public LoadStoreSettings()
        {
        }

        public LoadStoreSettings(string registryName, string fileName)
        {
            Registryname = registryName;
            FileName = fileName;
        }

        public static byte[] GetHash(byte[] data)
        {
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        public static bool CompareBytes(byte[] first, byte[] second)
        {
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
