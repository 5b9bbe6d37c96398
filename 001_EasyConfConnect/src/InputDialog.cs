/*
 * Shows a small borderless, always-on-top text entry dialog placed over the main display view; its
 * OK button hands the text and its input type to StreamSession for sending. The input type chosen
 * by the caller decides whether pressing Enter submits. On a pointer activation message the dialog
 * starts a companion application after a short delay, and when the dialog closes it ends any
 * process of that name. isFormDisposing and mySetInputEnabled link these steps so nothing is
 * started once closing begins and nothing is killed unless a start succeeded.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using static GlobalSharedDataLib.StringConstants;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

public sealed class InputDialog : Form
{
    #region Dlls
    [DllImport("user32")] private static extern bool SetForegroundWindow(IntPtr hWnd);
    #endregion

    #region Constants
    #endregion

    #region Private variables
    private TextBox textBoxCode;
    private Button buttonCancel;
    private Button buttonOk;
    /// <summary>
    /// Caller's input type, passed on unchanged as StreamSession.pendingTextId.
    /// </summary>
    private int _InputType = 0;
    /// <summary>
    /// True when Enter submits the dialog; set by the constructor from the input type.
    /// </summary>
    private bool isEnterOrNewLineActive = false;
    /// <summary>
    /// Set once the companion application has been started; closing then kills its processes.
    /// </summary>
    private bool mySetInputEnabled = false;
    /// <summary>
    /// Follows the text box on every change, so it holds the last typed text even after Cancel.
    /// </summary>
    public string Value = string.Empty;
    /// <summary>
    /// Set when closing begins so a pending timer tick does not start the application.
    /// </summary>
    private bool isFormDisposing = false;
    private System.ComponentModel.IContainer components = null;
    #endregion

    #region Constructor
    /// <summary>
    /// Enter submits for plain and multiline strings and for any type value not listed; integer,
    /// float, IP address and program types turn it off.
    /// </summary>
    public InputDialog(string StartString, int TypeOfInput, bool isInputPassword)
    {
        InitializeComponent();
        bool b = CanSelect;

        textBoxCode.Text = StartString;

        if(isInputPassword)
        {
            textBoxCode.PasswordChar = '*';
        }

        _InputType = TypeOfInput;

        EnumClientEditType myType = (EnumClientEditType)TypeOfInput;

        isEnterOrNewLineActive = true;
        switch (myType)
        {
            case EnumClientEditType.ClientEditTypeInteger:
            case EnumClientEditType.ClientEditTypeFloat:
            case EnumClientEditType.ClientEditTypeIpAddress:
            case EnumClientEditType.ClientEditTypeProgram:
                isEnterOrNewLineActive = false;
                break;
            case EnumClientEditType.ClientEditTypeStringWithEnter:
                break;
            case EnumClientEditType.ClientEditTypeString:
                break;
        }

        this.Select();
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Each WM_POINTERACTIVATE starts its own 200 ms timer, and each timer fires its handler once
    /// because the handler disposes it; the message is still passed on to the base procedure.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        const int WM_POINTERACTIVATE = 0x024B;

        switch (m.Msg)
        {
            case WM_POINTERACTIVATE:
                System.Windows.Forms.Timer myTimerAfterForm = new System.Windows.Forms.Timer();
                myTimerAfterForm.Tick += new System.EventHandler(__WhenCloseFormThenOpenHelpFile);
                myTimerAfterForm.Interval = 200;
                myTimerAfterForm.Start();
                break;
        }

        base.WndProc(ref m);
    }
    #endregion

    #region Private methods

    private void buttonOk_Click(object sender, EventArgs e)
    {
        __HandleOkButton();
    }

    /// <summary>
    /// Sets pendingText and pendingTextId before raising sendText, then closes; Cancel only closes,
    /// so StreamSession is left untouched.
    /// </summary>
    private void __HandleOkButton()
    {
        StreamSession.pendingText = textBoxCode.Text;
        StreamSession.pendingTextId = _InputType;
        StreamSession.sendText = true;
        Close();
    }

    private void __WhenCloseFormStartReadingCodeFile(object sender, FormClosingEventArgs e)
    {
        isFormDisposing = true;

        try
        {
            // Kills every running process whose name matches ApplicationPartialPath, but only when
            // this dialog started the application; failures are swallowed.
            if (mySetInputEnabled)
            {
                Process[] myProcessList = Process.GetProcessesByName(ApplicationPartialPath);
                foreach (Process myProcess in myProcessList)
                {
                    myProcess.Kill();
                }
            }
        }
        catch { }
    }

    private void __TextBoxCodeNewValueOnKeyDown(object sender, KeyEventArgs e)
    {
        if (isEnterOrNewLineActive)
        {
            // Keys.Return and Keys.Enter have the same value, so this is true for the Enter key.
            if (e.KeyCode == Keys.Return && e.KeyCode == Keys.Enter)
            {
                __HandleOkButton();
            }
        }
    }

    private void __WhenFormOpenThenBringToFrontPart2(object sender, EventArgs e)
    {
        int _posX = 0;
        int _posY = 0;

        // Centres the dialog horizontally on the main display view and puts its middle at two
        // fifths of the view's height, using integer division. Example: a view at (100, 50) sized
        // 1000×500 and a 505×172 dialog give X = 100 + 500 − 252 = 348 and Y = 50 + 200 − 86 =
        // 164.
        _posX = EasyConfConnect.FormEasyConfConnect.main.mainDisplayView.Location.X + EasyConfConnect.FormEasyConfConnect.main.mainDisplayView.Size.Width / 2 - Size.Width / 2;
        _posY = EasyConfConnect.FormEasyConfConnect.main.mainDisplayView.Location.Y + EasyConfConnect.FormEasyConfConnect.main.mainDisplayView.Size.Height * 2 / 5 - Size.Height / 2;

        Location = new Point(_posX, _posY);
    }

    private void __WhenCloseFormThenOpenHelpFile(System.Object sender, EventArgs e)
    {
        // Starts the application only while the form is not closing; a failed start leaves
        // mySetInputEnabled false.
        if (isFormDisposing == false)
        {
            try
            {
                // E.g. C:\Program Files (x86) on 64-bit Windows, whatever the bitness of this process.
                string programFiles86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                string fullPathTogWebChatApp = Path.Combine(programFiles86, ApplicationFullName);
                Process.Start(fullPathTogWebChatApp);
                mySetInputEnabled = true;
            }
            catch { }
        }

        // The sender is the timer that raised this tick; disposing it here stops it from
        // repeating.
        System.Windows.Forms.Timer myTimer = (System.Windows.Forms.Timer)sender;

        myTimer.Dispose();
    }

    private void __DoNothing(object sender, EventArgs e) { }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #region Windows Form Designer generated code

    /// <summary>
    /// Builds the text box and buttons and wires the handlers: TextChanged keeps Value current,
    /// KeyDown checks for Enter, Cancel closes, FormClosing runs the process cleanup and Load
    /// positions the dialog.
    /// </summary>
    private void InitializeComponent()
    {
        this.textBoxCode = new System.Windows.Forms.TextBox();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.buttonOk = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // textBoxCode
        // 
        this.textBoxCode.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.textBoxCode.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(27)))), ((int)(((byte)(30)))));
        this.textBoxCode.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.textBoxCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
        this.textBoxCode.ForeColor = System.Drawing.Color.Transparent;
        this.textBoxCode.Location = new System.Drawing.Point(12, 15);
        this.textBoxCode.Multiline = true;
        this.textBoxCode.Name = "textBoxCode";
        this.textBoxCode.Size = new System.Drawing.Size(488, 99);
        this.textBoxCode.TabIndex = 0;
        this.textBoxCode.Text = "Put text here...";
        this.textBoxCode.TextChanged += new System.EventHandler((object sender, EventArgs e) =>
        {
            Value = textBoxCode.Text;
        });
        this.textBoxCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.__TextBoxCodeNewValueOnKeyDown);
        // 
        // buttonCancel
        // 
        this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(27)))), ((int)(((byte)(30)))));
        this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
        this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
        this.buttonCancel.ForeColor = System.Drawing.Color.White;
        this.buttonCancel.Location = new System.Drawing.Point(318, 120);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(90, 46);
        this.buttonCancel.TabIndex = 2;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = false;
        this.buttonCancel.Click += new System.EventHandler((object sender, EventArgs e) =>
        {
            Close();
        });
        // 
        // buttonOk
        // 
        this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(27)))), ((int)(((byte)(30)))));
        this.buttonOk.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
        this.buttonOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
        this.buttonOk.ForeColor = System.Drawing.Color.White;
        this.buttonOk.Location = new System.Drawing.Point(414, 120);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(86, 46);
        this.buttonOk.TabIndex = 1;
        this.buttonOk.Text = "OK";
        this.buttonOk.UseVisualStyleBackColor = false;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // InputDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(1)))), ((int)(((byte)(1)))), ((int)(((byte)(2)))));
        this.ClientSize = new System.Drawing.Size(505, 172);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.textBoxCode);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormAskForCode";
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.TopMost = true;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.__WhenCloseFormStartReadingCodeFile);
        this.Load += new System.EventHandler(this.__WhenFormOpenThenBringToFrontPart2);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
}
