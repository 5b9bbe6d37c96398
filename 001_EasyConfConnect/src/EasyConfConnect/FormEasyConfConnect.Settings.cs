using System;
using SharpDX.Toolkit;
using GlobalObjects = GalmeTo.GlobalObjects;
using LibGlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

namespace EasyConfConnect
{
    /// <summary>
    /// What the settings screen (MediaSettingsForm) and the proxy check ask of the app controller:
    /// restarting the audio, the extra video windows and the proxy settings.
    /// </summary>
    public partial class FormEasyConfConnect
    {
        /// <summary>
        /// True while a player has still to reopen its output device. Set after the speaker
        /// choice changed: both players play to the same output settings, whose
        /// DoRestartAudioDevice only the first player to see it takes.
        /// </summary>
        internal bool refreshPending
        {
            get
            {
                return (GlobalObjects._NORRIRAAudio?.IsRestartNeeded ?? false) || (GlobalObjects._NORRIRAAudioInt?.IsRestartNeeded ?? false);
            }
            set
            {
                if (GlobalObjects._NORRIRAAudio != null)
                    GlobalObjects._NORRIRAAudio.IsRestartNeeded = value;
                if (GlobalObjects._NORRIRAAudioInt != null)
                    GlobalObjects._NORRIRAAudioInt.IsRestartNeeded = value;
            }
        }

        /// <summary>
        /// Restarts the audio output: both players reopen their device.
        /// </summary>
        internal void StartAudio()
        {
            refreshPending = true;
        }

        /// <summary>
        /// Takes up the saved audio settings again: the speaker output and the microphone reopen
        /// their devices with them.
        /// </summary>
        internal void OpenSettingsFile()
        {
            LibGlobalObjects.topSettings.applicationSettings.audioOutputs[0].DoRestartAudioDevice = true;
            LibGlobalObjects.topSettings.applicationSettings.audioInputs[0].RestartAudio();
        }

        /// <summary>
        /// Shows the window of the local camera (video slot 0).
        /// </summary>
        internal void ShowLocalVideoWindow()
        {
            _ExtraScreenOutputLocal = ShowVideoWindow(_ExtraScreenOutputLocal, 0);
        }

        /// <summary>
        /// Shows the window of the first extra video (slot 2).
        /// </summary>
        internal void ShowRemoteVideoWindow()
        {
            _ExtraScreenOutput1 = ShowVideoWindow(_ExtraScreenOutput1, 2);
        }

        /// <summary>
        /// Shows the window of the second extra video (slot 3).
        /// </summary>
        internal void ShowFaceVideoWindow()
        {
            _ExtraScreenOutput2 = ShowVideoWindow(_ExtraScreenOutput2, 3);
        }

        /// <summary>
        /// The window is made on first use and again after it was closed. Where Direct3D 11 can't
        /// open (as on Linux) it is not made: the failure is logged and the program goes on.
        /// </summary>
        private object ShowVideoWindow(object window, int slot)
        {
            CameraVideoWindow videoWindow = window as CameraVideoWindow;
            try
            {
                if (videoWindow == null)
                {
                    videoWindow = new CameraVideoWindow(new Game(), "EasyConf Connect", GlobalObjects.StreamCameras[slot]);
                    CameraVideoWindow made = videoWindow;
                    made.AddWindowClosed(delegate
                    {
                        if (_ExtraScreenOutputLocal == made) _ExtraScreenOutputLocal = null;
                        if (_ExtraScreenOutput1 == made) _ExtraScreenOutput1 = null;
                        if (_ExtraScreenOutput2 == made) _ExtraScreenOutput2 = null;
                    });
                }
                videoWindow.renderForm?.Show(mainDisplayView);
            }
            catch (Exception ex)
            {
                GlobalObjects.utils?.LogInstanceMessage("Video window " + slot + ": " + ex.Message);
            }
            return videoWindow;
        }

        /// <summary>
        /// The proxy asked for credentials (StreamChannel.ProxyAuthenticationRequired): the user is
        /// warned and given the proxy settings.
        /// </summary>
        internal void StreamChannel_ProxyAuthenticationRequired()
        {
            mainDisplayView.InvokeOnMainThread(() => ShutdownNotifier.ShowWarningOnce(true));
        }
    }
}
