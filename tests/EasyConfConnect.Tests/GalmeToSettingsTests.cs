using GalmeTo;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class GalmeToSettingsTests
    {
        [Fact]
        public void CameraBrandDecidesWhetherTheCameraIsFixed()
        {
            var setting = new BoschHDsingleCamSetting();
            Assert.True(setting.IsFixedCamera);
            setting.cameraBrand = EnumCameraBrand.Bosch;
            Assert.False(setting.IsFixedCamera);
            setting.cameraBrand = EnumCameraBrand.FixedCamera;
            Assert.True(setting.IsFixedCamera);
        }
    }
}
