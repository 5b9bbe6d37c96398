using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

/// <summary>
/// The chat page's web view (WebView2, Windows only) and its place in the main window.
/// </summary>
internal static class WebViewHost
{
    internal static WebView2 webView;

    /// <summary>
    /// Puts the web view, when there is one, back into the window.
    /// </summary>
    internal static void SetInFormUsingIconObject(Control form)
    {
        if (webView != null && form != null && webView.Parent != form)
        {
            form.Controls.Add(webView);
        }
    }

    /// <summary>
    /// Takes the web view out of the window, and disposes it when asked.
    /// </summary>
    internal static void UnsetInForm(Control form, bool dispose)
    {
        if (webView == null)
        {
            return;
        }
        form?.Controls.Remove(webView);
        if (dispose)
        {
            webView.Dispose();
            webView = null;
        }
    }
}
