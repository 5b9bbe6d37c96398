/*
 * A dialog that shows every attached display and every watched window as a capture thumbnail and
 * lets the user pick one to share. Display captures live in FormEasyConfConnect.main.pendingHooks
 * and window captures in renderHooks, while renderHook holds the one being shared. A one-second
 * timer rebuilds the display rows when the screen count changes, and the watcher's add and remove
 * events rebuild the window rows; ReloadItems moves the window title below the displays and then
 * reruns UpdateWindowList. Picking a thumbnail runs SetScreenShare, and closing tears down the
 * watcher, timer and all captures. StartWatcher must have created the watcher before the first
 * tick, since both layouts read it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Timer = System.Windows.Forms.Timer;
using EasyConfConnect;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

public sealed class ScreenGridForm : Form
{
    private Label lblWindowsTitle;
    private Label lblDisplaysTitle;
    private Label lblSpaces;
    private Label lblEmptySpaces;

    // Cache the monitor count
    private int _lastMonitorCount = -1;
    private Timer _hotplugTimer = null;

    // Layout constants
    private const int MaxRowWidth = 700;
    /// <summary>
    /// Hides the inherited Control.Margin inside this class; it is the x where each row starts and
    /// the space between a section title and its first row.
    /// </summary>
    private new const int Margin = 5;
    /// <summary>
    /// Pixels between neighbouring thumbnails and between rows.
    /// </summary>
    private const int Gap = 10;

    // Layout tracking
    private int _baseWidth = 100;
    /// <summary>
    /// Holds the larger of the two first-row counts from the last layout, not a pixel height; a
    /// change in that number resets the base width.
    /// </summary>
    private int _baseHeight = 0;
    /// <summary>
    /// Counts thumbnails placed on the first window row, which is at most 3 with the current sizes.
    /// </summary>
    private int _windowsRowCount = 1;
    /// <summary>
    /// Same count for the display rows; each layout resets its own count and reads the other's.
    /// </summary>
    private int _displaysRowCount = 1;

    private Dictionary<PictureBox, CameraSource> _pictureToCaptureMap = new Dictionary<PictureBox, CameraSource>();

    private WindowWatcher _captureEnumerator = null;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Static, so one lock covers every instance; ReloadItems calls UpdateWindowList while holding
    /// it on the same thread, which works because Monitor locks are reentrant.
    /// </summary>
    private static object _lockObject = new object();

    /// <summary>
    /// One record type for both windows, where the code here reads only the handle, and displays,
    /// where DesktopCapture needs the DXGI output and the Direct3D device; as a struct it is copied
    /// on every assignment.
    /// </summary>
    public struct MonitorInfo
    {
        private string _deviceName;
        private IntPtr _monitorHandle;
        private Output _output;
        private Device _device;

        public string GetDeviceName() => _deviceName;

        public void SetDeviceName(string deviceName) => _deviceName = deviceName;

        public IntPtr GetMonitorHandle() => _monitorHandle;

        public void SetMonitorHandle(IntPtr monitorHandle) => _monitorHandle = monitorHandle;

        public Output GetOutput() => _output;

        public void SetOutput(Output output) => _output = output;

        public Device GetDevice() => _device;

        public void SetDevice(Device device) => _device = device;

        public override string ToString() => GetDeviceName();
    }

    public ScreenGridForm()
    {
        InitializeComponent();

        // Initialize the monitor count timer
        _hotplugTimer = new Timer();
        // The Windows Forms timer ticks on the UI thread, so HotplugTimer_Tick and ReloadItems run
        // there without Invoke.
        _hotplugTimer.Interval = 1000;
        _hotplugTimer.Tick += HotplugTimer_Tick;
        _hotplugTimer.Start();
    }

    // Check monitor count every second
    private void HotplugTimer_Tick(object sender, EventArgs e)
    {
        int screens = Screen.AllScreens.Length;
        // Since the cached count starts at -1, the first tick always reloads; after that only a
        // change in count does, so swapping one display for another leaves the thumbnails as they
        // were.
        if (screens != _lastMonitorCount)
        {
            _lastMonitorCount = screens;
            ReloadItems();
        }
    }

    public void StartWatcher()
    {
        // Re-runs itself on the UI thread; Invoke blocks the caller until that call finishes.
        if (InvokeRequired)
        {
            Invoke(new Action(() => StartWatcher()));
            return;
        }

        try
        {
            // Only one watcher is made until FormClosing sets the field back to null, so repeated
            // calls do nothing.
            if (_captureEnumerator == null)
            {
                _captureEnumerator = new WindowWatcher();

                // Register for future window creation/destruction events
                _captureEnumerator.SubscribeWindowAdded(new WindowWatcher.WindowChangedHandler(OnWindowCreated));
                _captureEnumerator.SubscribeWindowRemoved(new WindowWatcher.WindowChangedHandler(OnWindowRemoved));
            }
        }
        catch (Exception ex)
        {
            // Failures are only printed, and the field stays null if the watcher's constructor
            // threw.
            Console.WriteLine(ex.Message);
        }
    }

    // Called when a window is created - event handler
    private void OnWindowCreated(object sender, MonitorInfo window)
    {
        // The window argument is ignored; every event rebuilds the whole window list.
        UpdateWindowList();
    }

    // Called when a window is removed - event handler
    private void OnWindowRemoved(object sender, MonitorInfo window)
    {
        UpdateWindowList();
    }

    // Event handler for PictureBox MouseEnter
    private void PictureBox_MouseEnter(object sender, EventArgs e)
    {
        PictureBox pictureBox = sender as PictureBox;
        pictureBox.BorderStyle = BorderStyle.FixedSingle;
    }

    // Event handler for PictureBox MouseLeave
    private void PictureBox_MouseLeave(object sender, EventArgs e)
    {
        PictureBox pictureBox = sender as PictureBox;
        pictureBox.BorderStyle = BorderStyle.Fixed3D;
        // Leaving restores the 3D border and also sets a dark green background.
        pictureBox.BackColor = Color.DarkGreen;
    }

    internal static void ClearRenderForm()
    {
        // Runs synchronously on the thread that owns mainDisplayView, disposing the window
        // captures and then the display captures and emptying each list after its loop.
        FormEasyConfConnect.main.mainDisplayView.Invoke(new Action(() =>
        {
            foreach (CameraSource cap in FormEasyConfConnect.main.renderHooks)
            {
                cap.Dispose();
            }
            FormEasyConfConnect.main.renderHooks.Clear();

            foreach (CameraSource cap in FormEasyConfConnect.main.pendingHooks)
            {
                cap.Dispose();
            }
            FormEasyConfConnect.main.pendingHooks.Clear();
        }));
    }

    private void UpdateWindowList()
    {
        if (InvokeRequired)
        {
            // Control changes must happen on the UI thread, so calls from the watcher's events are
            // marshalled there and the caller waits.
            Invoke(new Action(UpdateWindowList));
            return;
        }

        lock (_lockObject)
        {
            Console.WriteLine(StringTable.Get(-1219223888));
            // Snapshot of the windows the watcher knows now; both passes below compare captures
            // against it by handle.
            List<MonitorInfo> windows = _captureEnumerator.GetKnownWindows();

            // STEP 1: Dispose captures of windows that no longer exist
            for (int i = FormEasyConfConnect.main.renderHooks.Count - 1; i >= 0; i--)
            {
                // Walks backward so Remove doesn't shift entries not yet visited; the as cast
                // expects every renderHooks entry to be a WindowCapture.
                WindowCapture windowCapture = FormEasyConfConnect.main.renderHooks[i] as WindowCapture;
                bool keepCapture = false;
                foreach (MonitorInfo window in windows)
                {
                    if (window.GetMonitorHandle() == windowCapture.WindowHandle)
                        keepCapture = true;
                }

                // A capture whose handle is missing from the snapshot is disposed before it leaves
                // the list.
                if (!keepCapture)
                {
                    windowCapture.Dispose();
                    FormEasyConfConnect.main.renderHooks.Remove(windowCapture);
                }
            }

            // STEP 2: Create captures for new windows
            foreach (MonitorInfo window in windows)
            {
                bool exists = false;
                foreach (WindowCapture existing in FormEasyConfConnect.main.renderHooks)
                {
                    if (window.GetMonitorHandle() == existing.WindowHandle)
                        exists = true;
                }

                if (!exists)
                {
                    try
                    {
                        WindowCapture newCapture = new WindowCapture();
                        // The capture is kept only if GetActive reports true; any exception is
                        // swallowed, so that window simply gets no thumbnail on this pass.
                        newCapture.InitializeWithHandle(null, window.GetMonitorHandle(), false);
                        if (newCapture.GetActive())
                            FormEasyConfConnect.main.renderHooks.Add(newCapture);
                    }
                    catch
                    {
                    }
                }
            }

            // STEP 3: Remove the old window thumbnails
            foreach (CameraThumbnail thumbnail in Controls.OfType<CameraThumbnail>().ToList())
            {
                // ToList takes a snapshot because removing from Controls while enumerating it
                // would throw; only window thumbnails go, display thumbnails stay.
                if (thumbnail.GetCameraSource() is WindowCapture)
                {
                    // A new delegate over the same method and instance compares equal to the one
                    // that was added.
                    thumbnail.RemoveSelectionChanged(new Action<CameraThumbnail, CameraSource, bool>(SetScreenShare));
                    Controls.Remove(thumbnail);
                }
            }

            // STEP 4: Lay out the window thumbnails
            int x = Margin;
            // Rows start under the window title, which ReloadItems places below the display rows.
            int top = lblWindowsTitle.Bottom + Margin;
            int spacing = Gap;
            int y = top;
            int rowHeight = 100;
            _windowsRowCount = 0;
            int rowWidth = x;
            int bottom = y;

            foreach (CameraSource source in FormEasyConfConnect.main.renderHooks)
            {
                try
                {
                    // Every thumbnail is built anew, including those for captures kept from the
                    // last pass.
                    CameraThumbnail thumbnail = new CameraThumbnail(source, -1, -1);

                    // Marks the thumbnail of the window that is being shared, if any, and points
                    // renderHook at its capture.
                    WindowCapture activeCapture = FormEasyConfConnect.main.renderHook as WindowCapture;
                    if (activeCapture != null)
                    {
                        WindowCapture windowCapture = thumbnail.GetCameraSource() as WindowCapture;
                        if (windowCapture != null && windowCapture.WindowHandle == activeCapture.WindowHandle)
                        {
                            // SetScreenShare is not yet attached to this thumbnail when the click
                            // is simulated.
                            thumbnail.SimulateClick();
                            // The active look is shown only when the participant's screen share is
                            // approved.
                            thumbnail.SetActive(FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant?.ScreenShareStatus == RequestStatus.Approved);
                            windowCapture.SetStreaming(true);
                            FormEasyConfConnect.main.renderHook = windowCapture;
                        }
                    }

                    thumbnail.Size = new Size(218, 127);
                    thumbnail.Location = new Point(x, y);
                    // 127 once the size above is applied.
                    rowHeight = thumbnail.Height;
                    thumbnail.AddSelectionChanged(new Action<CameraThumbnail, CameraSource, bool>(SetScreenShare));
                    Controls.Add(thumbnail);

                    // Update layout tracking
                    x += thumbnail.Width + spacing;

                    // Counting while still on the first row gives the first-row count and width,
                    // trailing gap included: three thumbnails give x = 5 + 3 × 228 = 689, so
                    // rowWidth is 689.
                    if (y == top)
                    {
                        _windowsRowCount++;
                        rowWidth = x;
                    }

                    // Wraps when another thumbnail would pass 700: after two, x = 461 and 461 +
                    // 218 = 679 fits; after three, x = 689 and 907 does not, so the next starts at
                    // x = 5, 137 pixels lower, and bottom follows that row's top.
                    if (x + thumbnail.Width > MaxRowWidth)
                    {
                        x = Margin;
                        y += rowHeight + spacing;
                        bottom = y;
                    }
                }
                catch
                {
                }
            }

            // Whichever section has more thumbnails on its first row decides the base width.
            int maximumRows = Math.Max(_displaysRowCount, _windowsRowCount);
            if (maximumRows != _baseHeight)
            {
                _baseWidth = rowWidth;
                _baseHeight = maximumRows;
                SetClientSizeCore(_baseWidth, ClientSize.Width);
            }

            // STEP 5: Update hint text
            Controls.Remove(lblSpaces);
            // With 4 windows, bottom is top + 137 and the partial row adds 137, giving top + 274;
            // with exactly 3 the last wrap leaves x at 5, so the height stays top + 137; with none
            // it is top.
            int height = bottom;

            // If we added controls, adjust height
            if (x != Margin)
            {
                height += rowHeight + spacing;
            }

            // Only the height is adjusted here; the width stays at the stored base width.
            if (ClientSize.Height != height)
            {
                SetClientSizeCore(_baseWidth, height);
            }
        }
    }

    internal void ReloadItems()
    {
        // Called from the timer on the UI thread, so it is not marshalled like UpdateWindowList.
        lock (_lockObject)
        {
            // STEP 1: Dispose the old display captures
            foreach (CameraSource cap in FormEasyConfConnect.main.pendingHooks)
            {
                // All display captures are rebuilt on every reload, including the shared one,
                // which is matched again by device name below.
                cap.Dispose();
            }
            FormEasyConfConnect.main.pendingHooks.Clear();

            // STEP 2: Create a capture per display
            List<MonitorInfo> monitors = _captureEnumerator.EnumerateDisplays();
            foreach (MonitorInfo monitor in monitors)
            {
                try
                {
                    DesktopCapture monitorCapture = new DesktopCapture();
                    monitorCapture.offsetX = 140;
                    monitorCapture.offsetY = 70;
                    // Built from the display's Direct3D device and output; kept only if GetActive
                    // reports true, and exceptions are swallowed.
                    monitorCapture.InitializeWithOutput(monitor.GetDevice(), monitor, false);
                    if (monitorCapture.GetActive())
                        FormEasyConfConnect.main.pendingHooks.Add(monitorCapture);
                }
                catch
                {
                }
            }

            // STEP 3: Remove the old display thumbnails
            foreach (CameraThumbnail thumbnail in Controls.OfType<CameraThumbnail>().ToList())
            {
                // Only display thumbnails are removed; window thumbnails stay until
                // UpdateWindowList rebuilds them.
                if (thumbnail.GetCameraSource() is DesktopCapture)
                {
                    thumbnail.RemoveSelectionChanged(new Action<CameraThumbnail, CameraSource, bool>(SetScreenShare));
                    Controls.Remove(thumbnail);
                }
            }

            // STEP 4: Lay out the display thumbnails
            int x = Margin;
            // Rows start under the display title.
            int top = lblDisplaysTitle.Bottom + Margin;
            int spacing = Gap;
            int y = top;
            int rowHeight = 100;
            _displaysRowCount = 0;
            int rowWidth = x;

            foreach (CameraSource source in FormEasyConfConnect.main.pendingHooks)
            {
                CameraThumbnail thumbnail = new CameraThumbnail(source, -1, -1);
                // The display captures are made anew above, so the shared display is matched by its
                // output's device name, and renderHook moves to its new capture.
                DesktopCapture activeCapture = FormEasyConfConnect.main.renderHook as DesktopCapture;
                DesktopCapture displayCapture = thumbnail.GetCameraSource() as DesktopCapture;
                if (activeCapture != null && displayCapture != null && displayCapture.monitor.GetOutput().Description.DeviceName == activeCapture.monitor.GetOutput().Description.DeviceName)
                {
                    thumbnail.SimulateClick();
                    thumbnail.SetActive(FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant?.ScreenShareStatus == RequestStatus.Approved);
                    displayCapture.SetStreaming(true);
                    FormEasyConfConnect.main.renderHook = displayCapture;
                }

                thumbnail.Size = new Size(218, 127);
                thumbnail.Location = new Point(x, y);
                rowHeight = thumbnail.Height;
                thumbnail.AddSelectionChanged(new Action<CameraThumbnail, CameraSource, bool>(SetScreenShare));
                Controls.Add(thumbnail);

                // Same spacing as the window rows: 228 pixels per thumbnail, three per row before
                // a wrap.
                x += thumbnail.Width + spacing;

                if (y == top)
                {
                    _displaysRowCount++;
                    rowWidth = x;
                }

                if (x + thumbnail.Width > MaxRowWidth)
                {
                    x = Margin;
                    y += rowHeight + spacing;
                }
            }

            int maximumRows = Math.Max(_displaysRowCount, _windowsRowCount);
            if (maximumRows != _baseHeight)
            {
                _baseWidth = rowWidth;
                _baseHeight = maximumRows;
                SetClientSizeCore(_baseWidth, ClientSize.Width);
            }

            // STEP 5: Update hint text
            Controls.Remove(lblEmptySpaces);
            // Leaves y at the top of the space after the last display row: two displays give top +
            // 137, and three give the same because the wrap already moved y.
            if (x != Margin)
            {
                y += rowHeight + spacing;
            }

            // Moves the window title and relays the windows only when the title's position
            // changed; UpdateWindowList then runs on this thread under the same lock.
            if (lblWindowsTitle.Top != y)
            {
                lblWindowsTitle.Top = y;
                UpdateWindowList();
            }
        }
    }

    private void SetScreenShare(CameraThumbnail thumbnail, CameraSource branchCapture, bool selected)
    {
        // Switches the shared source under WindowCapture.SyncRoot, the lock other users of the
        // captures can take too.
        lock (WindowCapture.SyncRoot)
        {
            CameraSource currentSource = FormEasyConfConnect.main.renderHook;
            if (currentSource != null)
            {
                // The previous source's encoder stops and renderHook is cleared before the new
                // choice is handled.
                currentSource.StopEncoder();
                FormEasyConfConnect.main.renderHook = null;

                // Clicking the shared source again stops sharing
                if (currentSource == branchCapture)
                {
                    // Picking the shared source again turns sharing off and returns, so the form
                    // is not minimized.
                    FormEasyConfConnect.MainLiveAudioVideoStream.SetScreenShareState(false);
                    thumbnail.SetActive(false);
                    return;
                }
            }

            branchCapture.SetStreaming(true);
            FormEasyConfConnect.main.renderHook = branchCapture;

            foreach (CameraThumbnail item in Controls.OfType<CameraThumbnail>().ToList())
            {
                if (item.GetCameraSource() == branchCapture)
                {
                    // Only the picked thumbnail can look active, and only when screen share is
                    // approved; all others are reset.
                    item.SetActive(FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant?.ScreenShareStatus == RequestStatus.Approved);
                }
                else
                {
                    item.ResetState();
                }
            }
        }

        // Minimizes the form after a new pick, outside the lock.
        WindowState = FormWindowState.Minimized;
    }

    public void CloseAll()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(CloseAll));
            return;
        }

        try
        {
            // Disposes both lists before closing; the FormClosing handler then calls
            // ClearRenderForm on lists that are already empty.
            foreach (CameraSource cap in FormEasyConfConnect.main.renderHooks)
            {
                cap.Dispose();
            }

            foreach (CameraSource cap in FormEasyConfConnect.main.pendingHooks)
            {
                cap.Dispose();
            }

            FormEasyConfConnect.main.renderHooks.Clear();
            FormEasyConfConnect.main.pendingHooks.Clear();
            Close();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    internal void SetScreenShareActive(bool set)
    {
        // Does nothing when no source is being shared.
        if (FormEasyConfConnect.main.renderHook == null)
            return;

        var thumbnails = this.Controls.OfType<CameraThumbnail>().ToList();

        foreach (var thumbnail in thumbnails)
        {
            // Matches by reference, so only the thumbnail of the exact capture in renderHook
            // changes.
            if (thumbnail.GetCameraSource() == FormEasyConfConnect.main.renderHook)
            {
                thumbnail.SetActive(set);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the labels and dialog; the FormClosing handler unsubscribes and stops the watcher and
    /// nulls it so StartWatcher can make a new one, disposes the timer so no more reloads run,
    /// clears all captures, then withdraws the screen share request.
    /// </summary>
    private void InitializeComponent()
    {
        lblDisplaysTitle = new System.Windows.Forms.Label();
        lblWindowsTitle = new System.Windows.Forms.Label();
        lblEmptySpaces = new System.Windows.Forms.Label();
        lblSpaces = new System.Windows.Forms.Label();
        SuspendLayout();
        // 
        // lblDisplaysTitle
        // 
        lblDisplaysTitle.AutoSize = true;
        lblDisplaysTitle.Location = new System.Drawing.Point(12, 9);
        lblDisplaysTitle.Name = "lblDisplaysTitle";
        lblDisplaysTitle.Size = new System.Drawing.Size(46, 13);
        lblDisplaysTitle.TabIndex = 0;
        lblDisplaysTitle.Text = StringTable.Get(-1219223867);
        // 
        // lblWindowsTitle
        // 
        lblWindowsTitle.AutoSize = true;
        lblWindowsTitle.Location = new System.Drawing.Point(12, 128);
        lblWindowsTitle.Name = "lblWindowsTitle";
        lblWindowsTitle.Size = new System.Drawing.Size(64, 13);
        lblWindowsTitle.TabIndex = 1;
        lblWindowsTitle.Text = "Share this Window:";
        // 
        // lblEmptySpaces
        // 
        lblEmptySpaces.AutoSize = true;
        lblEmptySpaces.ForeColor = System.Drawing.SystemColors.AppWorkspace;
        lblEmptySpaces.Location = new System.Drawing.Point(12, 33);
        lblEmptySpaces.Name = "lblEmptySpaces";
        lblEmptySpaces.Size = new System.Drawing.Size(45, 13);
        lblEmptySpaces.TabIndex = 2;
        lblEmptySpaces.Text = "(none)";
        // 
        // lblSpaces
        // 
        lblSpaces.AutoSize = true;
        lblSpaces.ForeColor = System.Drawing.SystemColors.AppWorkspace;
        lblSpaces.Location = new System.Drawing.Point(12, 156);
        lblSpaces.Name = "lblSpaces";
        lblSpaces.Size = new System.Drawing.Size(45, 13);
        lblSpaces.TabIndex = 3;
        lblSpaces.Text = "(none)";
        // 
        // FormScreenShareSelection
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(681, 410);
        Controls.Add(lblSpaces);
        Controls.Add(lblEmptySpaces);
        Controls.Add(lblWindowsTitle);
        Controls.Add(lblDisplaysTitle);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        Name = "FormScreenShareSelection";
        ShowIcon = false;
        Text = "Share a Window or Display with WebView2";

        FormClosing += (sender, e) => {
            if (_captureEnumerator != null) {
                // Unsubscribe from events
                _captureEnumerator.UnsubscribeWindowAdded(new WindowWatcher.WindowChangedHandler(OnWindowCreated));
                _captureEnumerator.UnsubscribeWindowRemoved(new WindowWatcher.WindowChangedHandler(OnWindowRemoved));
                _captureEnumerator.Stop();
                _captureEnumerator = null;
            }
            _hotplugTimer.Dispose();
            ClearRenderForm();
            FormEasyConfConnect.MainLiveAudioVideoStream.UnrequestScreenShare();
        };
        ResumeLayout(false);
        PerformLayout();
    }
}
