/*
 * Resolves a host name through DNS and connects a UDP client to it, preferring IPv6. At most two
 * attempts are made: one IPv6 address picked at random, then, if that fails or none exists, one
 * random IPv4 address. The first client whose Connect succeeds is returned with its endpoint in
 * the out parameter. If both attempts fail the first exception is rethrown, so an IPv6 error wins
 * over a later IPv4 one; with no usable address a plain Exception is thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using UnityEngine;

public static class UdpUtils
{
	public static UdpClient ConnectUDPClient(string hostname, int port, System.Random random, out IPEndPoint endPoint)
	{
		var addresses = Dns.GetHostAddresses(hostname);
		Debug.LogFormat("ConnectUDPClient, addresses for {0}: {1}", hostname, String.Join(" | ", Array.ConvertAll(addresses, a => a.ToString())));

		var ipv6Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6);
		var ipv4Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);

		var ipv6AddressesCount = ipv6Addresses.Count();
		var ipv4AddressesCount = ipv4Addresses.Count();

		Exception firstException = null;

		if (ipv6AddressesCount > 0)
		{
			// random.Next(n) gives 0 to n-1, so with three IPv6 addresses any of them may be
			// chosen.
			int index6 = random.Next(ipv6AddressesCount);
			var address6 = ipv6Addresses.ElementAt(index6);

			var udpClient = new UdpClient(AddressFamily.InterNetworkV6);
			Debug.LogFormat("ConnectUDPClient, connecting to ipv6 address {0}...", address6);
			try
			{
				var ep = new IPEndPoint(address6, port);
				udpClient.Connect(ep);
				endPoint = ep;
				return udpClient;
			}
			catch (Exception e)
			{
				firstException = e;
				Debug.LogFormat("ConnectUDPClient, exception for ipv6 address {0}:{1} : {2}", address6, port, e);
			}
		}
		if (ipv4AddressesCount > 0)
		{
			int index4 = random.Next(ipv4AddressesCount);
			var address4 = ipv4Addresses.ElementAt(index4);

			var udpClient = new UdpClient(AddressFamily.InterNetwork);
			Debug.LogFormat("ConnectUDPClient, connecting to ipv4 address {0}...", address4);
			try
			{
				var ep = new IPEndPoint(address4, port);
				udpClient.Connect(ep);
				endPoint = ep;
				return udpClient;
			}
			catch (Exception e)
			{
				if (firstException == null)
				{
					firstException = e;
				}
				Debug.LogFormat("ConnectUDPClient, exception for ipv4 address {0}:{1} : {2}", address4, port, e);
			}
		}
		if (firstException != null)
		{
			throw firstException;
		}
		throw new Exception("ConnectUDPClient");
	}
}
