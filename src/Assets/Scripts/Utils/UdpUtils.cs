/*
 * Resolves a host name and connects a UDP client to one of its addresses, preferring IPv6. It
 * tries one randomly chosen IPv6 address, then one randomly chosen IPv4 address if that fails or
 * there is no IPv6 address. The endpoint that was used comes back through endPoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;

using UnityEngine;

public static class UdpUtils {
    public static UdpClient ConnectUDPClient(string hostname, int port, System.Random random, out IPEndPoint endPoint) {
        IPAddress[] addresses = Dns.GetHostAddresses(hostname);
        Debug.LogFormat("ConnectUDPClient, addresses for {0}: {1}",
                        hostname,
                        string.Join(" | ", Array.ConvertAll(addresses, (a) => a.ToString())));
        // Where is lazy, so Count and ElementAt below each enumerate the filtered addresses again.
        var ipv6Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6);
        var ipv4Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);

        int ipv6Count = ipv6Addresses.Count();
        int ipv4Count = ipv4Addresses.Count();

        Exception lastException = null;
        if (ipv6Count > 0) {
            // Next(n) returns 0 to n-1, which is always a valid index because n is that family's
            // count.
            int index = random.Next(ipv6Count);
            IPAddress address = ipv6Addresses.ElementAt(index);
            UdpClient client = new UdpClient(AddressFamily.InterNetworkV6);
            Debug.LogFormat("ConnectUDPClient, connecting to ipv6 address {0}...", address);
            try {
                IPEndPoint ep = new IPEndPoint(address, port);
                client.Connect(ep);
                endPoint = ep;
                return client;
            } catch (Exception ex) {
                lastException = ex;
                Debug.LogFormat("ConnectUDPClient, exception for ipv6 address {0}:{1} : {2}", address, port, ex);
            }
        }

        if (ipv4Count > 0) {
            int index = random.Next(ipv4Count);
            IPAddress address = ipv4Addresses.ElementAt(index);
            UdpClient client = new UdpClient(AddressFamily.InterNetwork);
            Debug.LogFormat("ConnectUDPClient, connecting to ipv4 address {0}...", address);
            try {
                IPEndPoint ep = new IPEndPoint(address, port);
                client.Connect(ep);
                endPoint = ep;
                return client;
            } catch (Exception ex) {
                // Keeps the IPv6 failure as the exception rethrown when both families fail.
                if (lastException == null) {
                    lastException = ex;
                }
                Debug.LogFormat("ConnectUDPClient, exception for ipv4 address {0}:{1} : {2}", address, port, ex);
            }
        }
        if (lastException != null) {
            throw lastException;
        }
        // Reached only when DNS returned neither IPv6 nor IPv4 addresses.
        throw new Exception("ConnectUDPClient");
    }
}
