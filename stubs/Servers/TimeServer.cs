// Stand-in for the NTP time server (pool.ntp.org): answers SNTP requests over UDP with this machine's clock.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public static class TimeServer
{
    private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static void Start(int port)
    {
        var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ServersProgram.Host), port));
        Console.WriteLine("ntp: udp://{0}:{1}", ServersProgram.Host, port);
        Task.Run(async () =>
        {
            while (true)
            {
                UdpReceiveResult request = await udp.ReceiveAsync();
                DateTime received = DateTime.UtcNow;
                if (request.Buffer.Length < 48)
                    continue;
                byte[] reply = new byte[48];
                int version = (request.Buffer[0] >> 3) & 7;
                reply[0] = (byte)((version << 3) | 4);  // no leap warning, the client's version, mode 4 (server)
                reply[1] = 1;                           // stratum 1: own reference clock
                reply[2] = request.Buffer[2];           // poll interval as asked
                reply[3] = unchecked((byte)-20);        // precision about a microsecond
                reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
                Write(reply, 16, received);                      // reference time
                Buffer.BlockCopy(request.Buffer, 40, reply, 24, 8); // originate = the client's transmit time
                Write(reply, 32, received);                      // receive time
                Write(reply, 40, DateTime.UtcNow);               // transmit time
                await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
            }
        });
    }

    private static void Write(byte[] buffer, int offset, DateTime time)
    {
        ulong ticks = (ulong)(time - Epoch).Ticks;
        ulong seconds = ticks / TimeSpan.TicksPerSecond;
        ulong fraction = (ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
        for (int i = 0; i < 4; i++)
        {
            buffer[offset + 3 - i] = (byte)(seconds >> (8 * i));
            buffer[offset + 7 - i] = (byte)(fraction >> (8 * i));
        }
    }
}
