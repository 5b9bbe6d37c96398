/*
 * Speaks a length-prefixed binary protocol over the TCP client base: every packet is a 12-byte
 * header (command code, parameter, payload length) followed by the payload bytes. Outgoing data
 * flows Send → BuildPayloadPacket → BuildPacket → CreatePacket and is handed to the base's
 * QueueSend, while BuildPayload supplies a bare heartbeat header. Incoming data is pulled in
 * IsSocketAlive, which reads one whole header-plus-payload once 12 bytes are waiting and passes it
 * to the subclass's ReceivedData. ConnectionStatus follows the base's connected, faulted and
 * stopped callbacks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;

public abstract class ServerConnection<TClient> : TcpClientBase<TClient>
    where TClient : ClientCore, new()
{
    /// <summary>
    /// Called once per fully received packet; its return value becomes IsSocketAlive's result, so
    /// returning false reports the socket as not alive.
    /// </summary>
    protected abstract bool ReceivedData(EnumServerCommandType aActionCode, byte[] aData, int aPort);

    /// <summary>
    /// Starts as Disconnected and changes only when the base class raises the handlers registered
    /// in the constructor.
    /// </summary>
    public ApiThreadConnectionStatus ConnectionStatus = ApiThreadConnectionStatus.Disconnected;



    public ServerConnection()
    {
        // The default endpoint is loopback port 20200 unless a subclass or caller changes Address
        // and Port.
        Address = IPAddress.Loopback;
        Port = 20200;

        AddConnectedHandler((socket) => { 
            ConnectionStatus = ApiThreadConnectionStatus.Connected;
        });
        AddFaultedHandler(new Action(SetDisconnected));
        AddStoppedHandler(new Action(SetDisconnected));

    }

    private void SetDisconnected()
    {
        ConnectionStatus = ApiThreadConnectionStatus.Disconnected;
    }

    public override byte[] BuildPayload()
    {
        // The heartbeat is a 12-byte header with parameter 0 and length 0, so no payload follows
        // it.
        var packet = CreatePacket(EnumServerCommandType.Heartbeat, 0, 0);
        return packet;
    }

    protected override bool IsSocketAlive(Socket aCandidateSocket)
    {
        // Nothing is read until a whole header is buffered; with fewer than 12 bytes waiting, the
        // socket is reported alive.
        if (aCandidateSocket.Available >= 12)
        {
            var headerBuffer = new byte[12];
            aCandidateSocket.Receive(headerBuffer, 12, SocketFlags.None);
            var actionCode = (EnumServerCommandType)BitConverter.ToInt32(headerBuffer, 0);
            var port = BitConverter.ToInt32(headerBuffer, 4);
            var dataLength = BitConverter.ToInt32(headerBuffer, 8);
            // A negative length is rejected before any buffer is allocated.
            if (dataLength < 0)
            {
                return false;
            }

            var rxBuffer = new byte[dataLength];
            var buffer = new byte[dataLength];

            var totalReceived = 0;
            DateTime start = DateTime.Now;
            // Each Receive asks only for the bytes still missing: with a length of 100 and 60
            // bytes already received, it requests 40 and copies them to offset 60 of rxBuffer.
            while (totalReceived < dataLength)
            {
                // Waiting for the payload is capped at 10 seconds from the moment the header was
                // read.
                if ((DateTime.Now - start).TotalSeconds > 10)
                {
                    return false;
                }
                var received = aCandidateSocket.Receive(buffer, dataLength - totalReceived, SocketFlags.None);
                if (received > 0)
                {
                    Array.Copy(buffer, 0, rxBuffer, totalReceived, received);
                    totalReceived += received;
                }
                else
                {
                    // A zero-byte read sleeps 1 ms and retries, so only the 10-second check ends a
                    // stalled payload.
                    Thread.Sleep(1);
                    continue;
                }
            }

            return ReceivedData(actionCode, rxBuffer, port);
        }
        return true;
    }

    private byte[] CreatePacket(EnumServerCommandType aAPICommandType, int aParam, int aBytesToFollow)
    {
        // Bytes 0-3 hold the command, 4-7 the parameter and 8-11 the length, each least
        // significant byte first; a length of 300 (0x12C) becomes 0x2C, 0x01, 0x00, 0x00.
        int header = (int)aAPICommandType;

        var packet = new byte[12];
        packet[0] = (byte)((header >> 0) & 0xff);
        packet[1] = (byte)((header >> 8) & 0xff);
        packet[2] = (byte)((header >> 16) & 0xff);
        packet[3] = (byte)((header >> 24) & 0xff);

        packet[4] = (byte)((aParam >> 0) & 0xff);
        packet[5] = (byte)((aParam >> 8) & 0xff);
        packet[6] = (byte)((aParam >> 16) & 0xff);
        packet[7] = (byte)((aParam >> 24) & 0xff);

        packet[8] = (byte)((aBytesToFollow >> 0) & 0xff);
        packet[9] = (byte)((aBytesToFollow >> 8) & 0xff);
        packet[10] = (byte)((aBytesToFollow >> 16) & 0xff);
        packet[11] = (byte)((aBytesToFollow >> 24) & 0xff);
        return packet;
    }

    protected byte[] BuildPacket(EnumServerCommandType aAPICommandType, int aParam, byte[] aPayLoad)
    {
        // The header's length field is set from the payload, which tells the receiver how many
        // bytes follow the 12-byte header.
        var headerBuffer = CreatePacket(aAPICommandType, aParam, aPayLoad.Length);
        var packet = new byte[aPayLoad.Length + 12];
        Array.Copy(headerBuffer, 0, packet, 0, 12);
        Array.Copy(aPayLoad, 0, packet, 12, aPayLoad.Length);
        return packet;
    }

    protected byte[] BuildPayloadPacket(EnumServerCommandType cmd, byte[] value)
    {
        var pkt = BuildPacket(cmd, 0, value);
        return pkt;
    }

    public void Send(EnumServerCommandType aAPICommandType, byte[] aRxBuffer)
    {
        var packet = BuildPayloadPacket(aAPICommandType, aRxBuffer);
        // Send always uses parameter 0, and the packet is queued on the base rather than written
        // here.
        this.QueueSend(packet);
    }
}
