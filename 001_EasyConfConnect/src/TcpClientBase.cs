using System;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Keeps one TCP connection to Address:Port on a background thread: connects, tells the connected
/// handlers, then on each pass reads through IsSocketAlive, calls OnPoll and sends what is queued.
/// When nothing was sent for a second, the packet of BuildPayload goes out (the first right after
/// connecting). A dead socket ends the connection; after RetryDelay seconds it connects again,
/// until Stop or the program closes.
/// </summary>
public abstract class TcpClientBase<T> : ClientCore where T : ClientCore
{
    /// <summary>
    /// Seconds between connection attempts, shared by every client of type T.
    /// </summary>
    public static int RetryDelay = 5;

    private const int KeepAliveMilliseconds = 1000;
    private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

    /// <summary>
    /// The packet that says this client is there.
    /// </summary>
    public abstract byte[] BuildPayload();

    /// <summary>
    /// Reads what the server sent; false ends the connection.
    /// </summary>
    protected abstract bool IsSocketAlive(Socket aCandidateSocket);

    protected abstract void OnError(Exception error);

    protected abstract void OnPoll();

    public void Start()
    {
        stopEvent.Reset();
        new Thread(Run) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        stopEvent.Set();
    }

    private bool Closing => stopEvent.WaitOne(0) || EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing;

    private void Run()
    {
        while (!Closing)
        {
            try
            {
                using (var socket = new Socket(Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(Address, Port);
                    RaiseConnected(socket);
                    Serve(socket);
                }
                RaiseStopped();
            }
            catch (Exception error)
            {
                OnError(error);
                RaiseFaulted();
            }
            stopEvent.WaitOne(RetryDelay * 1000);
        }
    }

    private void Serve(Socket socket)
    {
        DateTime lastSent = DateTime.MinValue;
        while (!Closing)
        {
            // Readable with nothing to read: the server closed the connection.
            if (socket.Poll(10000, SelectMode.SelectRead) && socket.Available == 0)
                throw new SocketException((int)SocketError.ConnectionReset);
            if (!IsSocketAlive(socket))
                return;
            OnPoll();
            for (byte[] packet = NextToSend(); packet != null; packet = NextToSend())
            {
                socket.Send(packet);
                lastSent = DateTime.Now;
            }
            if ((DateTime.Now - lastSent).TotalMilliseconds >= KeepAliveMilliseconds)
            {
                socket.Send(BuildPayload());
                lastSent = DateTime.Now;
            }
        }
    }
}
