using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalSharedDataLib.Net.Encryption;

namespace ConferenceServer
{
    /// <summary>
    /// The stand-in's end of the UI-control tunnel (RestTunnelUI), which a technician's client opens
    /// while its control window runs (001's StreamSession). Messages are a 12-byte header (command,
    /// argument, payload length as int32) and the payload. The stand-in answers each ping, keeps the
    /// texts that come back and asks for a text on the console's "ask" line.
    /// </summary>
    public partial class StandInServer
    {
        private int textRequestId;

        /// <summary>
        /// The texts the clients typed, with the id of the request they answer.
        /// </summary>
        public List<KeyValuePair<int, string>> TextInputs { get; } = new List<KeyValuePair<int, string>>();

        private void ControlTunnel(StandInClient client, byte[] data)
        {
            switch ((EnumTunnelCommands)data[0])
            {
                case EnumTunnelCommands.Open:
                    client.ControlTunnel = new MemoryStream();
                    Console.WriteLine($"Control tunnel opened by {client.Participant.ParticipantData.FirstName}");
                    break;
                case EnumTunnelCommands.Close:
                    client.ControlTunnel = null;
                    break;
                default:
                    if (client.ControlTunnel != null)
                    {
                        client.ControlTunnel.Write(data, 1, data.Length - 1);
                        ReadTunnelMessages(client);
                    }
                    break;
            }
        }

        private void ReadTunnelMessages(StandInClient client)
        {
            byte[] buffer = client.ControlTunnel.ToArray();
            int offset = 0;
            while (buffer.Length - offset >= 12 && buffer.Length - offset - 12 >= BitConverter.ToInt32(buffer, offset + 8))
            {
                var command = (EnumServerCommandType)BitConverter.ToInt32(buffer, offset);
                int argument = BitConverter.ToInt32(buffer, offset + 4);
                byte[] payload = new byte[BitConverter.ToInt32(buffer, offset + 8)];
                Array.Copy(buffer, offset + 12, payload, 0, payload.Length);
                offset += 12 + payload.Length;
                switch (command)
                {
                    case EnumServerCommandType.Ping:
                        SendTunnel(client, EnumServerCommandType.Ping, 0, new byte[0]);
                        break;
                    case EnumServerCommandType.TextInput:
                        string text = Encoding.UTF8.GetString(Chart.Instance.DeCryptDecrompress(payload, 0));
                        lock (TextInputs)
                        {
                            TextInputs.Add(new KeyValuePair<int, string>(argument, text));
                        }
                        Console.WriteLine($"Text {argument} from {client.Participant.ParticipantData.FirstName}: {text}");
                        break;
                }
            }
            client.ControlTunnel = new MemoryStream();
            client.ControlTunnel.Write(buffer, offset, buffer.Length - offset);
        }

        private static void SendTunnel(StandInClient client, EnumServerCommandType command, int argument, byte[] payload)
        {
            var message = new byte[13 + payload.Length];
            message[0] = (byte)EnumTunnelCommands.Data;
            BitConverter.GetBytes((int)command).CopyTo(message, 1);
            BitConverter.GetBytes(argument).CopyTo(message, 5);
            BitConverter.GetBytes(payload.Length).CopyTo(message, 9);
            payload.CopyTo(message, 13);
            Send(client, Frame(enumMviStreamingTCP.mvi_STC_ControlClient_TunnelData, message));
        }

        /// <summary>
        /// Asks each client whose control tunnel is open to type a text; returns the request's id.
        /// </summary>
        public int AskText(string question)
        {
            int id = Interlocked.Increment(ref textRequestId);
            foreach (var client in Clients.Where(c => c.ControlTunnel != null))
            {
                SendTunnel(client, EnumServerCommandType.TextInput, id, Encoding.UTF8.GetBytes(question));
            }
            Console.WriteLine($"Asked for text {id}");
            return id;
        }
    }
}
