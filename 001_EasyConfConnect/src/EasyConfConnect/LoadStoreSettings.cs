/*
 * Stores and restores a settings object as one binary registry value under the current user, laid
 * out as a 20-byte hash followed by the compressed serialized payload. Saving serializes the
 * object under a named mutex, compresses it, hashes it and writes only when that hash differs from
 * LastHash. Loading splits the value, checks the stored hash against a fresh hash of the payload,
 * then decompresses and deserializes it.
 */
using System;
using GlobalSharedDataLib.Net;
using GlobalSharedDataLib.Net.Encryption;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.Threading;
using GlobalSharedDataLib.Net.Utilities;

namespace EasyConfConnect
{
    class LoadStoreSettings : GlobalSharedDataLib.Net.LoadStoreSettings
    {
        public LoadStoreSettings(string Registryname, string FileName) : base(Registryname, FileName)
        {
               
        }
       
        /// <summary>
        /// Returns default(T) when the value is missing, shorter than 20 bytes (the negative array
        /// size throws and is caught), fails the hash check, or cannot be read or deserialized.
        /// </summary>
        public T LoadSettingsFromRegistry<T>()
        {
            try
            {
                RegistryKey regkey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalreNia");
                byte[] val = (byte[])regkey.GetValue(Registryname);
                if (val != null)
                {
                    byte[] hash = new byte[20];
                    byte[] payload = new byte[val.Length - 20];
                    Array.Copy(val, hash, 20);
                    Array.Copy(val, 20, payload, 0, payload.Length);
                    byte[] nowhash = GetHash(payload);
                    // The hash covers the compressed bytes, so it is checked before decompressing,
                    // matching the save path, which hashes after Compress.
                    if (CompareBytes(hash, nowhash))
                    {
                        payload = Chart.Instance.Decompress(payload);
                        return Serialization.DeserializeObject<T>(payload);

                    }
                }
            }
            catch
            {

            }

            return default(T);
        }
        internal bool SaveSettingsRegistry<T>(T obj)
        {
            bool write = false;
            try
            {
                using (Mutex mutex = new Mutex(false, Registryname)) 
                {
                    // The mutex is named after the registry value, so other processes saving the
                    // same value wait here too.
                    mutex.WaitOne();
                    try
                    {
                        byte[] data = null;
                        int count = 0;
                       
                        // Serializes twice, 100 ms apart, until both results match, so a changing
                        // object is not saved mid-update; after ten tries the last result is kept
                        // anyway.
                        while (count++ < 10)
                        {
                            data = Serialization.SerializeObject(obj);

                            Thread.Sleep(100);

                            byte[] data2 = Serialization.SerializeObject(obj);

                            if (CompareBytes(data, data2))
                                break;
                        }
                        data = Chart.Instance.Compress(data);
                        byte[] hash = GetHash(data);
                        // An unchanged hash skips the write, leaving write false.
                        if (LastHash == null || !CompareBytes(LastHash, hash))
                        {
                            byte[] newdata = new byte[data.Length + hash.Length];
                            Array.Copy(hash, newdata, hash.Length);
                            Array.Copy(data, 0, newdata, hash.Length, data.Length);
                            write = true;
                            try
                            {
                                RegistryKey regkey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RalreNia");
                                regkey.SetValue(Registryname, newdata, RegistryValueKind.Binary);
                            }
                            catch
                            {
                                // LastHash stays unchanged here, so the next save retries the
                                // write.
                                return false;
                            }
                            LastHash = hash;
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
            }
            catch { }
            return write;
        }
       
    }
}
