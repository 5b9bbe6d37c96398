/*
 * Holds a received header, its second line, the local and remote addresses and the creation time.
 */
using System;
using System.Net;

public sealed class NetworkEndpointInfo
{
	public NetworkEndpointInfo(string header, IPAddress localip, IPAddress ip)
	{
		this.secondLine = NetworkEndpointInfo.ExtractSecondLine(header);
		this.sourceText = header;
		this.localAddress = localip;
		this.remoteAddress = ip;
	}

	/// <summary>
	/// Splits on '\r' only, so CRLF input leaves a leading '\n' on the second line; a header with
	/// no '\r' gives an empty string.
	/// </summary>
	internal static string ExtractSecondLine(string ssdpHeader)
	{
		string result = string.Empty;
		string[] lines = ssdpHeader.Split(new char[]
		{
			'\r'
		});
		if (lines.Length > 1)
		{
			result = lines[1];
		}
		return result;
	}

	public string sourceText = string.Empty;

	public string secondLine = string.Empty;

	public IPAddress localAddress = IPAddress.Any;

	public IPAddress remoteAddress = IPAddress.Any;

	public DateTime timestamp = DateTime.Now;
}
