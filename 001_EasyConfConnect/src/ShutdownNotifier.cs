/*
 * A static flag makes calls that arrive while the dialogs are still showing return at once; value
 * only decides whether the message box appears first.
 */
using System.Windows.Forms;
using EasyConfConnect;

internal static class ShutdownNotifier
{
	private static bool isShowing;

	public static void ShowWarningOnce(bool value)
	{
		if (!isShowing)
		{
			isShowing = true;
			if (value)
			{
				MessageBox.Show(StringTable.ctw(-1219223692));
			}
			ProxySettingsForm.ShowSingleInstance(FormEasyConfConnect.main.mainDisplayView);
			isShowing = false;
		}
	}
}
