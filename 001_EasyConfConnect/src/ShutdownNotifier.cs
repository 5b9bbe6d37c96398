using System.Windows.Forms;
using EasyConfConnect;

internal static class ShutdownNotifier
{
	private static bool isShowing;

	public static void ShowWarningOnce(bool value)
	{
		// A call that arrives while an earlier one is still showing returns without doing
		// anything.
		bool flag = isShowing;
		if (!flag)
		{
			isShowing = true;
			bool flag2 = value;
			if (flag2)
			{
				MessageBox.Show(StringTable.ctw(-1219223692));
			}
			ProxySettingsForm.ShowSingleInstance(FormEasyConfConnect.main.mainDisplayView);
			isShowing = false;
		}
	}
}
