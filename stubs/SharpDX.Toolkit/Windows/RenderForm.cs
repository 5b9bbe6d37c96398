// Stand-in for SharpDX.Windows.RenderForm, not the real library: a plain WinForms Form, the
// window a GameWindowRenderer opens when its GameContext names no control.
using System.Windows.Forms;

namespace SharpDX.Windows
{
    public class RenderForm : Form
    {
    }
}
