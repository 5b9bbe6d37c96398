/*
 * Opens a TCP connection to a destination URI, either directly or through an HTTP proxy using a
 * CONNECT request with Basic credentials. Create picks the route from the static tryWithProxy
 * flag. The flag starts false and flips after every failed call, so repeated failures alternate
 * between direct and proxied attempts. Both routes resolve the host to an IPv4 address, turn off
 * Nagle's algorithm and connect with the 2-second timeout from SocketExtensions. The outcome is
 * reported through the Success and authentication out parameters, and the socket is null on
 * failure.
 */
using ProxiedTcpClient.Models;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace EasyConfConnectLibV2.Net.Utilities
{
	public static class ProxiedTcpSocket
    {
		private static readonly Logger log = new Logger();

		//Reset, allways try with empty-proxy, never knew when changed...
		static bool tryWithProxy = false;

		private static ProxyStatus GetProxyStatusFor(Uri destination)
		{
			// The proxy counts as enabled only if the system proxy returns a host other than the
			// destination's; a bypassed destination comes back as itself.
			Uri proxyUri = WebRequest.DefaultWebProxy.GetProxy(destination);
            return new ProxyStatus
            {
                IsEnabled = proxyUri != null && proxyUri.Host != destination.Host,
                Uri = proxyUri
            };
		}

        //Support preffered Proxy
        public static Socket Create(Uri destination, Uri preferredProxy, string user, string pass, out bool Success, out bool AuthenticatinRequired)
        {
            Success = false;
            AuthenticatinRequired = false;
            ProxyStatus proxyData = null;

			// A preferred proxy is used as given, without consulting the system proxy settings.
			if (tryWithProxy)
			{
				if (preferredProxy != null)
				{
					proxyData = new ProxyStatus() { IsEnabled = true, Uri = preferredProxy };
				} else { 
					//Try to get 
					proxyData = GetProxyStatusFor(destination);
				}
			}

            Socket clientSocket = null;
            // proxyData is assigned only when tryWithProxy is true, and the && short-circuit keeps
            // it from being read while it is still null.
            if (tryWithProxy && proxyData.IsEnabled)
            {
                clientSocket = CreateProxied(proxyData.Uri, destination, user, pass, out Success, out AuthenticatinRequired);
            }
            else
            {
	            try
	            {
					IPAddress hostIPAddress = null;
					Socket destSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

					//If it's an IP address
					if (IPAddress.TryParse(destination.Host, out hostIPAddress))
					{
					}
					else
					{
						//Resolve domain-name to IP-address.
						IPHostEntry IPHost = Dns.GetHostEntry(destination.Host);
						// The first address whose text contains a dot, that is an IPv4 address, is
						// used. If there is none, the last address tried is parsed. An empty list
						// parses "" and throws, which the catch turns into a failure.
						string resolvedIP = "";
						foreach (IPAddress resolvedAddress in IPHost.AddressList)
						{
							resolvedIP = resolvedAddress.ToString();
							if (resolvedIP.Contains(".")) //IPv4
							{
								break;
							}
						}
						hostIPAddress = IPAddress.Parse(resolvedIP);
					}
					IPEndPoint destinationHost = new IPEndPoint(hostIPAddress, destination.Port);
           
		            // NoDelay sends small writes at once instead of holding them for coalescing.
		            destSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
			
					//Connect to remote object if possible
					destSocket.Connect(destinationHost, 2000);
					log.Info("After connect");

		            Success = true;
		            clientSocket = destSocket;
				}
                catch (Exception ex)
	            {
		            log.Info("Connection to server exception: " + destination.Host + " Message: " + ex.Message);
		            Success = false;

		            clientSocket = null;
	            }
           }

           // For example, if a direct attempt fails, the next call tries the proxy, and if that
           // fails too, the call after goes direct again. A success leaves the flag unchanged.
           if (!Success)
           {
               //Toggle proxy use, in case we get inconsistent connection
			   tryWithProxy = !tryWithProxy;
           }
		   
		   return clientSocket;
        }

        private static Socket CreateProxied(Uri proxy, Uri destination, string user, string pass, out bool Success, out bool AuthenticationRequired)
        {
            Success = false;
            AuthenticationRequired = false;
            Socket proxySocket = null;
            try
            {
	            // Basic credentials are "user:pass", encoded as UTF-8 and then as Base64.
	            string authInfo = user + ":" + pass;
	            byte[] byteInfo = Encoding.UTF8.GetBytes(authInfo);
	            string encodedBase64 = Convert.ToBase64String(byteInfo);

	            proxySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		        proxySocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
				IPAddress hostIPAddress = null;

				//If it's an IP address
				if (IPAddress.TryParse(proxy.Host, out hostIPAddress))
				{
				}
				else
				{
					//Resolve domain-name to IP-address.
					IPHostEntry IPHost = Dns.GetHostEntry(proxy.Host);
					string resolvedIP = "";
					foreach (IPAddress resolvedAddress in IPHost.AddressList)
					{
						resolvedIP = resolvedAddress.ToString();
						if (resolvedIP.Contains(".")) //IPv4
						{
							break;
						}
					}
					hostIPAddress = IPAddress.Parse(resolvedIP);
				}
				IPEndPoint proxyHost = new IPEndPoint(hostIPAddress, proxy.Port);

				proxySocket.Connect(proxyHost, 2000);

				// The blank line at the end closes the header block. Environment.NewLine is "\r\n"
				// on Windows and "\n" on other platforms.
				string request = string.Format
                (
                    "CONNECT {0}:{1} HTTP/1.1{2}Proxy-Authorization: Basic {3}{4}{5}",
                    destination.Host,
                    destination.Port,
                    Environment.NewLine,
                    encodedBase64,
                    Environment.NewLine,
                    Environment.NewLine
                );

                byte[] buf = Encoding.UTF8.GetBytes(request);
                proxySocket.Send(buf);

                // A single Receive of up to 0x19000 bytes is read, and only its start is checked
                // for the status line.
                byte[] resultBytes = new byte[0x19000];

                int result = proxySocket.Receive(resultBytes);
                string received = Encoding.ASCII.GetString(resultBytes, 0, result);

                // A 407 status sets AuthenticationRequired, so the caller can tell an
                // authentication refusal from other errors.
                if (!received.StartsWith("HTTP/1.1 200"))
                {
				    //HTTP/1.1 200 Connection established
				    //HTTP/1.1 407 Authentication fail
				    if (received.StartsWith("HTTP/1.1 407"))
					    AuthenticationRequired = true;

                    log.Info(string.Format("Error connecting to proxy server {0}:{1}. Response: {2}", destination.Host, destination.Port, received));
				    return null;
			    }
                AuthenticationRequired = false;
                Success = true;

                log.Info(string.Format("Sucesfully connect through proxy server {0}:{1}.", proxy.Host, proxy.Port));
            } catch (Exception ex)
            {
                proxySocket = null;
                Success = false;
                AuthenticationRequired = false;
                // Any exception, including a timeout or a DNS failure, returns null with both
                // flags false.
                log.Info(string.Format("Exception connecting to proxy server {0}:{1}. Exception: {2}", destination.Host, destination.Port, ex.StackTrace));
            }

            return proxySocket;
        }
    }

    public static class SocketExtensions
    {
        /// <summary>
        /// Waits up to millisecondsTimeout for the connect. If the socket is not connected by then,
        /// including when the attempt was refused early, the socket is closed and a
        /// TimeoutException is thrown.
        /// </summary>
        public static void Connect(this Socket socket, IPEndPoint endpoint, int millisecondsTimeout)
        {
            var asyncResult = socket.BeginConnect(endpoint, null, null);
            asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout, true);

            if (socket.Connected)
            {
                socket.EndConnect(asyncResult);
            }
            else
            {
                socket.Close();
                throw new TimeoutException("Failed to connect to the server, connection establishment timed out.");
            }
        }
    }
}
