/*
 * Announces this instance on the local network and tracks other hosts that announce themselves,
 * over UDP. StartListening starts one background thread. On each pass it lists the IPv4 addresses
 * of up interfaces and binds a broadcast socket on port and a multicast socket on port + 1 for
 * each address. It then loops, feeding received datagrams to ProcessMessage and sending the joined
 * message list every interval milliseconds. A network address change makes it close and rebuild
 * the sockets, and Shutdown or a global closing flag ends the thread. Hosts are keyed by sender
 * address plus the second line of their text, and they expire after 10 silent seconds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib;

public sealed class NetworkDiscovery {
    /// <summary>
    /// When true, every send pass broadcasts the payload from each bound address. BroadcastPending
    /// asks for a single broadcast and is cleared by the first address that sends it.
    /// </summary>
    public static bool ForceBroadcast = false;
    public static bool BroadcastPending = false;
    public static bool SendToMulticast = false;
    private Action<NetworkEndpointInfo> hostAdded = null;
    private Action<NetworkEndpointInfo> hostRemoved = null;
    private int port = 0;
    /// <summary>
    /// Milliseconds the send loop waits on wakeEvent between passes; Wake or a message change cuts
    /// the wait short.
    /// </summary>
    private int interval = 250;
    private bool started = false;
    /// <summary>
    /// Announcement lines, sent in list order as one datagram with a newline after each. Access is
    /// guarded by locking on the list itself.
    /// </summary>
    private List<string> messages = new List<string>();
    /// <summary>
    /// Set by the NetworkAddressChanged handler and reset by the worker before each interface scan,
    /// so a change during the scan forces another rebuild.
    /// </summary>
    internal bool networkChanged = false;
    private bool stopRequested = false;
    /// <summary>
    /// Addresses whose two sockets both bound, rebuilt each pass; the scan clears it while holding
    /// its own lock.
    /// </summary>
    internal List<IPAddress> boundAddresses = new List<IPAddress>();
    /// <summary>
    /// This and the next five lists are filled in step, one entry per IPv4 unicast address of an up
    /// interface, so index i describes the same address in each; all are emptied and refilled on
    /// every rebuild.
    /// </summary>
    internal List<IPAddress> ipv4Masks = new List<IPAddress>();
    internal List<bool> dnsEligible = new List<bool>();
    internal List<bool> dhcpFlags = new List<bool>();
    internal List<IPAddress> ipv4Addresses = new List<IPAddress>();
    /// <summary>
    /// MAC as six colon-separated uppercase hex pairs, or an empty string when the physical address
    /// is not six bytes long.
    /// </summary>
    internal List<string> macAddresses = new List<string>();
    internal List<string> adapterNames = new List<string>();
    /// <summary>
    /// Auto-reset event created by the worker thread, so it is null until that thread runs; Set
    /// releases one pending WaitOne early.
    /// </summary>
    private EventWaitHandle wakeEvent = null;
    /// <summary>
    /// Known remote hosts, guarded by locking on the list; each entry's timestamp drives expiry.
    /// </summary>
    private List<NetworkEndpointInfo> hosts = new List<NetworkEndpointInfo>();

    /// <summary>
    /// Queues the identity lines first so they are part of every payload. The instance name is its
    /// own line after an INSTANCE NAME line with no value, and EnqueueMessage drops duplicates, so
    /// a name equal to an existing line is not added twice.
    /// </summary>
    public NetworkDiscovery(string instanceName, int port, int interval) {
        EnqueueMessage("INSTANCE NAME: ");
        EnqueueMessage(instanceName);
        EnqueueMessage("SYSTEM NAME: " + GlobalSharedDataLib.GalmeTo.Models.Activity.GlobalActivitySystemName);
        EnqueueMessage("SYSTEM GUID: " + GlobalSharedDataLib.GalmeTo.Models.Activity.GlobalActivitySystemGuid);
        this.port = port;
        this.interval = interval;
    }
    /// <summary>
    /// Queues the same identity lines as the other constructor and uses port 20100 for broadcast,
    /// 20101 for multicast and a 250 ms send interval.
    /// </summary>
    public NetworkDiscovery(string instanceName, bool useDefaults) {
        EnqueueMessage("INSTANCE NAME: ");
        EnqueueMessage(instanceName);
        EnqueueMessage("SYSTEM NAME: " + GlobalSharedDataLib.GalmeTo.Models.Activity.GlobalActivitySystemName);
        EnqueueMessage("SYSTEM GUID: " + GlobalSharedDataLib.GalmeTo.Models.Activity.GlobalActivitySystemGuid);
        port = 20100;
        interval = 250;
    }
    /// <summary>
    /// Only the first call starts the worker; later calls do nothing because started is never
    /// reset.
    /// </summary>
    public void StartListening() {
        bool alreadyStarted = started;
        if (alreadyStarted) {
        }
        else {
            started = true;
            Thread thread = new Thread(new ThreadStart(() => {
                // Created on the worker so the finally below can dispose it when the thread ends.
                this.wakeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                try {
                    try {
                        while (true) {
                            try {
                                // Checked once per rebuild; after the inner loop breaks on a
                                // network change this is false and the scan runs again.
                                bool closing = GlobalObjects.ForceClosing || this.stopRequested;
                                if (closing) {
                                    break;
                                }
                                this.networkChanged = false;
                                // Pauses up to 500 ms before each scan, so a burst of
                                // address-change events can settle; a Set ends the pause early.
                                this.wakeEvent.WaitOne(500);
                                this.ipv4Addresses.Clear();
                                this.macAddresses.Clear();
                                this.ipv4Masks.Clear();
                                this.adapterNames.Clear();
                                lock (this.boundAddresses) {
                                    this.boundAddresses.Clear();
                                    this.ipv4Masks.Clear();
                                    this.dnsEligible.Clear();
                                    this.dhcpFlags.Clear();
                                    // Only interfaces that are up contribute, and only their IPv4
                                    // unicast addresses; a failure while reading one address skips
                                    // the remaining adds for it.
                                    NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                                    for (int j = 0; j < allNetworkInterfaces.Length; j++) {
                                        NetworkInterface networkInterface = allNetworkInterfaces[j];
                                        bool isUp = networkInterface.OperationalStatus == OperationalStatus.Up;
                                        if (isUp) {
                                            foreach (UnicastIPAddressInformation item in networkInterface.GetIPProperties().UnicastAddresses) {
                                                bool isIPv4 = item.Address.AddressFamily == AddressFamily.InterNetwork;
                                                if (isIPv4) {
                                                    try {
                                                        this.ipv4Addresses.Add(item.Address);
                                                        this.ipv4Masks.Add(item.IPv4Mask);
                                                        this.dnsEligible.Add(item.IsDnsEligible);
                                                        this.dhcpFlags.Add(item.PrefixOrigin == PrefixOrigin.Dhcp);
                                                        byte[] addressBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                                                        bool isMac = addressBytes.Length == 6;
                                                        if (isMac) {
                                                            this.macAddresses.Add($"{addressBytes[0]:X2}:{addressBytes[1]:X2}:{addressBytes[2]:X2}:{addressBytes[3]:X2}:{addressBytes[4]:X2}:{addressBytes[5]:X2}");
                                                        }
                                                        else {
                                                            this.macAddresses.Add(string.Empty);
                                                        }
                                                        this.adapterNames.Add(networkInterface.Description);
                                                    }
                                                    catch {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Index k in these three lists belongs to the same address. Only
                                // addresses whose sockets all bound are added, so k can differ
                                // from the index in ipv4Addresses.
                                List<UdpClient> broadcastClients = new List<UdpClient>();
                                List<UdpClient> multicastClients = new List<UdpClient>();
                                List<IPEndPoint> endPoints = new List<IPEndPoint>();
                                for (int i = 0; i < this.ipv4Addresses.Count; i++) {
                                    try {
                                        IPEndPoint localEndPoint = new IPEndPoint(this.ipv4Addresses[i], this.port);
                                        UdpClient broadcastClient = new UdpClient();
                                        // ReuseAddress and non-exclusive use let several sockets,
                                        // including those of other processes, share the same port
                                        // on this address.
                                        broadcastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
                                        broadcastClient.EnableBroadcast = true;
                                        broadcastClient.ExclusiveAddressUse = false;
                                        broadcastClient.Client.Bind(localEndPoint);
                                        // The multicast socket uses port + 1, and this endpoint is
                                        // the one endPoints keeps for the address.
                                        localEndPoint = new IPEndPoint(this.ipv4Addresses[i], this.port + 1);
                                        UdpClient multicastClient = new UdpClient();
                                        multicastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
                                        multicastClient.ExclusiveAddressUse = false;
                                        multicastClient.Client.Bind(localEndPoint);
                                        IPAddress multicastAddr = IPAddress.Parse("224.0.0.1");
                                        multicastClient.JoinMulticastGroup(multicastAddr, this.ipv4Addresses[i]);
                                        broadcastClients.Add(broadcastClient);
                                        multicastClients.Add(multicastClient);
                                        endPoints.Add(localEndPoint);
                                        this.boundAddresses.Add(this.ipv4Addresses[i]);
                                    }
                                    catch (Exception ex) {
                                        Console.WriteLine(string.Format("Bind Error: {0}", ex));
                                    }
                                }
                                while (true) {
                                    // Closing, a stop request or a network change ends this inner
                                    // loop. The outer loop then ends the thread unless the network
                                    // changed.
                                    bool forceClosing = GlobalObjects.ForceClosing;
                                    if (forceClosing) {
                                        break;
                                    }
                                    bool stopping = this.stopRequested;
                                    if (stopping) {
                                        break;
                                    }
                                    bool changed = this.networkChanged;
                                    if (changed) {
                                        break;
                                    }
                                    // The payload is rebuilt each pass from the current list, so
                                    // message changes take effect on the next send.
                                    string payloadText = string.Empty;
                                    byte[] payload = null;
                                    bool hasMessages = this.messages.Count > 0;
                                    if (hasMessages) {
                                        lock (this.messages) {
                                            foreach (string message in this.messages) {
                                                payloadText = payloadText + message + Environment.NewLine;
                                            }
                                        }
                                        payload = System.Text.Encoding.UTF8.GetBytes(payloadText);
                                    }
                                    for (int k = 0; k < broadcastClients.Count; k++) {
                                        try {
                                            IPEndPoint remoteEP = endPoints[k];
                                            // Drains every queued datagram before sending; Receive
                                            // overwrites remoteEP with the sender, whose address
                                            // identifies the host.
                                            while (broadcastClients[k].Available > 0) {
                                                byte[] received = broadcastClients[k].Receive(ref remoteEP);
                                                try {
                                                    string text = System.Text.Encoding.UTF8.GetString(received);
                                                    // The local address passed is always IPAddress.Any,
                                                    // not the bound address.
                                                    ProcessMessage(text, IPAddress.Any, remoteEP.Address);
                                                }
                                                catch {
                                                }
                                            }
                                            while (multicastClients[k].Available > 0) {
                                                byte[] receivedMulticast = multicastClients[k].Receive(ref remoteEP);
                                                try {
                                                    string multicastText = System.Text.Encoding.UTF8.GetString(receivedMulticast);
                                                    ProcessMessage(multicastText, IPAddress.Any, remoteEP.Address);
                                                }
                                                catch {
                                                }
                                            }
                                            bool hasPayload = payload != null;
                                            if (hasPayload) {
                                                // Group traffic goes to port + 1, where every
                                                // instance's multicast socket listens; broadcasts go
                                                // to the base port.
                                                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse("224.0.0.1"), this.port + 1);
                                                bool sendMulticast = NetworkDiscovery.SendToMulticast;
                                                if (sendMulticast) {
                                                    multicastClients[k].Send(payload, payload.Length, endPoint);
                                                }
                                                bool sendBroadcast = NetworkDiscovery.ForceBroadcast || NetworkDiscovery.BroadcastPending;
                                                if (sendBroadcast) {
                                                    // Cleared at the first address that broadcasts, so
                                                    // one pending request makes only that address
                                                    // broadcast unless ForceBroadcast is set.
                                                    NetworkDiscovery.BroadcastPending = false;
                                                    endPoint = new IPEndPoint(IPAddress.Broadcast, this.port);
                                                    broadcastClients[k].Send(payload, payload.Length, endPoint);
                                                }
                                            }
                                        }
                                        catch {
                                        }
                                    }
                                    // Waits the interval, or less if Wake, EnqueueMessage or
                                    // RemoveMessage signals.
                                    this.wakeEvent.WaitOne(this.interval);
                                }
                                // Reached after a network change, a stop request or closing. The
                                // sockets are closed so the next pass can bind the same ports again.
                                for (int l = 0; l < broadcastClients.Count; l++) {
                                    try {
                                        broadcastClients[l].Client.Close();
                                        broadcastClients[l].Close();
                                        broadcastClients[l] = null;
                                    }
                                    catch {
                                    }
                                    try {
                                        multicastClients[l].Close();
                                        multicastClients[l] = null;
                                    }
                                    catch {
                                    }
                                }
                            }
                            catch {
                                // A failure anywhere in a pass waits one second, then the loop
                                // restarts with a fresh scan.
                                this.wakeEvent.WaitOne(1000);
                            }
                        }
                    }
                    catch {
                    }
                }
                finally {
                    this.wakeEvent.Dispose();
                }
            }));
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Start();
            // Removing before adding keeps the handler attached only once.
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
        }
    }

    /// <summary>
    /// Sets the stop flag and wakes the worker so its wait ends; the 100 ms sleep gives it time to
    /// see the flag before the event is disposed here.
    /// </summary>
    public void Shutdown() {
        stopRequested = true;
        wakeEvent?.Set();
        Thread.Sleep(100);
        wakeEvent?.Dispose();
    }

    /// <summary>
    /// Only flags the change; the worker notices it at the top of its next send pass, at most one
    /// interval later unless woken.
    /// </summary>
    private void OnNetworkAddressChanged(object sender, EventArgs e) {
        networkChanged = true;
    }

    /// <summary>
    /// Does nothing before the worker has created the event; exceptions from Set are swallowed.
    /// </summary>
    internal void Wake() {
        try {
            bool hasEvent = wakeEvent != null;
            if (hasEvent) {
                wakeEvent.Set();
            }
        }
        catch {
        }
    }

    /// <summary>
    /// Exact-match duplicates are ignored; a new line wakes the worker so it goes out without
    /// waiting for the interval.
    /// </summary>
    internal void EnqueueMessage(string message) {
        lock (messages) {
            bool found = false;
            for (int i = 0; i < messages.Count; i++) {
                bool isSame = messages[i] == message;
                if (isSame) {
                    found = true;
                    break;
                }
            }
            bool isNew = !found;
            if (isNew) {
                messages.Add(message);
                wakeEvent?.Set();
            }
        }
    }

    /// <summary>
    /// Removes only the first exact match and wakes the worker when one is removed.
    /// </summary>
    internal void RemoveMessage(string message) {
        lock (messages) {
            for (int i = 0; i < messages.Count; i++) {
                bool isSame = messages[i] == message;
                if (isSame) {
                    messages.RemoveAt(i);
                    wakeEvent?.Set();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the first line containing search as a substring; nothing happens when none matches.
    /// The worker is not woken, so the change goes out at the next regular pass.
    /// </summary>
    internal void ReplaceMessage(string search, string replacement) {
        lock (messages) {
            for (int i = 0; i < messages.Count; i++) {
                bool matches = messages[i].Contains(search);
                if (matches) {
                    messages[i] = replacement;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first line containing search, or an empty string when none does.
    /// </summary>
    internal string FindMessage(string search) {
        lock (messages) {
            for (int i = 0; i < messages.Count; i++) {
                bool matches = messages[i].Contains(search);
                if (matches) {
                    return messages[i];
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Splits on carriage return and returns the text after the colon on the first line that
    /// contains key and has exactly one colon. For "SYSTEM NAME: ABC" and key "SYSTEM NAME" it
    /// returns " ABC" with the leading space kept. A key line with two or more colons is skipped
    /// and the search goes on.
    /// </summary>
    internal static string ParseValue(string text, string key) {
        string[] lines = text.Split('\r');
        foreach (string line in lines) {
            bool hasKey = line.Contains(key);
            if (hasKey) {
                string[] parts = line.Split(':');
                bool isPair = parts.Length == 2;
                if (isPair) {
                    return parts[1];
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Lock-free add that retries until no other thread swapped the delegate between the read and
    /// CompareExchange; the next three methods follow the same pattern.
    /// </summary>
    internal void AddHostAddedHandler(Action<NetworkEndpointInfo> handler) {
        Action<NetworkEndpointInfo> current = hostAdded;
        Action<NetworkEndpointInfo> previous;
        do {
            previous = current;
            Action<NetworkEndpointInfo> combined = (Action<NetworkEndpointInfo>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref hostAdded, combined, previous);
        }
        while (current != previous);
    }

    internal void RemoveHostAddedHandler(Action<NetworkEndpointInfo> handler) {
        Action<NetworkEndpointInfo> current = hostAdded;
        Action<NetworkEndpointInfo> previous;
        do {
            previous = current;
            Action<NetworkEndpointInfo> combined = (Action<NetworkEndpointInfo>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref hostAdded, combined, previous);
        }
        while (current != previous);
    }

    internal void AddHostRemovedHandler(Action<NetworkEndpointInfo> handler) {
        Action<NetworkEndpointInfo> current = hostRemoved;
        Action<NetworkEndpointInfo> previous;
        do {
            previous = current;
            Action<NetworkEndpointInfo> combined = (Action<NetworkEndpointInfo>)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref hostRemoved, combined, previous);
        }
        while (current != previous);
    }

    internal void RemoveHostRemovedHandler(Action<NetworkEndpointInfo> handler) {
        Action<NetworkEndpointInfo> current = hostRemoved;
        Action<NetworkEndpointInfo> previous;
        do {
            previous = current;
            Action<NetworkEndpointInfo> combined = (Action<NetworkEndpointInfo>)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref hostRemoved, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Updates every host with the same sender address and second line, refreshing its timestamp.
    /// Only when its full text changed does it store the new text and raise hostAdded again. A
    /// message matching no host creates one and raises hostAdded. Expired hosts are purged after
    /// each message, and handlers run while the hosts lock is held.
    /// </summary>
    private void ProcessMessage(string message, IPAddress localAddress, IPAddress remoteAddress) {
        string remote = remoteAddress.ToString();
        lock (hosts) {
            string secondLine = NetworkEndpointInfo.ExtractSecondLine(message);
            bool known = false;
            for (int i = 0; i < hosts.Count; i++) {
                bool isSameHost = remote == hosts[i].remoteAddress.ToString() && secondLine == hosts[i].secondLine;
                if (isSameHost) {
                    hosts[i].localAddress = localAddress;
                    hosts[i].timestamp = DateTime.Now;
                    bool textChanged = hosts[i].sourceText != message;
                    if (textChanged) {
                        hosts[i].sourceText = message;
                        hostAdded?.Invoke(hosts[i]);
                    }
                    known = true;
                }
            }
            bool isNew = !known;
            if (isNew) {
                NetworkEndpointInfo info = new NetworkEndpointInfo(message, localAddress, remoteAddress);
                hosts.Add(info);
                hostAdded?.Invoke(info);
            }
            PurgeExpiredHosts();
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries still to be checked. A host silent for
    /// more than 10 seconds raises hostRemoved and is dropped. Callers hold the hosts lock.
    /// </summary>
    private void PurgeExpiredHosts() {
        for (int index = hosts.Count - 1; index >= 0; index--) {
            NetworkEndpointInfo host = hosts[index];
            bool expired = (DateTime.Now - host.timestamp).TotalSeconds > 10.0;
            if (expired) {
                hostRemoved?.Invoke(host);
                hosts.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Purges first, so only hosts heard from within 10 seconds are returned. Search is matched as
    /// a substring of each host's second line, and the result is a new list holding the same
    /// entries.
    /// </summary>
    public List<NetworkEndpointInfo> FindHosts(string search) {
        List<NetworkEndpointInfo> list = new List<NetworkEndpointInfo>();
        lock (hosts) {
            PurgeExpiredHosts();
            foreach (NetworkEndpointInfo host in hosts) {
                bool matches = host.secondLine.Contains(search);
                if (matches) {
                    list.Add(host);
                }
            }
        }
        return list;
    }
}
