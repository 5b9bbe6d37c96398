using System;
using System.Windows.Forms;

namespace EasyConfConnect
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
        }
    }
}
