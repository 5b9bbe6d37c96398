using GlobalSharedDataLib.GalmeTo.Models;
using Microsoft.Win32;
using Xunit;

// The stores keep their value name in one shared static, which the program's settings store sets
// too; tests running side by side would write under each other's names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyConfConnect.Tests
{
    public class SettingsStoreTests
    {
        [Fact]
        public void SettingsRoundTripThroughTheRegistryAndUnchangedSettingsAreNotWrittenAgain()
        {
            var store = new LoadStoreSettings("EasyConfConnect.Tests", "EasyConfConnect.Tests");
            var settings = new TopSettings { InstantJoin = true, VersionBuild = 96 };

            Assert.True(store.SaveSettingsRegistry(settings));
            Assert.False(store.SaveSettingsRegistry(settings));
            TopSettings read = new LoadStoreSettings("EasyConfConnect.Tests", "EasyConfConnect.Tests").LoadSettingsFromRegistry<TopSettings>();
            Assert.True(read.InstantJoin);
            Assert.Equal(96, read.VersionBuild);
        }

        [Fact]
        public void AStoredValueThatNoLongerMatchesItsHashReadsAsNothing()
        {
            GlobalSharedDataLib.Net.LoadStoreSettings.Registryname = "EasyConfConnect.Tests.Store";
            var store = new RegistrySettingsStore();
            Assert.True(store.Save(new TopSettings { InstantMic = true }));
            Assert.True(store.Load<TopSettings>().InstantMic);

            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\elveVex");
            var stored = (byte[])key.GetValue("EasyConfConnect.Tests.Store");
            stored[stored.Length - 1] ^= 0xFF;
            key.SetValue("EasyConfConnect.Tests.Store", stored, RegistryValueKind.Binary);
            Assert.Null(store.Load<TopSettings>());
        }
    }
}
