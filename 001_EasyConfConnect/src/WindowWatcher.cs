using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

    /// <summary>
    /// WindowWatcher provides a list of running windows. This list is constantly updated by a background thread.
    ///
    /// When a window appears or disappears, the handlers registered for added or removed windows are called.
    /// </summary>
    public sealed class WindowWatcher
    {
        /// <summary>
        /// The list of ignored process names
        /// </summary>
        private readonly string[] shell_strings_to_ignore = new string[]
        {
            StringTable.ctw(-1219224139), StringTable.ctw(-1219224150), StringTable.ctw(-1219224128),
            StringTable.ctw(-1219224069), StringTable.ctw(-1219224088), StringTable.ctw(-1219224551),
            StringTable.ctw(-1219224523), StringTable.ctw(-1219224541), StringTable.ctw(-1219224481)
        };

        /// <summary>
        /// The process-snapshot thread is static and started once for all instances under the lock.
        /// Each instance starts its own scanning thread. Both are background threads, so they do
        /// not keep the process alive.
        /// </summary>
        public WindowWatcher()
        {
            lock (s_ProcessLock)
            {
                if (s_Thread == null)
                {
                    // The first snapshot is taken before any scan starts, so GetProcessById never
                    // meets a null array.
                    s_Processes = Process.GetProcesses();

                    // Start the background thread which will always be updating the s_Processes variable
                    s_Thread = new Thread(() =>
                    {
                        // Refreshes once a second. It ends only when ForceClosing is seen, and
                        // Stop does not end it. Exceptions are swallowed so one failed snapshot
                        // does not end the loop.
                        while (true)
                        {
                            try
                            {
                                var intxlwait = 1000;

                                Thread.Sleep(intxlwait);
                                var done = EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing;
                                if (done)
                                    break;

                                var processes = Process.GetProcesses();

                                // Update s_Processes, but we need to lock it because it's being accessed on both threads
                                lock (s_ProcessLock)
                                {
                                    // Only the array reference is swapped; readers hold the same
                                    // lock while walking it.
                                    s_Processes = processes;
                                }
                            }
                            catch
                            {
                            }
                        }
                    });

                    s_Thread.IsBackground = true;
                    s_Thread.Start();
                }

                // Must be set before the thread starts, or Repeater's loop would exit at once.
                _working = true;

                // Start the thread which scans for new windows or closed windows
                _scanningThread = new Thread(Repeater);
                _scanningThread.IsBackground = true;
                _scanningThread.Start();
            }
        }

        /// <summary>
        /// Delegates are immutable, so Combine builds a new one. CompareExchange stores it only if
        /// no other thread swapped the field in between; otherwise it retries.
        /// </summary>
        public void SubscribeWindowAdded(WindowChangedHandler handler)
        {
            var currentHandler = OnWindowAdd;
            WindowChangedHandler initialHandler;

            // This do/while loop is to avoid a race condition where two EventHandlers access this in parallel
            do
            {
                initialHandler = currentHandler;
                var combinedHandler = (WindowChangedHandler)System.Delegate.Combine(initialHandler, handler);
                currentHandler = Interlocked.CompareExchange(ref OnWindowAdd, combinedHandler, initialHandler);
            } while (currentHandler != initialHandler);
        }

        /// <summary>
        /// Same retry pattern. Removing a handler that was never added leaves the list unchanged.
        /// </summary>
        public void UnsubscribeWindowAdded(WindowChangedHandler handler)
        {
            var currentHandler = OnWindowAdd;
            WindowChangedHandler originalHandler;

            do
            {
                originalHandler = currentHandler;
                var newHandler = (WindowChangedHandler)System.Delegate.Remove(originalHandler, handler);
                currentHandler = Interlocked.CompareExchange(ref OnWindowAdd, newHandler, originalHandler);
            } while (currentHandler != originalHandler);
        }

        public void SubscribeWindowRemoved(WindowChangedHandler handler)
        {
            var currentHandler = OnWindowDelete;
            WindowChangedHandler initialHandler;

            // This do/while loop is to avoid a race condition where two EventHandlers access this in parallel
            do
            {
                initialHandler = currentHandler;
                var combinedHandler = (WindowChangedHandler)System.Delegate.Combine(initialHandler, handler);
                currentHandler = Interlocked.CompareExchange(ref OnWindowDelete, combinedHandler, initialHandler);
            } while (currentHandler != initialHandler);
        }

        public void UnsubscribeWindowRemoved(WindowChangedHandler handler)
        {
            var currentHandler = OnWindowDelete;
            WindowChangedHandler originalHandler;

            do
            {
                originalHandler = currentHandler;
                var newHandler = (WindowChangedHandler)System.Delegate.Remove(originalHandler, handler);
                currentHandler = Interlocked.CompareExchange(ref OnWindowDelete, newHandler, originalHandler);
            } while (currentHandler != originalHandler);
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside Repeater, so the s_Windows.Clear after its loop
        /// is skipped.
        /// </summary>
        public void Stop()
        {
            _working = false;
            _scanningThread.Abort();
        }


        /// <summary>
        /// One entry per output of every adapter, with a new Direct3D11 device created per output.
        /// A zero handle marks display entries, whereas window entries carry an hWnd and a null
        /// output.
        /// </summary>
        public List<ScreenGridForm.MonitorInfo> EnumerateDisplays()
        {
            var windows = new List<ScreenGridForm.MonitorInfo>();
            var dm = new SharpDX.DXGI.Factory1();
            var adapterCount = dm.GetAdapterCount1();
            for (var i = 0; i < adapterCount; ++i)
            {
                Adapter1 adapter = dm.GetAdapter1(i);
                var outlen = adapter.GetOutputCount();
                for (var o = 0; o < outlen; o++)
                {
                    var output = adapter.GetOutput(o);
                    Device device = new Device(adapter);
                    var window = default(ScreenGridForm.MonitorInfo);
                    window.SetMonitorHandle(IntPtr.Zero);
                    window.SetOutput(output);
                    window.SetDevice(device);
                    window.SetDeviceName(string.Format(StringTable.ctw(-1219224508), o, output.Description));
                    windows.Add(window);
                }
            }
            return windows;
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while the scanning thread keeps changing
        /// s_Windows.
        /// </summary>
        public List<ScreenGridForm.MonitorInfo> GetKnownWindows()
        {
            var myWindows = new List<ScreenGridForm.MonitorInfo>();
            foreach (var window in s_Windows)
            {
                myWindows.Add(window);
            }
            return myWindows;
        }

        /// <summary>
        /// This function scans for changes in the currently running window list every half second.
        /// </summary>
        private void Repeater()
        {
            try
            {
                while (_working)
                {
                    // The old list is emptied because it is replaced on the next line.
                    s_NewWindows.Clear();

                    // Get a fresh list of all the windows
                    s_NewWindows = DoWindows();

                    // On the first scan, take over the fresh list and report its first window
                    var isFirstScan = s_Windows.Count == 0;
                    // This holds whenever the known list is empty, not only on the first pass.
                    // Only the first window is reported; the rest are added silently.
                    if (isFirstScan)
                    {
                        foreach (var newWindow in s_NewWindows)
                        {
                            s_Windows.Add(newWindow);
                        }

                        var initializeArs = OnWindowAdd != null;
                        if (initializeArs)
                        {
                            var hasWindows = s_NewWindows.Count > 0;
                            if (hasWindows)
                                OnWindowAdd(this, s_Windows[0]);
                        }
                    }
                    else
                    {
                        // Each pass reports removals before additions.
                        RemoveMissingWindows();
                        AddNewWindows();
                    }

                    // A window that opens and closes within one 500 ms interval is never reported.
                    Thread.Sleep(500);
                }

                s_Windows.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the known windows that are missing from the fresh list and calls the OnWindowDelete handler for each.
        /// </summary>
        private void RemoveMissingWindows()
        {
            // Changes are collected first, because removing from s_Windows during its own foreach
            // would throw InvalidOperationException.
            s_ChangedWindows.Clear();

            foreach (var oldWindow in s_Windows)
            {
                // Test each window from the existing list against the fresh list
                var wasNotInNewWindows = !s_NewWindows.Contains(oldWindow);
                if (wasNotInNewWindows)
                {
                    s_ChangedWindows.Add(oldWindow);
                }
            }

            foreach (var removedWindow in s_ChangedWindows)
            {
                s_Windows.Remove(removedWindow);
                // Handlers run on the scanning thread, so UI code must marshal to its own thread.
                OnWindowDelete?.Invoke(this, removedWindow);
            }
        }

        /// <summary>
        /// Adds the windows of the fresh list that are not known yet and calls the OnWindowAdd handler for each.
        /// </summary>
        private void AddNewWindows()
        {
            s_ChangedWindows.Clear();

            foreach (var newWindow in s_NewWindows)
            {
                // Test each window from the fresh list against the existing list
                var wasNotInS_Windows = !s_Windows.Contains(newWindow);
                if (wasNotInS_Windows)
                {
                    s_ChangedWindows.Add(newWindow);
                }
            }

            foreach (var addedWindow in s_ChangedWindows)
            {
                s_Windows.Add(addedWindow);
                // Handlers run on the scanning thread.
                OnWindowAdd?.Invoke(this, addedWindow);
            }
        }

        /// <summary>
        /// Get a fresh list of all the windows
        /// </summary>
        /// <returns>
        /// List of MonitorInfo's
        /// </returns>
        private List<ScreenGridForm.MonitorInfo> DoWindows()
        {

            var windows = new List<ScreenGridForm.MonitorInfo>();

            // Returning true continues the enumeration, so every skip returns true; false would
            // stop the walk of top-level windows.
            Win32.Shared.Interop.NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                // If this window is one of the ones that we are using in the program, skip it
                var isMainWindow = hWnd == Win32.Shared.Interop.NativeMethods.GetActiveWindow();
                if (isMainWindow)
                    return true;

                // If this window is hidden, skip it
                var placements = Win32.Shared.Interop.NativeMethods.GetWindowPlacement(hWnd);
                var isHidden = placements.showCmd == Win32.Shared.Interop.NativeMethods.ShowWindowCommands.Hide;
                if (isHidden)
                    return true;


                // If the window is minimized, skip it
                var isMinimized = placements.showCmd == Win32.Shared.Interop.NativeMethods.ShowWindowCommands.Minimized;
                if (isMinimized)
                    return true;


                // If the window is not visible, skip it
                var isNotVisible = !Win32.Shared.Interop.NativeMethods.IsWindowVisible(hWnd);
                if (isNotVisible)
                    return true;

                // Collect the window's title, into sTitle
                var sTitle = new StringBuilder(1024);
                // Titles longer than the 1024-character buffer are cut off.
                Win32.Shared.Interop.NativeMethods.GetWindowText(hWnd, sTitle, sTitle.Capacity);

                // If the window has no title, skip it
                var isWhiteSpace = string.IsNullOrWhiteSpace(sTitle.ToString());
                if (isWhiteSpace)
                    return true;

                // Collect the process corresponding to this window
                Win32.Shared.Interop.NativeMethods.GetWindowThreadProcessId(hWnd, out uint windowProcessId);
                // Uses the snapshot, which can be up to a second old. A newer process is not found
                // yet, so its window is picked up on a later pass.
                var process = GetProcessById((int)windowProcessId);

                var isProcessNull = process != null;
                // True when a process was found.
                if (isProcessNull)
                {
                    // See if this processes should be collected, or skipped
                    var isIgnored = shell_strings_to_ignore.Contains(process.ProcessName.ToLower());
                    if (isIgnored)
                        return true;

                    // This window and process isn't being skipped - include it in the list of windows           
                    var window = default(ScreenGridForm.MonitorInfo);
                    window.SetMonitorHandle(hWnd);
                    // A null output marks this as a window rather than a display.
                    window.SetOutput(null);
                    window.SetDeviceName(string.Format(StringTable.ctw(-1219224167), sTitle, process.ProcessName));
                    windows.Add(window);
                }
                return true;
            }, IntPtr.Zero);

            return windows;
        }

        /// <summary>
        /// Gets a process by its ID. This Method is implemented with thread safety, the list of processes is updated on a background thread
        /// every second.
        /// </summary>
        /// <param name="pid">
        /// The process ID
        /// </param>
        /// <returns>
        /// The process with the corresponding ID, or null if there is no matching process.
        /// </returns>
        private static Process GetProcessById(int pid)
        {
            // The process list is being updated from another thread, lock it every time we perform a read operation
            lock (s_ProcessLock)
            {
                foreach (var process in s_Processes)
                {
                    var isSameProcessId = process.Id == pid;
                    if (isSameProcessId)
                        return process;
                }
            }

            return null;
        }

        public delegate void WindowChangedHandler(Object sender, ScreenGridForm.MonitorInfo e);

        // static variables - Use atomic operations when accessing these, because they might be accessed by two threads at once

        private static object s_ProcessLock = new object();

        /// <summary>
        /// The s_Thread is used to constantly update the array of running processes.
        /// </summary>
        private static Thread s_Thread = null;
        private static Process[] s_Processes = null;

        // Instance variables

        /// <summary>
        /// _scanningThread is used to scan the list of windows
        /// </summary>
        private Thread _scanningThread = null;

        /// <summary>
        /// _working is used to shut down the scanning thread
        /// </summary>
        private bool _working = false;

        private WindowChangedHandler OnWindowAdd = null;
        private WindowChangedHandler OnWindowDelete = null;

        private List<ScreenGridForm.MonitorInfo> s_Windows = new List<ScreenGridForm.MonitorInfo>();
        private List<ScreenGridForm.MonitorInfo> s_NewWindows = new List<ScreenGridForm.MonitorInfo>();
        private List<ScreenGridForm.MonitorInfo> s_ChangedWindows = new List<ScreenGridForm.MonitorInfo>();
    }
