/*
 * Gets the current UTC time from an SNTP server and keeps it as an offset from this machine's
 * clock, so Date stays current between requests. CoRequestDate, started by RequestDate on the Game
 * object, makes up to three attempts, each sending one 48-byte UDP packet and polling the reply
 * once per frame for up to three seconds. ReadAnswer checks that a reply answers this very packet
 * and sets the offset; WriteTimestamp and ReadTimestamp convert DateTime to and from the packet's
 * 64-bit timestamps.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// SNTP client: asks a time server for the current UTC date, without stopping the frames.
/// The server is a setting: GAME_NTP_HOST and GAME_NTP_PORT, else pool.ntp.org:123.
/// </summary>
public class NTP
{
    private const int Attempts = 3;
    private static readonly TimeSpan AttemptTimeout = TimeSpan.FromSeconds(3);
    private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static NTP instance = new NTP();

    /// <summary>
    /// Raised with the server's date after every answered request.
    /// </summary>
    public static event Action<DateTime> DateChanged = delegate { };

    private readonly System.Random random = new System.Random();

    /// <summary>
    /// The server's clock less this machine's, from the last answer.
    /// </summary>
    private TimeSpan offset;

    private NTP()
    {
    }

    public static NTP Instance { get { return instance; } }

    private static string Host { get { return Environment.GetEnvironmentVariable("GAME_NTP_HOST") ?? "pool.ntp.org"; } }

    /// <summary>
    /// int.Parse throws on a non-numeric setting; Port is read inside the attempt's try, so that
    /// counts as a failed attempt.
    /// </summary>
    private static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("GAME_NTP_PORT") ?? "123"); } }

    /// <summary>
    /// Whether the last request was answered.
    /// </summary>
    public bool IsSuccess { get; private set; }

    /// <summary>
    /// Current UTC date by the server's clock (valid once a request succeeded).
    /// </summary>
    public DateTime Date { get { return DateTime.UtcNow + offset; } }

    public void RequestDate(Action<bool> onCompleted = null)
    {
        Game.Instance.StartCoroutine(CoRequestDate(null, onCompleted));
    }

    /// <summary>
    /// For a caller's own coroutine: onRetry runs before the second and third attempts, and no
    /// completion callback is given.
    /// </summary>
    public IEnumerator CoRequestDate(Action onRetry)
    {
        return CoRequestDate(onRetry, null);
    }

    private IEnumerator CoRequestDate(Action onRetry, Action<bool> onCompleted)
    {
        for (int attempt = 0; attempt < Attempts; attempt++)
        {
            if (attempt > 0 && onRetry != null)
                onRetry();

            UdpClient client = null;
            byte[] request = new byte[48];
            request[0] = 0x1B; // no leap warning, version 3, mode 3 (client)
            DateTime sent;
            Task<UdpReceiveResult> receive;
            Task<DateTime> arrival;
            try
            {
                IPEndPoint endPoint;
                client = UdpUtils.ConnectUDPClient(Host, Port, random, out endPoint);
                sent = DateTime.UtcNow;
                // The server copies this transmit timestamp into its originate field at offset 24,
                // which is how ReadAnswer ties the reply to this request.
                WriteTimestamp(request, 40, sent);
                client.Send(request, request.Length);
                receive = client.ReceiveAsync();
                // The continuation runs as soon as the datagram arrives, so the arrival time
                // excludes the wait for the next frame's poll.
                arrival = receive.ContinueWith(t => DateTime.UtcNow, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("NTP request failed: " + ex.Message);
                if (client != null)
                    client.Close();
                // A failure to resolve, connect or send still uses up one of the three attempts.
                continue;
            }

            Stopwatch watch = Stopwatch.StartNew();
            while (!arrival.IsCompleted && watch.Elapsed < AttemptTimeout)
                yield return null;
            client.Close();

            if (!arrival.IsCompleted)
            {
                Debug.LogWarning("NTP request timed out");
            }
            else if (receive.Status != TaskStatus.RanToCompletion)
            {
                Debug.LogWarning("NTP request failed: " + receive.Exception.GetBaseException().Message);
            }
            else if (ReadAnswer(receive.Result.Buffer, request, sent, arrival.Result))
            {
                IsSuccess = true;
                Debug.LogFormat("NTP date {0:u}, offset {1}", Date, offset);
                DateChanged(Date);
                if (onCompleted != null)
                    onCompleted(true);
                yield break;
            }
        }

        // The offset is not reset here, so Date keeps the last successful offset (zero if none).
        IsSuccess = false;
        if (onCompleted != null)
            onCompleted(false);
    }

    /// <summary>
    /// Takes the server's answer: offset = ((receive - sent) + (transmit - arrived)) / 2.
    /// </summary>
    private bool ReadAnswer(byte[] answer, byte[] request, DateTime sent, DateTime arrived)
    {
        // The low three bits of byte 0 are the mode (4 is server) and byte 1 is the stratum, which
        // is 0 in an unspecified or kiss-of-death reply.
        if (answer.Length < 48 || (answer[0] & 7) != 4 || answer[1] == 0)
        {
            Debug.LogWarning("NTP answer is not a server's time");
            return false;
        }
        for (int i = 0; i < 8; i++)
        {
            if (answer[24 + i] != request[40 + i])
            {
                Debug.LogWarning("NTP answer is not for this request");
                return false;
            }
        }
        DateTime received = ReadTimestamp(answer, 32);
        DateTime transmitted = ReadTimestamp(answer, 40);
        // Example: sent 10.000 s, received 10.600, transmitted 10.601, arrived 10.201 gives (0.600
        // + 0.400) / 2 = 0.500 s, the server half a second ahead.
        offset = TimeSpan.FromTicks(((received - sent) + (transmitted - arrived)).Ticks / 2);
        return true;
    }

    private static void WriteTimestamp(byte[] buffer, int index, DateTime date)
    {
        ulong ticks = (ulong)(date - Epoch).Ticks;
        ulong seconds = ticks / TimeSpan.TicksPerSecond;
        // Timestamps are 32.32 fixed point from 1900: half a second, 5,000,000 ticks, becomes
        // 5,000,000 × 2^32 / 10,000,000 = 0x80000000.
        ulong fraction = (ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
        for (int i = 0; i < 4; i++)
        {
            // Bytes go most significant first, in network order.
            buffer[index + 3 - i] = (byte)(seconds >> (8 * i));
            buffer[index + 7 - i] = (byte)(fraction >> (8 * i));
        }
    }

    private static DateTime ReadTimestamp(byte[] buffer, int index)
    {
        ulong seconds = 0;
        ulong fraction = 0;
        for (int i = 0; i < 4; i++)
        {
            seconds = (seconds << 8) | buffer[index + i];
            fraction = (fraction << 8) | buffer[index + 4 + i];
        }
        // The inverse of WriteTimestamp: fraction 0x80000000 gives back 5,000,000 ticks.
        return Epoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + fraction * TimeSpan.TicksPerSecond / 0x100000000UL));
    }
}
