/*
 * Stores a settings object as a binary value under a per-user registry key and reads it back. Save
 * serializes the object, compresses it, prefixes the result with its hash and writes it only when
 * that hash differs from base.LastHash. Load splits the stored value back into hash and payload,
 * checks them against each other, then decompresses and deserializes the payload, returning
 * default(T) on a mismatch or any exception.
 */
using System;
using GlobalSharedDataLib.Net.Encryption;
using GlobalSharedDataLib.Net.Utilities;
using Microsoft.Win32;
using log4net;

using System.Security.Cryptography;
using System.Threading;

internal sealed class RegistrySettingsStore : GlobalSharedDataLib.Net.LoadStoreSettings
{
    public T Load<T>()
    {
        T result;
        try
        {

            // CreateSubKey opens the key or creates it, so on a first run GetValue returns null
            // rather than throwing.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\elveVex");
            
            byte[] array = (byte[])registryKey.GetValue(
                GlobalSharedDataLib.Net.LoadStoreSettings.Registryname);
            
            if (array != null)
            {
                // The stored value is hash followed by payload, and the first 20 bytes are read as
                // the hash. A value shorter than 20 bytes gives a negative array length, which
                // throws and ends in default(T).
                byte[] src = new byte[20];
                byte[] array2 = new byte[array.Length - 20];
                Array.Copy(array, src, 20);
                Array.Copy(array, 20, array2, 0, array2.Length);

                byte[] hash = GlobalSharedDataLib.Net.LoadStoreSettings.GetHash(array2);

                if (GlobalSharedDataLib.Net.LoadStoreSettings.CompareBytes(src, hash))
                {
                    array2 = Chart.Instance.Decompress(array2);
                    result = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<T>(array2);
                    return result;
                }
            }

        }
        catch
        {
        }

        result = default(T);
        return result;
    }

    

    internal bool Save<T>(T a)
    {
        try
        {
            byte[] array = null;
            // The named mutex uses the registry value name, so Save calls sharing that name, in
            // any thread or process, write one at a time.
            Mutex mutex = new Mutex(false, GlobalSharedDataLib.Net.LoadStoreSettings.Registryname);

            try
            {
                mutex.WaitOne();
                try
                {
                    
                    int num = 0;
                    // Serializes twice, 100 ms apart, and stops once both byte arrays match, for
                    // at most 10 attempts. If they never match, the last first serialization is
                    // kept.
                    while (num++ < 10)
                    {
                        array = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(a);

                        Thread.Sleep(100);

                        byte[] array2 = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject(a);
                        if (GlobalSharedDataLib.Net.LoadStoreSettings.CompareBytes(array, array2))
                        {
                            break;
                        }
                    }
                    
                    array = Chart.Instance.Compress(array);

                    byte[] hash = GlobalSharedDataLib.Net.LoadStoreSettings.GetHash(array);

                    // An unchanged payload skips the write and falls through to return false.
                    if (base.LastHash == null || !GlobalSharedDataLib.Net.LoadStoreSettings.CompareBytes(base.LastHash, hash))
                    {
                        byte[] array3 = new byte[array.Length + hash.Length];
                        Array.Copy(hash, array3, hash.Length);
                        Array.Copy(array, 0, array3, hash.Length, array.Length);

                        try
                        {
                            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\elveVex");
                            registryKey.SetValue(GlobalSharedDataLib.Net.LoadStoreSettings.Registryname, array3, RegistryValueKind.Binary);
                        }
                        catch
                        {
                            return false;
                        }

                        // LastHash is set only after SetValue succeeds, so a failed write is
                        // attempted again on the next Save.
                        base.LastHash = hash;
                        return true;
                    }
                    
                }
                catch
                {
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            finally
            {
                mutex.Dispose();
            }

        }
        catch
        {
        }

        return false;
    }
}
