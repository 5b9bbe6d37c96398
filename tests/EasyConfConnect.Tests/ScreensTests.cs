using System.Windows.Forms;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using Xunit;

namespace EasyConfConnect.Tests
{
    public class ScreensTests
    {
        /// <summary>
        /// The proxy settings are saved into TopSettings.ProxySettings as they are typed; a port
        /// that is empty or not a number leaves the last good one.
        /// </summary>
        [Fact]
        public void ProxySettingsSaveTheAddressAndOnlyANumericPort()
        {
            ProxySettings before = GlobalObjects.topSettings.ProxySettings;
            GlobalObjects.topSettings.ProxySettings = new ProxySettings();
            try
            {
                using (var form = new ProxySettingsForm())
                {
                    var address = (TextBox)form.Controls.Find("txt_HttpProxyAddress", true)[0];
                    var port = (TextBox)form.Controls.Find("txt_HttpProxyPort", true)[0];

                    address.Text = "proxy.example";
                    port.Text = "8080";
                    Assert.Equal("proxy.example", GlobalObjects.topSettings.ProxySettings.ProxyAddress);
                    Assert.Equal(8080, GlobalObjects.topSettings.ProxySettings.ProxyPort);

                    port.Text = "";
                    Assert.Equal(8080, GlobalObjects.topSettings.ProxySettings.ProxyPort);
                    port.Text = "80a";
                    Assert.Equal(8080, GlobalObjects.topSettings.ProxySettings.ProxyPort);
                    port.Text = "3128";
                    Assert.Equal(3128, GlobalObjects.topSettings.ProxySettings.ProxyPort);
                }
            }
            finally
            {
                GlobalObjects.topSettings.ProxySettings = before;
            }
        }
    }
}
