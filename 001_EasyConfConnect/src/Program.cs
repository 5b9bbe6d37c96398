using System;
using System.IO;
using System.Windows.Forms;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

namespace EasyConfConnect
{
    internal static class Program
    {
        /// <summary>
        /// Starts the program. The one argument, if any, is an invitation: the path of an
        /// invitation file, or an invitation hash.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string invitation = args.Length > 0 ? args[0] : "";
            bool invitationFile = invitation != "" && File.Exists(invitation);
            if (!invitationFile)
            {
                LibGlobalObjects.StartUpHash = invitation;
            }

            var splash = new SplashForm();
            splash.Show();
            Application.DoEvents();

            var window = new MainWindow();
            var app = new FormEasyConfConnect(window);
            app.Setup();
            app.Initialize();
            app.InitializeTemplateHandler();
            if (invitationFile)
            {
                app.LoadNewConfig(invitation);
            }
            app.TryConnect();
            window.Shown += (sender, e) => splash.Close();
            window.FormClosed += (sender, e) => app.Dispose();
            // On Windows an exception thrown by an event of a window is reported and the program goes
            // on. Mono hands one thrown while a window handles a message to ThreadException, and lets
            // one thrown by a timer's tick end the message loop, which is then entered again.
            Application.ThreadException += (sender, e) => Report(window, e.Exception);
            while (!window.IsDisposed)
            {
                try
                {
                    Application.Run(window);
                }
                catch (Exception ex)
                {
                    Report(window, ex);
                }
            }
        }

        private static void Report(MainWindow window, Exception ex)
        {
            Console.WriteLine(ex);
            window.ShowAlert(ex.Message);
        }
    }
}
