using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ConferenceServer;
using EasyConfConnectLibV2;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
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
        /// <summary>
        /// A technician's StreamSession opens the UI-control tunnel; a text the server asks for opens
        /// the InputDialog over the main window, and its OK sends the typed text back.
        /// </summary>
        [Fact]
        public void ATextTheServerAsksForIsTypedInTheInputDialogAndGoesBack()
        {
            FormEasyConfConnect previousMain = FormEasyConfConnect.main;
            EasyConfConnectLib previousLib = FormEasyConfConnect.MainLiveAudioVideoStream;
            using (var server = StandIn.Start(out int port))
            using (var tim = new EasyConfConnectLib(ClientDeviceApp.Windows, new TopSettings()))
            using (var window = new MainWindow())
            {
                tim.Connect(StandIn.Account(server, port, "Tim"));
                window.Show();
                new FormEasyConfConnect(window);
                FormEasyConfConnect.MainLiveAudioVideoStream = tim;
                var session = new StreamSession();
                try
                {
                    ProgramTests.WaitFor(() => server.Clients.Any(c => c.ControlTunnel != null), "the control tunnel");
                    int id = server.AskText("Your seat?");
                    InputDialog dialog = null;
                    ProgramTests.WaitFor(() => (dialog = GalmeTo.GlobalObjects.ServerDialogs.elb) != null, "the input dialog");
                    var text = (TextBox)typeof(InputDialog).GetField("textBoxCode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                    Assert.Equal("Your seat?", text.Text);
                    text.Text = "Seat 7";
                    ((Button)typeof(InputDialog).GetField("buttonOk", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                    ProgramTests.WaitFor(() => server.TextInputs.Contains(new KeyValuePair<int, string>(id, "Seat 7")), "the text at the server");
                }
                finally
                {
                    session.Stop();
                    FormEasyConfConnect.main = previousMain;
                    FormEasyConfConnect.MainLiveAudioVideoStream = previousLib;
                }
            }
        }
    }
}
