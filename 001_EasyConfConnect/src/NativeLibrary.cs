internal sealed partial class NativeLibrary
{
	[System.Runtime.InteropServices.DllImport("libs.dll", EntryPoint = "ippiGetLibVersion")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int* GetLibVersion();
	/// <summary>
	/// Passes the raw int pointer from the native ippiGetLibVersion entry point straight to the
	/// ProcessHeader constructor.
	/// </summary>
	internal static unsafe ProcessHeader GetVersionInfo()
	{
		ProcessHeader b = new ProcessHeader(GetLibVersion());
		return b;
	}
}
