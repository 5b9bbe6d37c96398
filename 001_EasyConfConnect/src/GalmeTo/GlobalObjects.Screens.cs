using EasyConfConnect;

namespace GalmeTo
{
    /// <summary>
    /// What the screens share: the echo test's result texts and the dialogs the server asks for.
    /// </summary>
    public static partial class GlobalObjects
    {
        // The echo test's results: idle, running, complete, disconnected. Hidden strings whose
        // table is not in this tree: blank until it is.
        public static string pt = string.Empty;
        public static string EchoTestRunningText = string.Empty;
        public static string pw = string.Empty;
        public static string px = string.Empty;

        /// <summary>
        /// Opens the dialogs the server asks for in a shared screen session (StreamSession).
        /// </summary>
        internal static readonly ServerDialogHost ServerDialogs = new ServerDialogHost();
    }

    internal sealed partial class ServerDialogHost
    {
        /// <summary>
        /// The text dialog now open; null while none is.
        /// </summary>
        internal InputDialog elb;

        /// <summary>
        /// Opens the text dialog over the main window, holding text; OK hands the typed text back
        /// to StreamSession with id, which sends it to the server. The caller has set DialogBusy:
        /// it is cleared, and UIbusyNoMouseAlowedStamp stamped, when the dialog closes.
        /// </summary>
        internal void ele(string text, int id, bool isInputPassword)
        {
            MainWindow view = FormEasyConfConnect.main?.mainDisplayView;
            if (view == null || !view.IsHandleCreated)
            {
                GlobalObjects.DialogBusy = false;
                return;
            }
            view.BeginInvokeOnMainThread(() =>
            {
                InputDialog dialog = new InputDialog(text, id, isInputPassword);
                dialog.FormClosed += (sender, e) =>
                {
                    elb = null;
                    GlobalObjects.UIbusyNoMouseAlowedStamp = DateTime.Now;
                    GlobalObjects.DialogBusy = false;
                };
                elb = dialog;
                dialog.Show(view);
            });
        }

        /// <summary>
        /// Asks for the spreadsheet of an import the server started (sheet sheetId); the choice
        /// goes back to the server through StreamSession. DialogBusy is cleared when the dialog
        /// closes, whatever the answer.
        /// </summary>
        internal void elj(int sheetId, string fileName)
        {
            MainWindow view = FormEasyConfConnect.main?.mainDisplayView;
            if (view == null || !view.IsHandleCreated)
            {
                GlobalObjects.DialogBusy = false;
                return;
            }
            view.BeginInvokeOnMainThread(() =>
            {
                using (var dialog = new System.Windows.Forms.OpenFileDialog { FileName = fileName })
                {
                    if (dialog.ShowDialog(view) == System.Windows.Forms.DialogResult.OK)
                    {
                        StreamSession.excelSheetId = sheetId;
                        StreamSession.sendExcel = true;
                    }
                }
                GlobalObjects.UIbusyNoMouseAlowedStamp = DateTime.Now;
                GlobalObjects.DialogBusy = false;
            });
        }
    }
}
