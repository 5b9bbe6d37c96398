using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// What every server connection has: the server it connects to, the packets waiting to go out and
/// the handlers told when it connects, faults or stops. TcpClientBase runs the connection.
/// </summary>
public abstract class ClientCore
{
    public IPAddress Address = IPAddress.Loopback;
    public int Port;

    private readonly Queue<byte[]> sendQueue = new Queue<byte[]>();
    private Action<Socket> connected;
    private Action faulted;
    private Action stopped;

    /// <summary>
    /// Called on the connection's thread with the new socket, before anything queued is sent.
    /// </summary>
    public void AddConnectedHandler(Action<Socket> handler)
    {
        connected += handler;
    }

    /// <summary>
    /// Called when connecting fails or the connection breaks.
    /// </summary>
    public void AddFaultedHandler(Action handler)
    {
        faulted += handler;
    }

    /// <summary>
    /// Called when the connection ends without a fault: the client stopped or found the socket dead.
    /// </summary>
    public void AddStoppedHandler(Action handler)
    {
        stopped += handler;
    }

    /// <summary>
    /// Packets go out in the order queued, on the connection's thread; while disconnected they wait
    /// for the next connection.
    /// </summary>
    public void QueueSend(byte[] packet)
    {
        lock (sendQueue)
        {
            sendQueue.Enqueue(packet);
        }
    }

    protected byte[] NextToSend()
    {
        lock (sendQueue)
        {
            return sendQueue.Count > 0 ? sendQueue.Dequeue() : null;
        }
    }

    protected void RaiseConnected(Socket socket)
    {
        connected?.Invoke(socket);
    }

    protected void RaiseFaulted()
    {
        faulted?.Invoke();
    }

    protected void RaiseStopped()
    {
        stopped?.Invoke();
    }
}
