using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.Net.Utilities;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class AudioSettingsTests
    {
        [Fact]
        public void StoredMicrophonePreferencesComeBackInOrderWithoutTheDefaultAddedAgain()
        {
            var input = new AudioInputs();
            input.PreferredInputs.Insert(0, new AudioInputPreferences("mic-2", "USB Mic") { preferredVolume = 90 });

            var loaded = Serialization.DeserializeObject<AudioInputs>(Serialization.SerializeObject(input));

            Assert.Equal(2, loaded.PreferredInputs.Count);
            Assert.Equal("mic-2", loaded.PreferredInputs[0].PreferredID);
            Assert.Equal(90, loaded.PreferredInputs[0].preferredVolume);
            Assert.Equal(string.Empty, loaded.PreferredInputs[1].PreferredID);
            Assert.Same(loaded.PreferredInputs[0], loaded.CurrentPreferred);
        }
    }
}
