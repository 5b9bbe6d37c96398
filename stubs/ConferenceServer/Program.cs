// A stand-in for the EasyConf conference server, NOT the real server. It speaks the client's side of
// the protocol (002's Net/ReceiveStreamClass.cs) on 127.0.0.1 and holds one meeting read from the
// data file meeting.xml beside it, so that the client can be run and tested on this machine.
//
// Usage: ConferenceServer.exe PORT [DATAFOLDER]
// Console lines: "vote start" starts the meeting's vote, "vote end" ends it, "ask TEXT" asks the
// clients whose control window is open to type a text.
using System;
using System.Threading;

namespace ConferenceServer
{
    public static class Program
    {
        private const string Help = "Type \"vote start\", \"vote end\" or \"ask TEXT\".";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("Usage: ConferenceServer.exe PORT [DATAFOLDER]");
                return 1;
            }

            var server = new StandInServer(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine($"Stand-in conference server on 127.0.0.1:{port}, certificate thumbprint {server.Certificate.Thumbprint}");
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.StartsWith("ask ", StringComparison.OrdinalIgnoreCase))
                {
                    server.AskText(line.Substring(4));
                    continue;
                }
                switch (line.Trim().ToLowerInvariant())
                {
                    case "vote start":
                        server.StartVote();
                        break;
                    case "vote end":
                        server.EndVote();
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }

            // Without a console the server keeps running until it is stopped.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
