using EasyConfConnectLibV2.Net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GalmeTo
{
    /// <summary>
    /// Exposes RemotePort on local loopback. Each accepted TCP client becomes a tunnel with its own
    /// Guid, relayed through the stream channel.
    /// </summary>
    internal class TCPtunnelClass
    {
        internal int LocalPort;
        internal int RemotePort;


        internal static bool ForceClosing = false;

        /// <summary>
        /// Used only for its length, 16 bytes, the size of the Guid in tunnel event frames.
        /// </summary>
        internal byte[] emptyGuid;
        private TcpListener tcpListener;
        private Thread ServerThread;
        private DateTime LastStamp;
        private List<TunnelClass> tunnels;

        internal TCPtunnelClass(int LocalPort, int RemotePort)
        {
            Guid ge = Guid.Empty;
            emptyGuid = ge.ToByteArray();

            LastStamp = DateTime.Now;
            tunnels = new List<TunnelClass>();

            this.LocalPort = LocalPort;
            this.RemotePort = RemotePort;
            ServerThread = new Thread(ServerThreader);
            ServerThread.IsBackground = true;
            ServerThread.Priority = ThreadPriority.AboveNormal;
            ServerThread.Start();

        }


        private void ServerThreader()
        {
            try
            {
                Console.WriteLine("Start server....");
                if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel != null)
                {
                    EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.tunnelEvent += new EasyConfConnectLibV2.Net.ReceiveStreamClass.TunnelEvent(MainLiveAudioVideoStream_tunnelEvent);
                }

                while (true)
                {
                    tcpListener = new TcpListener(IPAddress.Loopback, LocalPort);
                    tcpListener.Start();

                    while (true)
                    {
                        if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                        {
                            break;
                        }
                        try
                        {
                            TcpClient client = tcpListener.AcceptTcpClient();   // threaded when new client
                            // Connections accepted after the stream channel has a disconnect
                            // reason are closed at once.
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DisconnectedReason != EasyConfConnectLibV2.Net.Models.EnumDisconnectedReason.NotSet)
                            {
                                client.Dispose();
                                continue;
                            }
                            Thread thread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                            thread.Priority = ThreadPriority.Normal;
                            thread.Start(client);
                        }
                        catch
                        {
                            // Accept failures are retried after 100 ms rather than ending the
                            // listener.
                            Thread.Sleep(100);
                            continue;
                        }

                    }

                }
            }
            catch
            {
                    
            }
            finally
            {
                if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel != null)
                {
                    EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.tunnelEvent -= new ReceiveStreamClass.TunnelEvent(MainLiveAudioVideoStream_tunnelEvent);
                }
            }
        }

        internal class LengthStampClass
        {
            internal int length;
            internal DateTime stamp;

            internal LengthStampClass(int length, DateTime stamp)
            {
                this.length = length;
                this.stamp = stamp;
            }

        }
        internal class TunnelClass
        {
            internal Guid tunnelGuid = Guid.NewGuid();
            internal NetworkStream clientStream = null;
            /// <summary>
            /// Reused by every read on this tunnel.
            /// </summary>
            internal byte[] ClientReveivebuffer = new byte[100000];
            internal bool DoBreak = false;
            internal List<byte[]> receivedDataList = new List<byte[]>();

        }

        /// <summary>
        /// Read chain: forwards each received block, then starts the next read. A zero-byte read
        /// ends the chain; the client thread detects the closed socket on its own.
        /// </summary>
        private void ClientReadCompleteCallbackTunnelPath(IAsyncResult ar)
        {
            var tunnelClass = (TunnelClass)ar.AsyncState;
            try
            {
                int iRx = tunnelClass.clientStream.EndRead(ar);


                if (iRx == 0)
                {
                    return;
                }
                LastStamp = DateTime.Now;
                // The buffer is handed over before the next BeginRead, which reuses it.
                EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddTCPIPtunnelCommand(tunnelClass.tunnelGuid, RemotePort, tunnelClass.ClientReveivebuffer, iRx, EnumTunnelCommands.TunnelData);

                // keep start new read until we receive 0 which will close connection
                tunnelClass.clientStream.BeginRead(tunnelClass.ClientReveivebuffer, 0, tunnelClass.ClientReveivebuffer.Length, new AsyncCallback(ClientReadCompleteCallbackTunnelPath), tunnelClass);

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Serves one tunnel per thread. It opens the tunnel remotely, starts async reads, then
        /// loops writing queued data until closed, and then sends CloseTunnel. The finally block
        /// removes the tunnel so no more data is routed to it.
        /// </summary>
        private void HandleClientComm(object client)
        {
            TunnelClass tunnelClass = new TunnelClass();
            lock (tunnels)
            {
                tunnels.Add(tunnelClass);
            }

            try
            {
                TcpClient tcpClient = (TcpClient)client;
                // Both the TcpClient and its socket get the 1,000,000-byte buffer sizes.
                tcpClient.SendBufferSize = 1000000;
                tcpClient.ReceiveBufferSize = 1000000;
                tcpClient.Client.SendBufferSize = tcpClient.SendBufferSize;
                tcpClient.Client.ReceiveBufferSize = tcpClient.ReceiveBufferSize;



                string ID = tcpClient.Client.RemoteEndPoint.ToString();
                Console.WriteLine(string.Format("TCP Connected : {0}", ID));

                try
                {
                    tunnelClass.clientStream = tcpClient.GetStream();
                    LastStamp = DateTime.Now;


                    EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddTCPIPtunnelCommand(tunnelClass.tunnelGuid, RemotePort, new byte[0], 0, EnumTunnelCommands.OpenTunnel);

                    tunnelClass.clientStream.BeginRead(tunnelClass.ClientReveivebuffer, 0, tunnelClass.ClientReveivebuffer.Length, new AsyncCallback(ClientReadCompleteCallbackTunnelPath), tunnelClass);

                    int testcount = 0;

                    while (true)
                    {
                        try
                        {
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DisconnectedReason != EasyConfConnectLibV2.Net.Models.EnumDisconnectedReason.NotSet || ForceClosing)
                                break;
                            if (tunnelClass.DoBreak || tcpClient.Connected == false || tcpClient.Client.Connected == false)
                                break;

                            // A readable socket that peeks zero bytes has been closed by the peer.
                            // Eleven such checks in a row, about 220 ms at the 20 ms sleep, end
                            // the tunnel.
                            if (tcpClient.Client.Poll(0, SelectMode.SelectRead))
                            {
                                byte[] buff = new byte[1];
                                if (tcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                                {
                                    testcount++;
                                    if (testcount > 10)
                                    {
                                        break;
                                    }
                                }
                                else
                                    testcount = 0;
                            }

                            Thread.Sleep(20);

                            // we may only send the data in this thread. but to be able to read res data we need async read
                            // use temporary lists, to avoid locks

                            List<byte[]> newlist = new List<byte[]>();

                            lock (tunnelClass.receivedDataList)
                            {
                                foreach (var item in tunnelClass.receivedDataList)
                                    newlist.Add(item);
                                tunnelClass.receivedDataList.Clear();
                            }

                            foreach (var buf in newlist)
                                tunnelClass.clientStream.Write(buf, 0, buf.Length);
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddTCPIPtunnelCommand(tunnelClass.tunnelGuid, RemotePort, new byte[0], 0, EnumTunnelCommands.CloseTunnel);
                    tcpClient.Dispose();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("HandleClientComm : " + ex.Message));
            }
            finally
            {
                lock (tunnels)
                {
                    tunnels.Remove(tunnelClass);
                }
                lock (tunnelClass.receivedDataList)
                {
                    tunnelClass.receivedDataList.Clear();

                }

            }
        }

        /// <summary>
        /// Frame layout: byte 0 is the command, bytes 1 to 16 the tunnel Guid, and the rest is
        /// payload. A 20-byte frame carries 3 payload bytes; frames shorter than 17 bytes are
        /// ignored.
        /// </summary>
        private void MainLiveAudioVideoStream_tunnelEvent(byte[] data)
        {
            if (data == null || data.Length < emptyGuid.Length + 1)
                return;
            EnumTunnelCommands cmd = (EnumTunnelCommands)data[0];
            byte[] guidbuffer = new byte[emptyGuid.Length];
            Array.Copy(data, 1, guidbuffer, 0, guidbuffer.Length);
            Guid guid = new Guid(guidbuffer);

            lock (tunnels)
            {
                foreach (var tunnel in tunnels)
                    if (tunnel.tunnelGuid == guid)
                    {
                        if (cmd == EnumTunnelCommands.CloseTunnel)
                            tunnel.DoBreak = true;
                        else
                        {
                            byte[] wo = new byte[data.Length - (guidbuffer.Length + 1)];      // where the data starts
                            Array.Copy(data, guidbuffer.Length + 1, wo, 0, wo.Length);

                            lock (tunnel.receivedDataList)
                            {
                                tunnel.receivedDataList.Add(wo);

                                // More than 1000 undelivered blocks means the client thread is not
                                // draining. The queue is discarded and the tunnel closed.
                                if (tunnel.receivedDataList.Count > 1000)
                                {
                                    GlobalObjects.utils?.LogInstanceMessage("Tunnel buffer more than 1000. no one is listening, closing connection");
                                    tunnel.receivedDataList.Clear();
                                    tunnel.DoBreak = true;
                                }
                            }

                            // Tunnel Guids are generated per tunnel, so the scan stops at the
                            // first data match.
                            break;
                        }
                    }


            }

        }
    }
}
